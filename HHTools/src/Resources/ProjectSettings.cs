/*
 * Holds one project's settings and saves them as XML in the user's project data folder, under a
 * file named after ProjectName. The named constructor fills defaults and seeds the resource-type
 * and source-path lists from GlobalAppSettings. LoadFromXml deserializes through the parameterless
 * constructor, replaces null lists and refreshes the resource types. Path helpers resolve
 * pack-relative locations from Pack. List-valued settings are WPF dependency properties, and the
 * fill methods raise the INotifyPropertyChanged event.
 */
using HHTools.Resources;
using HHTools.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Xml.Serialization;
using HHTools.Utils.AppSettings;
using Editor;
using System.ComponentModel;
using Editor.Extensions.ContentBrowser;

namespace HHTools.Resources
{
    /// <summary>
    /// XmlSerializer writes public read/write properties and public fields such as MaxRecentFiles;
    /// read-only ones like AbsolutePackPath and IsLocalPath are not stored.
    /// </summary>
    [Serializable()]
    public class ProjectSettings : DependencyObject, INotifyPropertyChanged
    {

        // Create the OnPropertyChanged method to raise the event
        public void OnPropertyChanged(String propertyName)
        {
            // The event is null while no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing for folders that already exist, so repeat calls
        /// are harmless; the loop throws if OverrideSourcePaths is still null.
        /// </summary>
        public void CreateResourceDirectoryIFN()
        {
            // Create the build thumbnails directory
            System.IO.Directory.CreateDirectory(GetAbsolutePathFromPack("Editor/Thumbnails"));

            // Create all registered directories if the folder doesnt already exists
            foreach (SourceTypeEntry ent in OverrideSourcePaths)
            {
                if (!String.IsNullOrEmpty(ent.PathSources))
                {
                    System.IO.Directory.CreateDirectory(GetAbsolutePathFromPack(ent.PathSources));
                }
            }
        }

        public String GetAbsolutePathFromPack(string path)
        { 
			// Plain concatenation with no normalization: a pack path "C:/Game/Pack" and
			// "Editor/Thumbnails" give "C:/Game/Pack/Editor/Thumbnails".
			return AbsolutePackPath + "/" + path;
		}

        public String GetCachePathFromType(EResourceType resType)
        {
            // The result stays relative, for example "Cache/Models/" when the Models type uses the
            // default folder.
            return "Cache/" + GetSourcePathFromType(resType);
        }
      
        public String GetSourcePathFromType(EResourceType resType)
        {
            // The first override entry for the type wins, and its path is returned exactly as
            // stored, with no trailing slash added.
            foreach (SourceTypeEntry ent in OverrideSourcePaths)
            {
                if (ent.ResourceTypeID == resType)
                    return ent.PathSources;
            }
            // The enum value is used as an index into ResourcesDefaultFolders, so the two orders
            // must line up; an index past the ten entries throws.
            return ResourceTypeItem.ResourcesDefaultFolders[(int)resType] + "/";
        }

        public String GetAbsoluteSourcePathFromType(EResourceType resType)
        {
            return GetAbsoluteSourcePath(GetSourcePathFromType(resType));
        }
        
 	    public String GetAbsoluteSourcePath(string path)
        {
            // Any colon counts as a drive-qualified path such as "C:/Assets", which is returned
            // unchanged; everything else is joined to the pack path.
            if (path.Contains(':'))
                return path;
            else
                return AbsolutePackPath + "/" + path;
        }

        // the project name
        public String ProjectName { get; set; }

        // the pack path
        public String Pack { get; set; }

        // the absolute pack path
        public String AbsolutePackPath
        {
            get
            {
                // A relative Pack is resolved against the process's current directory on every
                // read, so changing the working directory changes the result.
                if (IsLocalPath)
                {
                    return UTPath.NormalizePath(System.Environment.CurrentDirectory + "/" + this.Pack, false);
                }
                else
                {
                    return UTPath.NormalizePath(this.Pack, false);
                }
            }
        }

        public Boolean IsLocalPath
        {
            get
            {
                // Local is decided by UTPath.IsAbsolute on Pack alone; AbsolutePackPath and
                // CheckValidity both depend on it.
                return !UTPath.IsAbsolute(this.Pack);
            }
        }

        // the axis system
        public EAxisSystem AxisSystem { get; set; }

        // the default unit system
        public EUnitSystem UnitSystem { get; set; }

        // Scale System (User Level)
        public double ScaleFactor { get; set; }

        // Folder path for texture imports
        public static readonly DependencyProperty TextureImporterFolderProperty = DependencyProperty.Register("TextureImporterFolder", typeof(List<string>), typeof(ProjectSettings), new PropertyMetadata());
        public List<String> TextureImporterFolder 
        { 
            get { return (List<string>)GetValue(TextureImporterFolderProperty); }
            set { SetValue(TextureImporterFolderProperty, value); }
        }

        ///////////////////////////////////////////////////////////////////////////
        // Source Paths

        // Source path overrides per resource type
        public static readonly DependencyProperty OverrideSourcePathsProperty = DependencyProperty.Register("OverrideSourcePaths", typeof(List<SourceTypeEntry>), typeof(ProjectSettings), new PropertyMetadata());
        /// <summary>
        /// Entries here take precedence over the default folders in GetSourcePathFromType and are
        /// the folders CreateResourceDirectoryIFN creates.
        /// </summary>
        public List<SourceTypeEntry> OverrideSourcePaths
        {
            get { return (List<SourceTypeEntry>)GetValue(OverrideSourcePathsProperty); }
            set { SetValue(OverrideSourcePathsProperty, value); }
        }

        public bool EditFileOnStartup { get; set; }

        // Max number of recent files:
        public int MaxRecentFiles;

        ///////////////////////////////////////////////////////////////////////////
        // Recent Files

        public static readonly DependencyProperty RecentFilesProperty = DependencyProperty.Register("RecentFiles", typeof(List<String>), typeof(ProjectSettings), new PropertyMetadata());
        public List<String> RecentFiles
        {
            get { return (List<String>)GetValue(RecentFilesProperty); }
            set { SetValue(RecentFilesProperty, value); }
        }

        /// <summary>
        /// Removes every existing copy first, so the path appears once and at the front, then trims
        /// the tail. With the limit at 32 and 32 entries, a new path makes 33 and the range from
        /// index 32 is dropped. Each call also rewrites the settings file through Save.
        /// </summary>
        public void AddRecentFile(string filePath)
        {
            RecentFiles.RemoveAll(f => f == filePath);
            RecentFiles.Insert(0, filePath);
            while (RecentFiles.Count > MaxRecentFiles)
                RecentFiles.RemoveRange(MaxRecentFiles, RecentFiles.Count - MaxRecentFiles);
            Save();
        }

        // dictionnary containing all the resources in the project
        public List<RegistryEntry> ContentBrowserItemDB { get; set; }

        ///////////////////////////////////////////////////////////////////////////
        // Resource Type List
        public List<ResourceTypeItem> ResourcesTypes { get; set; }

        ///////////////////////////////////////////////////////////////////////////
        // Startup File
        public string StartupFile { get; set; }

        ///////////////////////////////////////////////////////////////////////////
        // Constructor
        public ProjectSettings()
        {
            // XmlSerializer calls this constructor before assigning the stored values, so these
            // act as defaults for anything missing from the file. OverrideSourcePaths and
            // TextureImporterFolder stay null here.
            EditFileOnStartup = true;
            MaxRecentFiles = 32;
            StartupFile = "";

            // A new instance holds the metadata default, which is null because the property was
            // registered with no default value.
            if (RecentFiles == null)
                RecentFiles = new List<string>();

            ResourcesTypes = new List<ResourceTypeItem>();
            TagList = new List<TagItem>();
        }

        public ProjectSettings(String projectName)
        {
            // Tag List
            TagList = new List<TagItem>();
            EditFileOnStartup = true;
            MaxRecentFiles = 32;

            ProjectName = projectName;

            // gather the axis config
            AxisSystem = EAxisSystem.Axis_OpenGL;

            // initialize XYZ scale system
            UnitSystem = EUnitSystem.Unit_Meter;
            // A factor of 1 leaves GetGlobalScaleFactor at the unit conversion alone.
            ScaleFactor = 1.0f;
            StartupFile = "";

            if (RecentFiles == null)
                RecentFiles = new List<string>();

            // FillResourceTypeIFN reads ResourcesTypes.Count, so the list must exist before it
            // runs.
            if (ResourcesTypes == null)
                ResourcesTypes = new List<ResourceTypeItem>();

            // Seeds the lists from the global resource-type registry, so a new project starts with
            // an entry for each registered type and an override entry for each overridable type.
            FillResourceTypeIFN();
            FillOverrideSourcePathsIFN();
            FillTextureImporterFolderIFN();
        }

        /// <summary>
        /// Depends only on ProjectName and the user data folder, not on Pack, so the settings file
        /// lives outside the pack.
        /// </summary>
        public String FilePath()
        {
            // return the final xml file path
            return System.IO.Path.Combine(UserInfos.ProjectDataFolder, "Editor\\Local\\Projects\\" + ProjectName + ".xml");
        }

        public void Save()
        {
            string filePath = FilePath();
            // StreamWriter creates or overwrites the file, and the Projects folder must already
            // exist or this throws.
            System.IO.StreamWriter SW = new System.IO.StreamWriter(filePath);
            XmlSerializer _serializer = new XmlSerializer(this.GetType());
            _serializer.Serialize(SW, this);
            SW.Close();
        }

        static public ProjectSettings LoadFromXml(string path)
        {
            string currentPath = System.Environment.CurrentDirectory;
            if (System.IO.File.Exists(path))
            {
                // A read or parse failure is caught and ignored, and the method then returns null,
                // just as it does for a missing file.
                try
                {
                    using (TextReader file = new StreamReader(path))
                    {
                        XmlSerializer deserializer = new XmlSerializer(typeof(ProjectSettings));
                        ProjectSettings temp = deserializer.Deserialize(file) as ProjectSettings;

                        // Lists absent from older or hand-edited files are replaced with empty
                        // ones, so callers can use them without null checks.
                        if (temp.RecentFiles == null)
                            temp.RecentFiles = new List<string>();

                        // Create list if it does not exists
                        if (temp.ContentBrowserItemDB == null)
                            temp.ContentBrowserItemDB = new List<RegistryEntry>();

                        // Create tag list if it does not exists
                        if (temp.TagList == null)
                            temp.TagList = new List<TagItem>();


                        // Rebuilds the type list when its length no longer matches the global
                        // registry, for example after a type was added to the application.
                        temp.FillResourceTypeIFN();
                        file.Close();
                        return temp;
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        public void FillTextureImporterFolderIFN()
        {
            if (TextureImporterFolder == null)
                TextureImporterFolder = new List<string>();
        }

        /// <summary>
        /// Only the counts are compared, so a stored list of the same length is kept even if its
        /// types or colors differ. On a mismatch, every entry is recreated enabled and selected, so
        /// stored flags are lost. ResourcesTypes must be non-null.
        /// </summary>
        public void FillResourceTypeIFN()
        {
            // make sure we have a list
            if (ResourcesTypes.Count != GlobalAppSettings.GlobalResourceType.Count)
            {
                ResourcesTypes.Clear();
                foreach (DefaultResourceType type in GlobalAppSettings.GlobalResourceType)
                {
                    ResourceTypeItem newType = new ResourceTypeItem(type.ResourceType, type.Color);
                    ResourcesTypes.Add(newType);
                }
                OnPropertyChanged("ResourcesTypes");
            }
        }

        public void FillOverrideSourcePathsIFN()
        {
            // make sure we have an override sources path object in our project settings
            if (OverrideSourcePaths == null)
            {
                OverrideSourcePaths = new List<SourceTypeEntry>();
            }

            // build the default list if not already built
            foreach (DefaultResourceType type in GlobalAppSettings.GlobalResourceType)
            {
                // Only overridable types with a default path get an entry. A type that already has
                // an entry keeps it, so stored user paths survive repeat calls.
                if (!String.IsNullOrEmpty(type.DefaultPath) && type.Overridable)
                {
                    Boolean flag = true;
                    // step one, serach into overted path to see if this entry was already created
                    foreach (SourceTypeEntry entry in OverrideSourcePaths)
                    {
                        if (entry.ResourceTypeID == type.ResourceType)
                            flag = false;
                    }

                    if (flag)
                    {
                        SourceTypeEntry entry = new SourceTypeEntry(type.ResourceType, type.DefaultPath);
                        OverrideSourcePaths.Add(entry);
                    }
                }
            }
            // Raised even when no entry was added.
            OnPropertyChanged("OverrideSourcePaths");
        }

        /// <summary>
        /// Maps the unit to meters per unit, then returns the reciprocal of that value times
        /// ScaleFactor. For example, centimeters with ScaleFactor 2 give 1 / (0.01 × 2) = 50. Units
        /// not listed keep 1.0. A ScaleFactor of 0 produces infinity rather than an exception,
        /// because this is floating-point division.
        /// </summary>
        public double GetGlobalScaleFactor()
        {
            double globalScaleFactor = 1.0;

            // check the current unit
            if (UnitSystem == EUnitSystem.Unit_Millimeter)
                globalScaleFactor = 0.001;
            else if (UnitSystem == EUnitSystem.Unit_Centimeter)
                globalScaleFactor = 0.01;
            else if (UnitSystem == EUnitSystem.Unit_Decimeter)
                globalScaleFactor = 0.1;
            else if (UnitSystem == EUnitSystem.Unit_Meter)
                globalScaleFactor = 1.0f;
            else if (UnitSystem == EUnitSystem.Unit_Kilometer)
                globalScaleFactor = 1000.0f;
            else if (UnitSystem == EUnitSystem.Unit_Inch)
                globalScaleFactor = 0.0254;
            else if (UnitSystem == EUnitSystem.Unit_Foot)
                globalScaleFactor = 0.3048;
            else if (UnitSystem == EUnitSystem.Unit_Mile)
                globalScaleFactor = 1609.344;
            else if (UnitSystem == EUnitSystem.Unit_Yard)
                globalScaleFactor = 0.9144;

            // finally apply the user scale factor
            globalScaleFactor = 1.0 / (globalScaleFactor * ScaleFactor);

            return globalScaleFactor;
        }

        // check the validity of the project
        public bool CheckValidity()
        {
            // Runs every check and gathers the errors, shows them together in a single modal
            // message box, and returns false if any check failed.
            Boolean ret = true;
            String strError = String.Empty;
            // vailidity checks
            if (String.IsNullOrEmpty(Pack))
            {
                strError += "Pack path is empty !\n";
                ret = false;
            }
            // The resolved path is tested, so a relative Pack is checked against the current
            // directory.
            if (!System.IO.Directory.Exists(AbsolutePackPath))
            {
                strError += "The Directory : '" + AbsolutePackPath + "' does not exist !\n";
                ret = false;
            }

            // Display message if error
            if (!String.IsNullOrEmpty(strError))
            {
                MessageBox.Show(strError, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return ret;
        }

        ///////////////////////////////////////////////////////////////////////////////////
        // Tag List
        [XmlArray("TagList")]
        public List<TagItem> TagList { get; set; }

        // Filter the textures based on teir name
        public Boolean IsFiltered { get; set; }
        public String FilterText { get; set; }

        // Filter the textures based on teir tag
        public Boolean IsFilteredByTags { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;    
    }
}
