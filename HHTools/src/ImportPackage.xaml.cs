/*
 * Lets the user import a package either into a new project folder or into an existing project
 * picked from a list. OpenDialog shows the window modally and returns the chosen project name, the
 * remaining package path and whether the user confirmed. On load, FillProjects reads every .xml
 * settings file in the local projects folder and preselects the project named in LastProject.xml.
 * OK either creates a project from the package on the first tab or accepts the selected project if
 * it passes its validity check.
 */
using System.Collections.Generic;
using System.Windows;
using System;
using Ookii.Dialogs.Wpf;
using System.ComponentModel;
using HHTools.Utils;
using System.IO;
using System.Xml.Serialization;
using HHTools.Resources;
using HHTools.Helper;
using System.Windows.Controls;
using System.Windows.Input;

namespace HHTools
{
	/// <summary>
	/// Interaction logic for ImportPackage.xaml
	/// </summary>
	public partial class ImportPackage : Window, INotifyPropertyChanged
	{
		// notify property changed
		public event PropertyChangedEventHandler PropertyChanged;
		// notify property changed
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		/////////////////////////////////////////////////////////////////
		/// <summary/>
		public string NewProjectPath { get; set; }

		// Simple bool to validate export
		public bool Validate = false;
		String PackageToImport = null;

		// use this one for new project opening
		public bool IsProjectSettingsEnabled
		{
			get
			{
				// Raised again from OnTextPropertyChanged each time CurrentProjectSettings is
				// replaced.
				if (CurrentProjectSettings == null)
				{
					return false;
				}
				return true;
			}
		}

		// Window Title
		public string ImportWindowTitle
		{
			get
			{
				return ("PopcornFX SDK v" + Editor.Version.ToString() + " : Import Package");
			}
		}

		// Context Title
		public string ImportMessage
		{
			get
			{
				return ("Importing: " + Path.GetFileName(PackageToImport));
			}
		}

		// Project Name
		public static readonly DependencyProperty CurrentProjectSettingsProperty =
				DependencyProperty.Register(
						"CurrentProjectSettings",
						typeof(ProjectLocalSettings),
						typeof(ImportPackage),
					   new PropertyMetadata(null, OnTextPropertyChanged)
				);
		//
		public ProjectLocalSettings CurrentProjectSettings
		{
			get { return (ProjectLocalSettings)GetValue(CurrentProjectSettingsProperty); }
			set { SetValue(CurrentProjectSettingsProperty, value); }
		}
		//
		public static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			ImportPackage CP = d as ImportPackage;
			CP.OnPropertyChanged("IsProjectSettingsEnabled");
		}

		public static readonly DependencyProperty ProjectsProperty =
				DependencyProperty.Register(
						"Projects",
						typeof(List<ProjectLocalSettings>),
						typeof(ImportPackage),
					   new PropertyMetadata()
				);

		public List<ProjectLocalSettings> Projects
		{
			get { return (List<ProjectLocalSettings>)GetValue(ProjectsProperty); }
			set { SetValue(ProjectsProperty, value); }
		}
		/////////////////////////////////////////////////////////////////
		public HHTools.Helper.RegistrationInfos UserInfos
		{
			get { return Editor.UserInfos; }
		}

		// Export Window Contructor
		public ImportPackage(String package)
		{
			// The window is its own DataContext, so XAML bindings resolve against these
			// properties.
			Infos = new ProjectsInfos();
			Validate = false;
			Projects = new List<ProjectLocalSettings>();
			CurrentProjectSettings = new ProjectLocalSettings("");
			this.DataContext = this;
			PackageToImport = package;

			InitializeComponent();
			//
			// centers the window
			//
			Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left +
						(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
			Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top +
						(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
		}

		public static bool OpenDialog(ref String package, out String projectPack)
		{
			var wnd = new ImportPackage(package);
			wnd.ShowDialog();
			// After a new project is created from the package, PackageToImport is null, so the
			// caller receives null in package.
			projectPack = wnd.CurrentProjectSettings.ProjectName;
			package = wnd.PackageToImport;
			return wnd.Validate;
		}

		private ProjectsInfos Infos
		{
			get;
			set;
		}

		protected void LoadConfig()
		{
			String projectConfigFilePath = System.IO.Path.Combine(UserInfos.ProjectDataFolder, "Editor\\Local\\LastProject.xml");
			String folderPath = UTPath.Join(UserInfos.ProjectDataFolder, "Editor/Local/Projects/");
			// Load the Last Project Settings File
			try
			{
				List<ProjectLocalSettings> projects = new List<ProjectLocalSettings>();
				// Only .xml files are read, and files that fail to load as settings (returning
				// null) are left out.
				foreach (String filename in Directory.EnumerateFiles(folderPath))
				{
					if (System.IO.Path.GetExtension(filename) != ".xml")
						continue;
					ProjectLocalSettings settings = ProjectLocalSettings.LoadFromXml(filename);
					if (settings != null)
						projects.Add(settings);
				}
				Projects = projects;

				OnPropertyChanged("Projects");
				_ListProjects.Items.Refresh();
			}
			catch
			{
				// Failure to enumerate the projects folder is fatal: the backend shuts down.
				MessageBox.Show("Could not EnumerateFiles in this Folder " + folderPath, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				EditorBackend.Shutdown();
				return;
			}

			// Open LastSession to know what was lastProject opened, so we can determine which project to select first.
			{
				if (System.IO.File.Exists(projectConfigFilePath))
				{
					try
					{
						using (TextReader reader = new StreamReader(projectConfigFilePath))
						{
							var serializer = new XmlSerializer(typeof(HHTools.ProjectsInfos));
							Infos = serializer.Deserialize(reader) as ProjectsInfos;
							reader.Close();
							// FindIndex returns -1 when no project matches the last name, leaving
							// the list without a selection. Deserialization errors are ignored and
							// keep the previous Infos.
							_ListProjects.SelectedIndex = Projects.FindIndex(p => p.ProjectName == Infos.LastProjectName);
						}
					}
					// Cannot load settings      
					catch
					{
					}
				}
				ProjectHelper.LoadProjectList();
			}
		}

		public void FillProjects( )
		{
			NewProjectPath = null;
			OnPropertyChanged("NewProjectPath");
			Projects.Clear();

			LoadConfig();
		}

		/////////////////////////////////////////////////////////////////
		private void OnOk(object sender, RoutedEventArgs e)
		{
			// Tab 0 creates a new project. The package is imported into the chosen folder, and the
			// project is created only when Import succeeds and returns a non-empty reason, which
			// is passed to CreateNewProject.
			if (_TabControl.SelectedIndex == 0)
			{
				bool	newProjectIsValid = false;
				if (String.IsNullOrEmpty(NewProjectPath))
					return;

				try
				{
					String reason = null;
					String normalizedNewProjectPath = UTPath.NormalizePath(NewProjectPath);
					if (Package.Import(null, PackageToImport, normalizedNewProjectPath + "/", out reason))
					{
						if (!String.IsNullOrEmpty(reason))
						{
							String projectName = Path.GetFileName(normalizedNewProjectPath);
							ProjectLocalSettings settings = ProjectHelper.CreateNewProject(projectName, normalizedNewProjectPath, reason, null, false);
							if (settings != null)
							{
								CurrentProjectSettings = settings;
								newProjectIsValid = true;
							}
						}
					}
				}
				catch
				{
				}

				// Any failure or exception here closes the window with Validate false.
				if (!newProjectIsValid)
				{
					MessageBox.Show("Can't create PopcornFX project", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					Validate = false;
					Close();
					return;
				}
				PackageToImport = null;
			}

			// An existing project, or one just created, closes the dialog only if its settings
			// pass CheckValidity; otherwise the window stays open.
			if ((CurrentProjectSettings != null) && CurrentProjectSettings.CheckValidity())
			{
				Validate = true;
				Close();
			}
		}

		private void OnBrowse(object sender, RoutedEventArgs e)
		{
			VistaFolderBrowserDialog dlg = new VistaFolderBrowserDialog();
			if (dlg.ShowDialog().Value)
			{
				try
				{
					NewProjectPath = UTPath.NormalizePath(dlg.SelectedPath);
				}
				catch
				{
					NewProjectPath = null;
				}
			}
			// Raised even when the browse is cancelled, so the bound path display refreshes either
			// way.
			OnPropertyChanged("NewProjectPath");
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			Validate = false;
			Close();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.FillProjects();
			_OK.Focus();
			this.Activate();
		}

		private void OnRecentFileChanged(object sender, SelectionChangedEventArgs e)
		{
			if (CurrentProjectSettings != null)
			{
				if (e.AddedItems.Count > 0)
				{
					// The startup file is the first newly selected item's text, and it is cleared
					// when the selection becomes empty.
					CurrentProjectSettings.StartupFile = e.AddedItems[0].ToString();
				}
				else
				{
					CurrentProjectSettings.StartupFile = "";
				}
			}
		}

		private void OnDbClick(object sender, MouseButtonEventArgs e)
		{
			OnOk(sender, e);
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// Delete reloads the project list from disk through FillProjects.
			if (e.Key == Key.Delete)
			{
				String projectconfigPath = Path.Combine(UserInfos.ProjectDataFolder, @"Editor\Local\Projects\" + CurrentProjectSettings.ProjectName + ".xml");
				this.FillProjects();
			}
		}
	}
}
