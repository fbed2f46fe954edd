using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using HHTools.Utils;

namespace HHTools.Resources
{
    /// <summary>
    /// The user's own settings of one project, stored as &lt;data folder&gt;/Editor/Local/Projects/
    /// &lt;ProjectName&gt;.xml (root element ProjectLocalSettings): the project file's path, recent
    /// files, the content browser's filter, selection and expanded folders, and the bake options.
    /// The project's shared settings (GlobalSettings) live in the project file itself.
    /// </summary>
    public class ProjectLocalSettings
    {
        public string ProjectName { get; set; }
        /// <summary>The project file (*.pkproj).</summary>
        public string ProjectPath { get; set; }
        public string StartupFile { get; set; } = "";
        public int MaxRecentFiles { get; set; } = 32;
        public List<string> RecentFiles { get; set; } = new List<string>();
        public List<string> TextureImporterFolder { get; set; } = new List<string>();

        public bool IsFiltered { get; set; }
        public string FilterText { get; set; }
        public string SelectedFolderPath { get; set; }
        public List<string> SelectedResourcePaths { get; set; } = new List<string>();
        public List<string> ExpandedPaths { get; set; } = new List<string>();
        public bool ShowPackDependencies { get; set; }
        public bool AutoOpenAssetOnCreate { get; set; } = true;
        /// <summary>Passed as is to each particle editor's native fields of the same names.</summary>
        public bool EnableLocalizePages { get; set; }
        public bool DefaultLocalizePages { get; set; }

        public bool SaveOnBake { get; set; } = true;
        public bool BakeAll { get; set; }
        public bool BakeDependencies { get; set; } = true;
        public bool ForceFullBake { get; set; }

        [XmlIgnore]
        public PopcornProject GlobalSettings { get; set; } = new PopcornProject();

        /// <summary>The file these settings were read from; SaveLocalSettings writes back there.</summary>
        private string m_LoadedFrom;

        public ProjectLocalSettings() { }

        public ProjectLocalSettings(string projectName)
        {
            ProjectName = projectName;
        }

        /// <summary>The folder that holds the project file ('/' separators).</summary>
        [XmlIgnore]
        public string ProjectFolder
        {
            get { return string.IsNullOrEmpty(ProjectPath) ? null : UTPath.NormalizePath(Path.GetDirectoryName(ProjectPath)); }
        }

        /// <summary>
        /// The project's root, ending with '/' (callers append relative paths to it): RootLocation
        /// taken from the project file's folder.
        /// </summary>
        [XmlIgnore]
        public string RootProjectFolder
        {
            get
            {
                string root = GlobalSettings.RootLocation;
                if (ProjectFolder == null)
                    return null;
                return UTPath.NormalizePath(Path.IsPathRooted(root ?? "") ? root : ProjectFolder + "/" + root, true);
            }
        }

        public string FilePath()
        {
            return m_LoadedFrom ?? _DefaultFilePath(ProjectName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string _DefaultFilePath(string projectName)
        {
            return Editor.UserInfos.ProjectDataFolder + "/Editor/Local/Projects/" + projectName + ".xml";
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read. The project file is not read
        /// here: LoadGlobalSettingsIFP does that.
        /// </summary>
        public static ProjectLocalSettings LoadFromXml(string path)
        {
            try
            {
                using (var reader = new StreamReader(path))
                {
                    var settings = (ProjectLocalSettings)new XmlSerializer(typeof(ProjectLocalSettings)).Deserialize(reader);
                    settings.m_LoadedFrom = path;
                    return settings;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void SaveLocalSettings()
        {
            string path = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var writer = new StreamWriter(path))
                new XmlSerializer(typeof(ProjectLocalSettings)).Serialize(writer, this);
            m_LoadedFrom = path;
        }

        public void SaveAll()
        {
            SaveLocalSettings();
            GlobalSettings.Save(ProjectPath);
        }

        /// <summary>
        /// Reads the project file when it exists (else keeps the defaults), then makes sure the
        /// resource type list matches the editor's.
        /// </summary>
        public void LoadGlobalSettingsIFP()
        {
            if (System.IO.File.Exists(ProjectPath))
                GlobalSettings = PopcornProject.Load(ProjectPath);
            GlobalSettings.FillResourceTypesIFN();
        }

        /// <summary>
        /// Reads the project file's path back from the settings file and the project file again,
        /// after an upgrade rewrote or renamed them.
        /// </summary>
        public void Refresh()
        {
            ProjectLocalSettings saved = LoadFromXml(FilePath());
            if (saved != null)
                ProjectPath = saved.ProjectPath;
            LoadGlobalSettingsIFP();
        }

        /// <summary>The newest path goes first, once; the list keeps MaxRecentFiles entries.</summary>
        public void AddRecentFile(string path)
        {
            RecentFiles.Remove(path);
            RecentFiles.Insert(0, path);
            CleanRecentFilesIFN();
            SaveLocalSettings();
        }

        public void CleanRecentFilesIFN()
        {
            RecentFiles = RecentFiles.Where(f => !string.IsNullOrEmpty(f)).Distinct().Take(MaxRecentFiles).ToList();
        }

        public string GetSourcePathFromType(EResourceType type)
        {
            if (type == EResourceType.ParticleEffect)
                return GlobalSettings.PrefferedResourceFolder_Effects;
            if (type == EResourceType.Mesh)
                return GlobalSettings.PrefferedResourceFolder_Meshes;
            string name = type.ToString();
            return (name.EndsWith("y") ? name.Substring(0, name.Length - 1) + "ies" : name + "s") + "/";
        }

        public Version GetProjectFullRevision()
        {
            return Editor.GetPackageRevisionID(ProjectFolder);
        }

        public bool IsOutOfDate()
        {
            return Editor.IsProjectOutOfDate(ProjectFolder);
        }

        /// <summary>
        /// A package made by a newer editor than this one cannot be imported.
        /// </summary>
        public bool IsPackageCompatible(string packageProjectDir, string unpackedDir)
        {
            Version packageRevision = Editor.GetPackageRevisionID(packageProjectDir);
            if (packageRevision <= Editor.Revision)
                return true;
            System.Windows.MessageBox.Show("The package in '" + unpackedDir + "' was made with a newer editor (" + packageRevision +
                ") than this one (" + Editor.Revision + ") and cannot be imported.", "Incompatible package",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            return false;
        }

        /// <summary>The project file and the root folder must exist.</summary>
        public bool CheckValidity()
        {
            string error = "";
            if (!System.IO.File.Exists(ProjectPath))
                error += "The project file '" + ProjectPath + "' does not exist !\n";
            else if (!Directory.Exists(RootProjectFolder))
                error += "The directory '" + RootProjectFolder + "' does not exist !\n";
            if (error.Length == 0)
                return true;
            System.Windows.MessageBox.Show(error, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            return false;
        }
    }
}
