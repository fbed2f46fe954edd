/*
 * Dialog that unpacks a zipped package into the pack folder of a chosen project. On load it reads
 * every project settings XML in the editor's local Projects folder and restores the last project
 * and ignore list from LastProject.xml. It then offers to register pack folders that hold a
 * dependencies.txt but belong to no known project. The user picks or creates a project; a new one
 * is kept only if AdvancedProjectSettings validates. OK or a double click checks the project,
 * extracts the archive into its AbsolutePackPath and closes the window.
 */
#pragma warning disable 1591

namespace HHTools
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
	using System.Windows.Controls;
	using System.Xml.Serialization;

    using HHTools.Utils;
    using HHTools.Resources;

    using Ionic.Zip;
    using HHTools.Helper;


    public partial class ImportHHPackage : System.Windows.Window, INotifyPropertyChanged
    {
        public bool Validate;
        private string PackageToImport;

        #region HH_PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used for bindings to plain CLR properties such as NewProjectName and
        /// IsProjectSettingsEnabled, which have no dependency-property notification of their own.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region DependencyProperties
        public string NewProjectName
        {
            get;
            set;
        }

        /// <summary>
        /// Derived from CurrentProjectSettings with no backing field; bindings see changes only
        /// through the notification that OnTextPropertyChanged raises.
        /// </summary>
        public bool IsProjectSettingsEnabled
        {
            get
            {
                if (CurrentProjectSettings != null)
                    return true;
                else
                    return false;
            }
        }

        public ProjectSettings CurrentProjectSettings
        {
            get { return (ProjectSettings)GetValue(CurrentProjectSettingsProperty); }
            set { SetValue(CurrentProjectSettingsProperty, value); }
        }

        /// <summary>
        /// The change callback fires for each new value, null included, so IsProjectSettingsEnabled
        /// is re-read whenever the current project changes.
        /// </summary>
        public static readonly DependencyProperty CurrentProjectSettingsProperty =
            DependencyProperty.Register("CurrentProjectSettings", typeof(ProjectSettings), typeof(ImportHHPackage), new PropertyMetadata(null, OnTextPropertyChanged));

        public static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            ImportHHPackage current = d as ImportHHPackage;
            if (current != null)
                current.OnPropertyChanged("IsProjectSettingsEnabled");
        }

        /// <summary>
        /// Held as a plain List, so adding to it raises nothing: callers call
        /// _ListProjects.Items.Refresh themselves, while assigning a whole new list goes through
        /// the dependency property.
        /// </summary>
        public List<ProjectSettings> Projects
        {
            get { return (List<ProjectSettings>)GetValue(ProjectsProperty); }
            set { SetValue(ProjectsProperty, value); }
        }
        public static readonly DependencyProperty ProjectsProperty =
            DependencyProperty.Register("Projects", typeof(List<ProjectSettings>), typeof(ImportHHPackage), new PropertyMetadata());


        public RegistrationInfos UserInfos
        {
            get
            {
                return Editor.UserInfos;
            }
        }
        #endregion

        #region Constructor & Destructor
        public ImportHHPackage(string package)
        {
			// Created first so ShowUnsetProjectIFN can read IgnoredProjects even when
			// LastProject.xml is absent or fails to load.
			Infos = new ProjectsInfos();
            Validate = false;
            Projects = new List<ProjectSettings>();
            // Starts as a project with an empty name rather than null, so IsProjectSettingsEnabled
            // is true from the start.
            CurrentProjectSettings = new ProjectSettings("");
            // DataContext is set before the XAML loads so bindings resolve against this window on
            // their first pass.
            DataContext = this;
            PackageToImport = package;
            InitializeComponent();

            // Centres the window on the primary screen's working area after InitializeComponent
            // has set Width and Height: a working area with Left 0 and width 1920 and a window 800
            // wide gives Left = 0 + (1920 - 800) / 2 = 560.
            Left = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left + (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2);
            Top = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top + (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2);
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, so any extraction has finished by the time
        /// this returns.
        /// </summary>
        public static void OpenDialog(string package)
        {
            ImportHHPackage Window_Obj = new ImportHHPackage(package);
            Window_Obj.ShowDialog();
        }
        #endregion

        #region ProjectsPath
		private ProjectsInfos Infos { get; set; }
		
		/// <summary>
		/// Looks through each subfolder of ProjectDataFolder/Packs that is not on the ignore list
		/// and holds a dependencies.txt. It collects those that no loaded project points to, then
		/// asks whether to configure them. Returns quietly if the Packs folder does not exist.
		/// </summary>
		protected void ShowUnsetProjectIFN()
		{
			/*Unpacked projects should have a dependencies.txt file, thus we can use that to find complete projets.*/
			
			/*1 : We get the packs path*/
			string PackPath = Path.Combine(UserInfos.ProjectDataFolder, "Packs/");
			if (!Directory.Exists(PackPath))
				return;
			
			/*2 : we get all our directories and put it in a list*/
			List<string> directories = Directory.EnumerateDirectories(PackPath).ToList();
			List<string> extraProj = new List<string>();
			
			foreach (string dir in directories)
			{
				string folderName = UTPath.GetFolderName(dir);
				
				/*If project is in the ignore list, skip it*/
				if (Infos.IgnoredProjects.Contains(folderName))
					continue;
					
				/*We convert the game path to a standart synthax (whithout '\' form Windows)*/
				string nPath = UTPath.NormalizePath(dir, false);
				
				if(System.IO.File.Exists(nPath+"/dependencies.txt"))
				{
					bool found = false;
					/*We search in every project if one contains this particular path*/
					foreach (ProjectSettings set in Projects)
					{
						// A folder counts as known only when the normalized path equals a
						// project's AbsolutePackPath exactly, so any difference in spelling or
						// trailing slash leaves it listed as extra.
						if (set.AbsolutePackPath == nPath)
						{
							found = true;
							break;
						}
					}
					
					if (!found)
						extraProj.Add(nPath);
				}
			}
			
			if (extraProj.Count > 0)
			{
				if (MessageBox.Show("Some projects are not present. Do you want to add and configure those projects ?", "Warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					//We create the new list
					List<ProjectItem> items = new List<ProjectItem>();
					
					/*We add Project Names*/
					foreach (string folder in extraProj)
					{
						items.Add(new ProjectItem(folder));
					}
					
					/*We create the new ListProject Dialog that will show the user the new projects.*/ 
					ListProjects lProj = new ListProjects(items, UserInfos.ProjectDataFolder, CreateNewProject);
					lProj.ShowDialog();
					
					/*The list was completed, we put the unselected projects in the ignored projects list*/
					foreach (ProjectItem p in lProj.ProjectList)
					{
						// Folders left unselected join the ignore list so later scans skip them;
						// the Contains check keeps each name in it once.
						if (p.Selected == false && !Infos.IgnoredProjects.Contains(p.FolderName))
							Infos.IgnoredProjects.Add(p.FolderName);
					}
				}
			}
		}
        /// <summary>
        /// Replaces Projects with every settings file that loads, then restores the last selection
        /// and ignore list, and runs the scan for unregistered pack folders last.
        /// </summary>
        protected void LoadConfig()
        {
            string DataFile = Path.Combine(UserInfos.ProjectDataFolder, @"Editor\Local\LastProject.xml");

            try
            {
                // A failure in listing or parsing any settings file lands in the catch. It reports
                // the folder and shuts the editor backend down instead of showing a partial list.
                List<string> files = Directory.EnumerateFiles(UserInfos.ProjectDataFolder + "/Editor/Local/Projects/").ToList();
                List<ProjectSettings> projs = new List<ProjectSettings>();
                foreach (string filePath in files)
                {
                    // Only files whose extension is exactly ".xml" are read, and a file that loads
                    // as null is skipped.
                    if (Path.GetExtension(filePath) == ".xml")
                    {
                        ProjectSettings projectSetting = ProjectSettings.LoadFromXml(filePath);
                        if (projectSetting != null)
                        {
                            // Applied before the project is listed, so every entry in Projects has
                            // passed through FillOverrideSourcePathsIFN.
                            projectSetting.FillOverrideSourcePathsIFN();
                            projs.Add(projectSetting);
                        }
                    }
                }

                Projects = projs;
            }
            catch
            {
                System.Windows.MessageBox.Show("Could not EnumerateFiles in this Folder " + UserInfos.ProjectDataFolder + "/Editor/Local/Projects/", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                EditorBackend.Shutdown();
                return;
            }


            // A missing or unreadable LastProject.xml is ignored silently, leaving Infos as it was
            // and the list unselected.
            if (File.Exists(DataFile))
            {
                try
                {
                    using (TextReader tr = new StreamReader(DataFile))
                    {
                        XmlSerializer xmlSer = new XmlSerializer(typeof(ProjectsInfos));
                        Infos = xmlSer.Deserialize(tr) as ProjectsInfos;

                        tr.Close();
                        // FindIndex gives -1 when the saved name matches no loaded project, which
                        // leaves _ListProjects with no selection.
                        this._ListProjects.SelectedIndex = Projects.FindIndex(p => p.ProjectName == Infos.LastProjectName);
                    }
                }
                catch
                {

                }
            }
			// Runs after Infos is restored so the saved ignore list is honoured during the scan.
			ShowUnsetProjectIFN();
        }
		
        public void FillProjects()
        {
            // Resets the new-name box to its placeholder and notifies bindings by hand, since
            // NewProjectName is a plain auto-property.
            NewProjectName = "NewProjectName";
            OnPropertyChanged("NewProjectName");
            Projects.Clear();

            LoadConfig();
        }
        #endregion


        #region Events

        /// <summary>
        /// Extracts only if every entry stays inside destination, and throws InvalidDataException
        /// otherwise.
        /// </summary>
        private static void ExtractPackage(string package, string destination)
        {
            string root = Path.GetFullPath(destination);
            // The trailing separator stops a sibling folder with the same prefix, such as "Pack2"
            // beside "Pack", from passing the StartsWith test.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            using (ZipFile zip1 = new ZipFile(package))
            {
                // All entries are checked before any is written, so one entry that resolves
                // outside root aborts the whole package with nothing extracted. The comparison
                // ignores case.
                foreach (ZipEntry entry in zip1)
                {
                    string target = Path.GetFullPath(Path.Combine(root, entry.FileName));
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("Package entry lies outside the pack folder: " + entry.FileName);
                }
                // Files already in the pack folder are overwritten without asking.
                zip1.ExtractAll(destination, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        /// <summary>
        /// With no project, or one that fails CheckValidity, nothing happens and the dialog stays
        /// open. Once it is valid, the window closes whether extraction worked or not, and a
        /// failure only shows a message box.
        /// </summary>
        private void OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (CurrentProjectSettings != null)
            {
                if (CurrentProjectSettings.CheckValidity())
                {
                    try
                    {
                        ExtractPackage(PackageToImport, CurrentProjectSettings.AbsolutePackPath);
                    }
                    catch (System.Exception)
                    {
                        System.Windows.MessageBox.Show("Error : can't unpack PopcornFX package");
                    }

                    Close();
                }
            }
        }

		/// <summary>
		/// Callback from ListProjects that registers an existing pack folder as a new project, with
		/// packPath stored as its Pack.
		/// </summary>
		public void CreateNewProject(string newProjectName, string packPath)
		{
			/*If no new Project name is provided, we cannot do anything*/
			if (!string.IsNullOrEmpty(newProjectName))
			{
				/*Here we find a solution for a project that already exist. We append _1, then _2 and so on.*/
				int usePost = 1;
				// Each pass appends to the name already suffixed: with "Foo" and "Foo_1" taken,
				// "Foo" becomes "Foo_1" and then "Foo_1_2".
				while (Projects.Where(p => p != null && p.ProjectName == newProjectName).ToList().Count > 0)
				{
					newProjectName = newProjectName + "_" + (usePost++);
				}
				
				/*We create a new Settings object from the data we have*/
				ProjectSettings _newSettings = new ProjectSettings(newProjectName);
				_newSettings.Pack = packPath;
				
				/*We show the advanced Project Settings to continue configuring this project*/
				AdvancedProjectSettings dlg = new AdvancedProjectSettings(_newSettings);
                dlg.ShowDialog();
				
				// The settings are added only when the dialog validates; a cancelled dialog
				// discards them.
				if (dlg.Validate == true)
				{
					Projects.Add(_newSettings);
					_ListProjects.Items.Refresh();
					CurrentProjectSettings = dlg.CurrentProjectSettings;
				}
			}
			else
			{
				MessageBox.Show("New ProjectName must not be empty !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}
		
        /// <summary>
        /// Unlike CreateNewProject, a clashing name is refused with a warning instead of being
        /// suffixed, and the pack path defaults to "Packs/" plus the name.
        /// </summary>
        private void OnNewProject(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(NewProjectName))
            { 
                if (Projects.Where(p => p != null && p.ProjectName == NewProjectName).ToList().Count > 0)
                {
                    MessageBox.Show(NewProjectName + " already exist !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    ProjectSettings newProj = new ProjectSettings(NewProjectName);
                    newProj.Pack = "Packs/" + NewProjectName;
                    AdvancedProjectSettings dlg = new AdvancedProjectSettings(newProj);

                    dlg.ShowDialog();

                    if (dlg.Validate == true)
                    {
                        Projects.Add(newProj);
                        _ListProjects.Items.Refresh();
                        CurrentProjectSettings = dlg.CurrentProjectSettings;
                    }
                }
            }
            else
            {
                MessageBox.Show("New ProjectName must not be empty !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Reads the projects once the window has loaded, then moves keyboard focus to the OK
        /// button and brings the window to the front.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            FillProjects();

            this._OK.Focus();
            Activate();
        }

        /// <summary>
        /// Takes the text of the first newly selected item as StartupFile, and sets an empty string
        /// when the selection is cleared. Nothing is stored when no project is current.
        /// </summary>
        private void OnRecentFileChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentProjectSettings != null)
            {
                if (e.AddedItems.Count > 0)
                    CurrentProjectSettings.StartupFile = e.AddedItems[0].ToString();
                else
                    CurrentProjectSettings.StartupFile = "";
            }
        }

        /// <summary>
        /// Does the same checks, extraction and closing as OnOk, on a double click.
        /// </summary>
        private void OnDbClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (CurrentProjectSettings != null)
            {
                if (CurrentProjectSettings.CheckValidity())
                {
                    try
                    {
                        ExtractPackage(PackageToImport, CurrentProjectSettings.AbsolutePackPath);
                    }
                    catch (System.Exception)
                    {
                        System.Windows.MessageBox.Show("Error : can't unpack PopcornFX package");
                    }

                    Close();
                }
            }
        }

        /// <summary>
        /// The Delete key rescans the settings files and pack folders through FillProjects.
        /// </summary>
        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                FillProjects();
            }
        }
        #endregion

    }
}
