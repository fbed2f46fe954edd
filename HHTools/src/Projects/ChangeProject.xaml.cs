/*
 * Lets the user choose which local project to open, or register one more, and remembers the
 * choice. The constructor reads LastProject.xml from the user's project data folder and preselects
 * the last project by name. OK loads the selection's global settings, checks it, writes its name
 * back to the same file and closes with Validate set. Adding or creating a project appends it to
 * the shared Projects list and selects it; PropertyChanged then updates the bound list and the
 * settings panel.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using HHTools.Helper;
using HHTools.Projects;
using HHTools.Resources;
using HHTools.Utils;

namespace HHTools
{
    /// <summary>
    /// Picks the project to open among the local projects, or adds one (an existing project folder
    /// or a new project). The last project opened (Editor/Local/LastProject.xml) is selected first.
    /// </summary>
    public partial class ChangeProject : Window, INotifyPropertyChanged
    {
        public enum ProjectTemplateType
        {
            Default,
            Unity,
            Unreal,
            IClone,
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Set only by OnOk just before it closes the window, so the caller can tell a confirmed
        /// choice from a cancel or a closed window.
        /// </summary>
        public bool Validate = false;
        public List<ProjectLocalSettings> Projects { get; set; }

        private ProjectLocalSettings m_CurrentProjectSettings;
        public ProjectLocalSettings CurrentProjectSettings
        {
            get { return m_CurrentProjectSettings; }
            // Both names are raised because IsProjectSettingsEnabled is computed from this value
            // and has no notification of its own.
            set { m_CurrentProjectSettings = value; OnPropertyChanged("CurrentProjectSettings"); OnPropertyChanged("IsProjectSettingsEnabled"); }
        }

        public bool IsProjectSettingsEnabled { get { return CurrentProjectSettings != null; } }

        /// <summary>
        /// Built again on every read from Editor.UserInfos, so it follows the data folder
        /// registered at that moment.
        /// </summary>
        private static string LastProjectFile { get { return Editor.UserInfos.ProjectDataFolder + "/Editor/Local/LastProject.xml"; } }

        public ChangeProject(List<ProjectLocalSettings> projects)
        {
            Projects = projects;
            ProjectsInfos infos = LoadInfos();
            // Find gives null when no project has the remembered name, or none was saved, which
            // leaves nothing selected.
            CurrentProjectSettings = projects.Find(p => p.ProjectName == infos.LastProjectName);
            // Set before InitializeComponent so the XAML bindings resolve against this window as
            // soon as they are created.
            DataContext = this;
            InitializeComponent();
        }

        private static ProjectsInfos LoadInfos()
        {
            try
            {
                using (StreamReader reader = new StreamReader(LastProjectFile))
                    return (ProjectsInfos)new XmlSerializer(typeof(ProjectsInfos)).Deserialize(reader);
            }
            catch
            {
                // Any failure, a missing file included, yields empty infos, so the first run
                // simply selects nothing.
                return new ProjectsInfos();
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (CurrentProjectSettings == null)
                return;
            CurrentProjectSettings.LoadGlobalSettingsIFP();
            if (!CurrentProjectSettings.CheckValidity())
                return;
            // Reloaded here rather than kept from the constructor, so the file's other fields are
            // written back as they are on disk now.
            ProjectsInfos infos = LoadInfos();
            infos.LastProjectName = CurrentProjectSettings.ProjectName;
            // Reading adds the stored names after the ones the constructor puts in.
            infos.IgnoredProjects = infos.IgnoredProjects.Distinct().ToList();
            try
            {
                using (StreamWriter writer = new StreamWriter(LastProjectFile))
                    new XmlSerializer(typeof(ProjectsInfos)).Serialize(writer, infos);
            }
            catch (System.Exception ex)
            {
                FileLogger.Instance.AddMessageLog(ELogSeverity.Warning, "ChangeProject", ex.Message);
            }
            // A failed save is only logged: the chosen project still opens, and the file keeps its
            // previous content.
            Validate = true;
            Close();
        }

        private string BrowseFolder(string description)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = description;
            // Returns null on cancel, and both callers then do nothing.
            return dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ? UTPath.NormalizePath(dlg.SelectedPath) : null;
        }

        private void AddAndSelect(ProjectLocalSettings project)
        {
            if (project == null)
                return;
            Projects.Add(project);
            // Projects is a plain List, so the list box needs an explicit refresh to show the new
            // entry.
            _ListProjects.Items.Refresh();
            CurrentProjectSettings = project;
        }

        private void OnAddProject(object sender, RoutedEventArgs e)
        {
            string folder = BrowseFolder("Folder of the project to add");
            if (folder != null)
                AddAndSelect(ProjectHelper.AddNewProjectReference(folder, null));
        }

        /// <summary>
        /// The engine the project is made for is asked first; the project goes in a new folder.
        /// </summary>
        private void OnNewProject(object sender, RoutedEventArgs e)
        {
            SelectProjectTemplateType templateDlg = new SelectProjectTemplateType();
            templateDlg.ShowDialog();
            if (templateDlg.Cancelled)
                return;
            string folder = BrowseFolder("Folder of the new " + templateDlg.ProjectTemplate + " project");
            if (folder != null)
                AddAndSelect(ProjectHelper.CreateNewProject(Path.GetFileName(folder), folder, true));
        }
    }
}
