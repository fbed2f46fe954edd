/*
 * Shows a borderless window that lists candidate project folders, each with a selection checkbox.
 * On OK, each selected folder is registered through ProjectHelper.CreateNewProject with the
 * advanced-settings dialog, using its path relative to the user's project data folder. The title
 * bar drags the window. The thumb handlers resize it through ControlsHelper.ResizeWindow, passing
 * the drag delta in the first Point for the top or left edge and in the second for the bottom or
 * right edge. ProjectItem is the bindable row type, and FolderName is worked out from its path.
 */
using HHTools.Helper;
using HHTools.Resources;
using HHTools.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;


namespace HHTools
{
    /// <summary>
    /// Interaction logic for ListProjects.xaml
    /// </summary>
	public partial class ListProjects : Window , System.ComponentModel.INotifyPropertyChanged
    {
		public event System.ComponentModel.PropertyChangedEventHandler	PropertyChanged = delegate { };
		public void														OnPropertyChanged(string propertyName)
		{ PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }

        private string ProjectDataFolder;
        public bool Validate;

        public List<ProjectItem> ProjectList
        {
			get;set;
        }
       
        public ListProjects(List<ProjectItem> lst)
        {
            ProjectList= lst;

            // Captured once, and later used as the base that project paths are made relative to.
            ProjectDataFolder = Editor.UserInfos.ProjectDataFolder;

			DataContext = this;
			InitializeComponent();

        }

		
        private void m_BorderTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void m_ThumbSizeTopNWSE_DragDelta(object sender, DragDeltaEventArgs e)
        { ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, e.VerticalChange), new Point(0, 0), this); }
        private void m_ThumbSizeTopNS_DragDelta(object sender, DragDeltaEventArgs e)
        { ControlsHelper.ResizeWindow(new Point(0, e.VerticalChange), new Point(0, 0), this); }
        private void m_ThumbSizeTopNESW_DragDelta(object sender, DragDeltaEventArgs e)
        { ControlsHelper.ResizeWindow(new Point(0, e.VerticalChange), new Point(e.HorizontalChange, 0), this); }
        private void m_ThumbSizeLeftWE_DragDelta(object sender, DragDeltaEventArgs e)
        { ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, 0), new Point(0, 0), this); }
        private void m_ThumbSizeRightWE_DragDelta(object sender, DragDeltaEventArgs e)
        { ControlsHelper.ResizeWindow(new Point(0, 0), new Point(e.HorizontalChange, 0), this); }
        private void m_ThumbSizeBottomNESW_DragDelta(object sender, DragDeltaEventArgs e)
        { ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, 0), new Point(0, e.VerticalChange), this); }
        private void m_ThumbSizeBottomNS_DragDelta(object sender, DragDeltaEventArgs e)
        { ControlsHelper.ResizeWindow(new Point(0, 0), new Point(0, e.VerticalChange), this); }
        private void m_ThumbSizeBottomNWSE_DragDelta(object sender, DragDeltaEventArgs e)
        { ControlsHelper.ResizeWindow(new Point(0, 0), new Point(e.HorizontalChange, e.VerticalChange), this); }

		/// <summary>
		/// Centers the window on the primary screen's working area. For example, a 1920-wide area
		/// starting at 0 and a Width of 800 give Left = 560.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.Screen s = System.Windows.Forms.Screen.PrimaryScreen;
			Left = s.WorkingArea.Left + (s.WorkingArea.Width - Width) / 2; ;
			Top = s.WorkingArea.Top + (s.WorkingArea.Height - Height) / 2; ;
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{this.Close();}
		/// <summary>
		/// Each selected item opens its own advanced-settings dialog in list order, and the
		/// returned settings are not kept here.
		/// </summary>
		private void OnOk(object sender, RoutedEventArgs e)
		{
			foreach (var it in ProjectList)
			{
				if (it.Selected == true)
				{
					string vProjectPath = UTPath.NormalizePath(it.ProjectPath, false);
					string vProjectDataFolder = UTPath.NormalizePath(ProjectDataFolder, false);
					// Cuts off the data folder and its separator. For data folder "C:/Data" (7
					// characters) and project "C:/Data/Fx/Proj" (15), Substring(8, 7) yields
					// "Fx/Proj". Lengths come from the normalized strings but slice the raw
					// ProjectPath, so this needs the path to lie inside the data folder with equal
					// length after normalizing.
					String relativeProjectPath = it.ProjectPath.Substring(vProjectDataFolder.Length + 1, vProjectPath.Length - vProjectDataFolder.Length - 1);
					// The relative path becomes both the pack path and the project directory.
					ProjectHelper.CreateNewProject(it.FolderName, relativeProjectPath, true);
				}
			}
			Close();
		}

    }

	[Serializable()]
	public class ProjectItem : System.Windows.DependencyObject, System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };
		public void OnPropertyChanged(string propertyName)
		{ PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }


		public string ProjectPath { get; set; }
		/// <summary>
		/// Recomputed from ProjectPath on each read.
		/// </summary>
		public string FolderName { get { return UTPath.GetFolderName(ProjectPath); } }
		public bool Selected { get; set; }
        /// <summary>
        /// Leaves ProjectPath null and Selected false. The path constructor preselects the item
        /// instead.
        /// </summary>
        public ProjectItem() { }

		public ProjectItem(string path)
		{
			ProjectPath = path;
            Selected = true;
		}
	}
}
