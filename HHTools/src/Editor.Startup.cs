using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using HHTools.BaseObjects;
using HHTools.Editors;
using HHTools.Helper;
using HHTools.Resources;
using HHTools.Utils;
using HHTools.WebStats;

namespace HHTools
{
    /// <summary>
    /// The editor's start, run by App.OnStartup once the settings are loaded and the bridge hooked.
    /// </summary>
    public static partial class Editor
    {
        private static FileSystemWatcher s_PackWatcher;

        /// <summary>
        /// Opens the project named (-pr), found in a folder (-af, -apr) or picked in the package's
        /// import window (-pk), or else the one the user picks; offers the upgrader when the
        /// project is out of date; starts the engine, the dispatchers and the editors; shows the
        /// content browser (and the welcome dialog on the first start); watches the project folder;
        /// starts the usage statistics session; then opens the resource (-rc, -af) and imports the
        /// package (-pk).
        /// </summary>
        public static void Startup(string projectPath, string projectContainingFolder, string fileName, string packagePath)
        {
            UpgradeLocalProjectSettings(ProjectHelper.ProjectListFolder);
            // -pk: the import window picks the project to open (or unpacks the package into a new
            // one, and then hands back no package); cancelling it imports nothing.
            string packProject;
            if (!string.IsNullOrEmpty(packagePath))
            {
                if (ImportPackage.OpenDialog(ref packagePath, out packProject))
                    projectPath = packProject;
                else
                    packagePath = null;
            }
            // LoadProjectList has shut the engine down when it fails.
            List<ProjectLocalSettings> projects = ProjectHelper.LoadProjectList();
            if (projects == null)
            {
                Application.Current.Shutdown();
                return;
            }
            ProjectLocalSettings project = FindProject(projects, projectPath, projectContainingFolder);
            if (project == null)
            {
                ChangeProject dlg = new ChangeProject(projects);
                dlg.ShowDialog();
                project = dlg.Validate ? dlg.CurrentProjectSettings : null;
            }
            if (project == null)
            {
                FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "No project opened");
                EditorBackend.Shutdown();
                Application.Current.Shutdown();
                return;
            }
            project.LoadGlobalSettingsIFP();
            if (IsProjectOutOfDate(project.ProjectFolder))
                new UpgraderWindow(project).ShowDialog();

            m_ProjectSettings = project;
            StartupPack = project.RootProjectFolder;
            FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Project " + project.ProjectName + " : " + project.RootProjectFolder);

            if (!EditorBackend.StartupCore() || !EditorBackend.Startup(project.RootProjectFolder, project.ProjectPath, IsDeveloperVersion))
                FileLogger.Instance.AddMessageLog(ELogSeverity.Error, "Startup", "EditorBackend.Startup failed");
            // The engine worker refreshes the output log on each pass: the log must be built here,
            // on the UI thread, before the worker starts.
            _ = Controls.OutputLog.Instance;
            DispatcherHelper.CreateDispatcher(true);
            DispatcherHelper.Start();

            foreach (string module in new string[] { "Core", "Audio", "Particles", "BaseEditor" })
                ModuleConfigManager.RegisterModuleConfig(module, "Config/Editor.pkcf/" + module);
            List<AbstractEditorManager> managers = new List<AbstractEditorManager> { ParticleEditorManager.Instance, MeshEditorManager.Instance,
                MaterialProxyEditorManager.Instance, ModelEditorManager.Instance, EntityEditorManager.Instance, LevelEditorManager.Instance };
            if (HasNodalEditor)
                managers.Add(NodalEditorManager.Instance);
            foreach (IModule module in managers)
                module.Startup();

            // App.OnStartup shows its dialogs with an explicit shutdown; from here closing the
            // content browser ends the program.
            Application.Current.MainWindow = ContentBrowser.Instance;
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            ContentBrowser.Instance.Show();
            ContentBrowser.Instance.OnRebuildRegistryIFN();
            ContentBrowser.Instance.OnRecoverAllTmpFiles();
            EditorBackend.EndStartup();
            // A new registration carries no version yet: on that first start the welcome dialog
            // shows, and closing it saves the infos stamped with this version.
            if (string.IsNullOrEmpty(UserInfos.Version))
            {
                UserInfos.Version = Version;
                new WelcomeDialog().Show();
            }

            try
            {
                s_PackWatcher = new FileSystemWatcher(project.RootProjectFolder);
            }
            catch (Exception e)
            {
                FileLogger.Instance.AddMessageLog(ELogSeverity.Error, "Startup", "Cannot watch " + project.RootProjectFolder + " : " + e.Message);
            }

            WebStatsTool = new EditorWebStats();
            WebStatsTool.CheckForPreviousCrashAndSendIFN();
            WebStatsTool.StartNewSession(project.ProjectName);

            if (IsTestingHistories)
                ContentBrowser.Instance.RunTestingHistories();
            if (!string.IsNullOrEmpty(fileName))
                ContentBrowser.Instance.OpenResourceFile(fileName);
            if (!string.IsNullOrEmpty(packagePath))
                Package.Import(m_ProjectSettings, packagePath);
        }

        /// <summary>
        /// The project of that name, or else the one whose file sits in that folder; a folder no
        /// local project knows is added to the list.
        /// </summary>
        private static ProjectLocalSettings FindProject(List<ProjectLocalSettings> projects, string projectName, string projectFolder)
        {
            if (!string.IsNullOrEmpty(projectName))
                return projects.Find(p => p.ProjectName == projectName);
            if (string.IsNullOrEmpty(projectFolder))
                return null;
            string folder = UTPath.NormalizePath(projectFolder).ToLower();
            ProjectLocalSettings found = projects.Find(p => UTPath.NormalizePath(p.ProjectFolder).ToLower() == folder);
            return found ?? ProjectHelper.AddNewProjectReference(UTPath.NormalizePath(projectFolder), null);
        }
    }
}
