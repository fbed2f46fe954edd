using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using HHTools.Utils;

namespace HHTools.Resources
{
    /// <summary>
    /// The project's shared settings, stored in the project file (*.pkproj; the class name is its
    /// root element) that ProjectLocalSettings.ProjectPath names. Folder paths are relative to the
    /// project's root and end with '/'; RootLocation is the root relative to the project file's
    /// folder ("" is that folder).
    /// </summary>
    public class PopcornProject : INotifyPropertyChanged
    {
        public string RootLocation { get; set; } = "";
        public string ThumbnailsFolderPath { get; set; } = "Editor/Thumbnails/";
        public string CacheFolderPath { get; set; } = "Cache/";
        public string ConfigFolderPath { get; set; } = "Config/";
        public string TemplatesFolderPath { get; set; } = "Templates/";
        public string PrefferedResourceFolder_Effects { get; set; } = "Particles/";
        public string PrefferedResourceFolder_Meshes { get; set; } = "Meshes/";

        public EAxisSystem AxisSystem { get; set; }
        public double ScaleFactor { get; set; } = 1.0;

        public string ValidateAssetCommandLine { get; set; }
        public string PreUpgradeCommandLine { get; set; }
        public string PostUpgradeCommandLine { get; set; }
        public string PreAddFileCommandLine { get; set; }
        public string PostAddFileCommandLine { get; set; }
        public string PreRemoveFileCommandLine { get; set; }
        public string PostRemoveFileCommandLine { get; set; }

        public int MaxSimCachePointCount { get; set; } = 1000000;
        public int MaxSimCacheFileSizeMb { get; set; } = 100;

        /// <summary>
        /// Indexed by (int)EResourceType; FillResourceTypesIFN builds it (not in the constructor,
        /// which XmlSerializer also runs).
        /// </summary>
        public List<AbstractResourceType> ResourcesTypes { get; set; }
        public List<PlatformSettings> PlatformSettingsList { get; set; } = new List<PlatformSettings>();
        public List<string> SimCacheAttrFiltersList { get; set; } = new List<string>();
        public List<string> ExcludePathList { get; set; } = new List<string>();
        public List<string> IncludePathList { get; set; } = new List<string>();
        public List<string> ExternalResourcesPathList { get; set; } = new List<string>();
        public List<SettingsNamedValue> PhysicsSurfaceTypeList { get; set; } = new List<SettingsNamedValue>();
        public List<SettingsNamedValue> PhysicsCollisionFilterList { get; set; } = new List<SettingsNamedValue>();

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A saved list in the registration order is kept (with its extensions); a missing one, or
        /// one that no longer matches the editor's types, is replaced by the editor's types.
        /// </summary>
        public void FillResourceTypesIFN()
        {
            var global = Editor.GlobalAppSettings.GlobalResourceType;
            bool same = ResourcesTypes != null && ResourcesTypes.Count == global.Count;
            for (int i = 0; same && i < global.Count; ++i)
                same = ResourcesTypes[i].ResourceType == global[i].ResourceType;
            if (!same)
                ResourcesTypes = new List<AbstractResourceType>(global);
        }

        /// <summary>
        /// Maps a path of a project laid out as src to this project's layout: a path under one of
        /// src's cache, thumbnails, config or templates folders (the longest that matches) moves to
        /// the same folder here.
        /// </summary>
        public string RelocateResourcePath(PopcornProject src, string relPath)
        {
            string[,] folders = {
                { src.CacheFolderPath, CacheFolderPath }, { src.ThumbnailsFolderPath, ThumbnailsFolderPath },
                { src.ConfigFolderPath, ConfigFolderPath }, { src.TemplatesFolderPath, TemplatesFolderPath } };
            int best = -1;
            for (int i = 0; i < folders.GetLength(0); ++i)
            {
                string from = UTPath.NormalizePath(folders[i, 0], true);
                if (from != "/" && relPath.StartsWith(from, System.StringComparison.OrdinalIgnoreCase) &&
                    (best < 0 || from.Length > UTPath.NormalizePath(folders[best, 0], true).Length))
                    best = i;
            }
            if (best < 0)
                return relPath;
            return UTPath.NormalizePath(folders[best, 1], true) + relPath.Substring(UTPath.NormalizePath(folders[best, 0], true).Length);
        }

        public static string AxisSystemToFriendlyString(EAxisSystem axis)
        {
            switch (axis)
            {
                case EAxisSystem.Axis_RightHand_Z_Up: return "Right-handed, Z up";
                case EAxisSystem.Axis_LeftHand_Y_Up: return "Left-handed, Y up";
                case EAxisSystem.Axis_LeftHand_Z_Up: return "Left-handed, Z up";
                default: return "Right-handed, Y up";
            }
        }

        public static PopcornProject Load(string path)
        {
            using (var reader = new StreamReader(path))
                return (PopcornProject)new XmlSerializer(typeof(PopcornProject)).Deserialize(reader);
        }

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var writer = new StreamWriter(path))
                new XmlSerializer(typeof(PopcornProject)).Serialize(writer, this);
        }
    }
}
