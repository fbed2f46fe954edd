/*
 * Holds application-wide setup: executable paths, the registered resource types, and the startup
 * sequence that prepares the user's project data folder. The constructor publishes the instance as
 * `Editor.GlobalAppSettings`, and `Startup` must then be called once. `Startup` applies the theme,
 * registers every resource type and loads the registration info. When the stored version differs
 * from `Editor.Version`, it copies default window layouts into the data folder. Finally it loops
 * until the data folder can be created and made the current directory, or until the user cancels,
 * and returns whether that succeeded.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;

using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using HHTools.Resources;
using HHTools.Helper;
using Ionic.Zip;

namespace HHTools.Utils
{
    public class AppSettings
    {
        //Paths
        static public string ExecutableFullPath { get { return Assembly.GetEntryAssembly().Location; } }

        static public string ExecutableDirectory { get { return Path.GetDirectoryName(ExecutableFullPath); } }
        /// <summary>
        /// Returns the parent of the executable's folder. For example, an executable at
        /// C:\App\bin\tool.exe gives ExecutableDirectory C:\App\bin and ApplicationDirectory
        /// C:\App. Default layouts are read from this directory.
        /// </summary>
        static public string ApplicationDirectory { get { return Path.GetDirectoryName(ExecutableDirectory); } }

        /// <summary>
        /// Creates the data folder and its Editor/Local/Projects and Packs subfolders. It returns
        /// true only when every creation succeeds. Any exception, such as an invalid path or
        /// missing permission, is swallowed and yields false.
        /// </summary>
        public bool TryToChangeDataFolder(string projectDataFolder)
        {
            bool noProjectFound = (Editor.UserInfos == null) || (Directory.Exists(projectDataFolder) == false);
            try
            {
                Directory.CreateDirectory(projectDataFolder);
                Directory.CreateDirectory(projectDataFolder + "/Editor/Local/Projects/");
                Directory.CreateDirectory(projectDataFolder + "/Packs");
                if (noProjectFound == false)
                {
                    List<string> projectFoundInDataFolder = Directory.EnumerateFiles(projectDataFolder + "/Editor/Local/Projects/").ToList();
                    noProjectFound = projectFoundInDataFolder.Count <= 0;
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        public List<AbstractResourceType> GlobalResourceType { get; set; }

        public AppSettings()
        {
            // Each new instance replaces the global reference, so the most recently constructed
            // `AppSettings` is the one the editor uses.
            Editor.GlobalAppSettings = this;

            GlobalResourceType = new List<AbstractResourceType>();
        }
    
        public bool Startup()
        {
            FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.ApplyTheme");
            ThemeManager.ApplyTheme(Application.Current, "ZENDARIX-Designer_SkinDark");

            FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.SanityCheck");

            GlobalResourceType.Add(new ResourceType_ParticleEffect(true));
            GlobalResourceType.Add(new ResourceType_Mesh(true));
            GlobalResourceType.Add(new ResourceType_Material(true));
            GlobalResourceType.Add(new ResourceType_Texture(true));
            GlobalResourceType.Add(new ResourceType_TextureAtlas(true));
            GlobalResourceType.Add(new ResourceType_Font(true));
            GlobalResourceType.Add(new ResourceType_VectorField(true));
            GlobalResourceType.Add(new ResourceType_Sound(true));
            GlobalResourceType.Add(new ResourceType_SimCache(true));
            GlobalResourceType.Add(new ResourceType_Animation(true));
            GlobalResourceType.Add(new ResourceType_Video(true));
            GlobalResourceType.Add(new ResourceType_Alembic(true));
            GlobalResourceType.Add(new ResourceType_Unknown(true));

            FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.FillGlobalResourceInfosCategories");
            // Category filling runs only after all resource types above have been added to
            // `GlobalResourceType`.
            AbstractResourceType.FillGlobalResourceInfosCategories();

            FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.RegistrationInfos.LoadInfos Begin");
            Editor.UserInfos = RegistrationInfos.LoadInfos();
            FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.RegistrationInfos.LoadInfos End");

            // This block runs when the stored registration comes from a different editor version.
            // For each of the three modules, it copies the default `Layout.xml` from the
            // application directory into the user's data folder. It then stamps the current
            // version and saves, so the copy happens once per version change.
            if (Editor.UserInfos != null && Editor.UserInfos.Version != Editor.Version)
            {
                FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.RegistrationInfos.Modules - Init");

                string path;
                List<String> modulesName = new List<string>();
                modulesName.Add("MeshEditor");
                modulesName.Add("ContentBrowser");
                modulesName.Add("ParticleEditor");

                FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.RegistrationInfos.Modules - Filled");
                foreach (string s in modulesName)
                {
                    FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.RegistrationInfos.Module - " + s);

                    if (Editor.UserInfos != null)
                    {
                        FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.RegistrationInfos.Module - " + s + " _ localLayoutPath");

                        path = Editor.UserInfos.ProjectDataFolder + "/Editor/WPF/" + s + "/Layout.xml";
                    }
                    else
                    {
                        FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.RegistrationInfos.Module - " + s + " _ Layout");

                        path = "./Editor/WPF/" + s + "/Layout.xml";
                    }
                    FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.RegistrationInfos.NormalizePaths");

                    path = UTPath.NormalizePath(path);
                    string defaultPath = UTPath.NormalizePath(ApplicationDirectory + "/Editor/WPF/" + s + "/Layout.xml");

                    FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.RegistrationInfos.CopyDefaultLayout " + defaultPath + " to " + path);

                    Editors.FloatingEditor.CopyLayout(defaultPath, path);
                }
                FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "Startup", "Editor.UserInfos.Save");

                Editor.UserInfos.Version = Editor.Version;
                Editor.UserInfos.Save();
            }

            // With no stored registration, the user must register. If the dialog yields no info,
            // startup fails.
            if (Editor.UserInfos == null)
            {
                Registration registration = new Registration(true);
                registration.ShowDialog();
                Editor.UserInfos = registration.Infos;
                if (Editor.UserInfos == null)
                    return false;
            }

            bool validDataFolder = true;
            bool tryChangeCurrentDirectorySuccess = false;
            // `validDataFolder` starts true only so the loop is entered. Each pass resets it, so
            // the loop repeats only when the user asks to retry. Success sets the current
            // directory to the data folder and ends the loop.
            while (validDataFolder == true && tryChangeCurrentDirectorySuccess == false)
            {
                validDataFolder = false; //we suppose that's ok
                tryChangeCurrentDirectorySuccess = false;
                if (TryToChangeDataFolder(Editor.UserInfos.ProjectDataFolder) == true)
                {
                    try
                    {
                        Directory.SetCurrentDirectory(Editor.UserInfos.ProjectDataFolder);
                        tryChangeCurrentDirectorySuccess = true;
                    }
                    catch
                    {
                    }
                }

            if (tryChangeCurrentDirectorySuccess == false)
                {
                    MessageBoxResult result = System.Windows.MessageBox.Show(
                        "Cannot set current directory to:\n\"" + Editor.UserInfos.ProjectDataFolder + "\"\n\n" +
                        "Please specify another project data folder...",
                        "Invalid project data folder",
                        MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                    // Choosing OK reopens registration with the folder reset to `DefaultDataPath`,
                    // then loops to try the new folder. Cancel leaves `validDataFolder` false, so
                    // the loop ends and `Startup` returns false after saving.
                    if (result == MessageBoxResult.OK)
                    {
                        validDataFolder = true;
                        Registration registration = new Registration(Editor.UserInfos, true);
                        registration.Infos.ProjectDataFolder = DefaultDataPath;
                        registration.ShowDialog();
                        Editor.UserInfos = registration.Infos;
                        if (Editor.UserInfos == null)
                            return false;
                    }
                }
            }

            Editor.UserInfos.Save();
            return tryChangeCurrentDirectorySuccess;
        }

        /// <summary>
        /// Builds a fixed vendor/product subfolder under the user's Documents folder. The folder is
        /// created on every read if missing, so reading this property has a side effect on disk.
        /// </summary>
        public string DefaultDataPath
        {
            get
            {
                DirectoryInfo di = new DirectoryInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
                string path = UTPath.NormalizePath(di.FullName + "/Sample Vendor/PopcornFX/");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
