/*
 * Models the resource types of a content browser and the info columns shown for each asset. Each
 * type keeps the file extensions it handles and the info categories it reports. The static
 * category list is the union of those categories across all types. GetResourceInfoCollection then
 * asks an item's own type for one info object per global category, so
 * FillGlobalResourceInfosCategories must run first. Validation runs a configured command line on
 * the file and writes the resulting error count into the item's "Status" info.
 */
using HHTools.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace HHTools.Resources
{

    /// <summary>
    /// A named info category plus a visibility flag; a new category always starts visible.
    /// </summary>
    public class CategoryInfo
    {
        public string CategoryName { get; set; }
        public bool IsVisible { get; set; }

        public CategoryInfo(string categoryName)
        {
            this.CategoryName = categoryName;
            this.IsVisible = true;
        }
    }

    /// <summary>
    /// XmlInclude names the concrete subtypes so XmlSerializer can write and read them through this
    /// base type.
    /// </summary>
    [XmlInclude(typeof(ResourceType_ParticleEffect))]
    [XmlInclude(typeof(ResourceType_Sound))]
    [XmlInclude(typeof(ResourceType_SimCache))]
    [XmlInclude(typeof(ResourceType_Material))]
    [XmlInclude(typeof(ResourceType_Font))]
    [XmlInclude(typeof(ResourceType_VectorField))]
    [XmlInclude(typeof(ResourceType_Unknown))]
    [XmlInclude(typeof(ResourceType_Mesh))]
    [XmlInclude(typeof(ResourceType_TextureAtlas))]
    [XmlInclude(typeof(ResourceType_Texture))]
    [XmlInclude(typeof(ResourceType_Animation))]
    [XmlInclude(typeof(ResourceType_Video))]
    [XmlInclude(typeof(ResourceType_Alembic))]
    public class AbstractResourceType : DependencyObject, INotifyPropertyChanged
    {
        #region public members
        [XmlIgnore]
        public Visibility ResourceTypeVisibility { get; protected set; }
        [XmlIgnore]
        public EResourceType ResourceType { get; protected set; }
        [XmlIgnore]
        public Color HighLightColor { get; set; }
        [XmlIgnore]
        public string ResourceName { get { return (ResourceType.ToString()); } }
        /// <summary>
        /// Among the members declared here, Enabled and SupportedExtensions carry no XmlIgnore, so
        /// these are what the serializer persists for each type.
        /// </summary>
        public bool Enabled { get; set; }
        [XmlIgnore]
        public bool Selected { get; set; }
        /// <summary>
        /// GetResourceTypeIDFromExtension lowercases the extension before the lookup, so entries
        /// must be stored in lowercase to match.
        /// </summary>
        public List<string> SupportedExtensions { get; set; }
        [XmlIgnore]
        public List<string> ResourceInfosCategories { get; set; }
        public static List<CategoryInfo> GlobalResourceInfosCategories { get; set; }
        #endregion public members

        private static string kToken_FilePath = "$(FilePath)";

        #region interfaces
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion interfaces

        #region protected members
        /// <summary>
        /// An empty or null command counts as success and runs nothing. Otherwise the token is
        /// replaced by the single-quoted path; for example "check $(FilePath)" with C:\a.png
        /// becomes "check 'C:\a.png'". On failure nError is incremented and false is returned.
        /// </summary>
        protected bool RunValidateCommandLine(string filePath, ref int nError)
        {
            string cl = Editor.m_ProjectSettings.GlobalSettings.ValidateAssetCommandLine;

            if (string.IsNullOrEmpty(cl))
                return true;

            if (cl.Contains(kToken_FilePath))
                cl = cl.Replace(kToken_FilePath, "'" + filePath + "'");

            if (Command.RunCommandLine(cl) == false)
            {
                nError++;
                return false;
            }

            return true;
        }

        public virtual void StartProcessResourcesInfos(ContentBrowserItem it)
        {
            int nError = 0;

            // The boolean result is ignored; only the counter reaches the status.
            RunValidateCommandLine(it.AbsolutePath, ref nError);

            // Relies on the item's collection holding a "Status" entry of type
            // ResourceInfo_BuildStatus, which GetResourceInfo creates for that key.
            ResourceInfo_BuildStatus res_info = it.ResourceInfosCollection["Status"] as ResourceInfo_BuildStatus;
            // Only the validation error count is passed; warning and info counts are zero.
            res_info.UpdateStatus(nError, 0, 0, null, null, null);
        }
        #endregion protected members

        /// <summary>
        /// Types are checked in list order, and the first whose extensions contain the lowercased
        /// ext wins. Any dot must match the stored form; with no match the result is
        /// EResourceType.None.
        /// </summary>
        public static EResourceType GetResourceTypeIDFromExtension(string ext)
        {
            foreach (AbstractResourceType resource in Editor.m_ProjectSettings.GlobalSettings.ResourcesTypes)
            {
                if (resource.SupportedExtensions.Contains(ext.ToLower()))
                {
                    return resource.ResourceType;
                }
            }

            return (EResourceType.None);
        }

        /// <summary>
        /// When init is true, subclass defaults are applied after the parameterless constructor has
        /// created the lists, so overrides can append to them.
        /// </summary>
        public AbstractResourceType(bool init)
            : this()
        {
            if (init)
                InitializeDefaultSettings();
        }

        /// <summary>
        /// Every type starts with these five categories, which GetResourceInfo maps to concrete
        /// info objects.
        /// </summary>
        public AbstractResourceType()
        {
            SupportedExtensions = new List<string>();
            ResourceInfosCategories = new List<string>();
            ResourceInfosCategories.Add("Status");
            ResourceInfosCategories.Add("FilePath");
            ResourceInfosCategories.Add("Filename");
            ResourceInfosCategories.Add("FileSize");
            ResourceInfosCategories.Add("Date");
            Selected = false;
            Enabled = true;
        }

        /// <summary>
        /// Distinct keeps the first-seen order of the merged names. Filename and Dependencies start
        /// hidden.
        /// </summary>
        public static void FillGlobalResourceInfosCategories()
        {
            List<string> strings = new List<string>();
            GlobalResourceInfosCategories = new List<CategoryInfo>();

            foreach (var item in Editor.GlobalAppSettings.GlobalResourceType)
            {
                strings.AddRange(item.ResourceInfosCategories);
            }
            strings = strings.Distinct().ToList();

            foreach (string str in strings)
            {
                CategoryInfo trvViewItem = new CategoryInfo(str);

                if (str == "Filename" || str == "Dependencies")
                    trvViewItem.IsVisible = false;

                GlobalResourceInfosCategories.Add(trvViewItem);
            }
        }

		public virtual void InitializeDefaultSettings()
        {
        }

        /// <summary>
        /// Keys without a match yield UnknownResourceInfo, so every global category still gets a
        /// value; subclasses can override this to handle their own keys.
        /// </summary>
        public virtual ResourceInfo GetResourceInfo(ContentBrowserItem it, string key)
        {
            if (key == "Status")
            {
                return (new ResourceInfo_BuildStatus(it));
            }
            else if (key == "FilePath")
            {
                return (new ResourceInfo(it.VirtualPath));
            }
            else if (key == "Filename")
            {
                return (new ResourceInfo(it.FileName));
            }
            else if (key == "FileSize")
            {
                return (new ResourceInfo_FileSize(it));
            }
            else if (key == "Date")
            {
                return (new ResourceInfo_FileDate(it));
            }

            return (new UnknownResourceInfo());
        }

        /// <summary>
        /// Builds one entry per global category, keyed by its name. Because the category list is
        /// deduplicated, Add never meets a repeated key.
        /// </summary>
        public static Dictionary<string, ResourceInfo> GetResourceInfoCollection(ContentBrowserItem it)
        {
            Dictionary<string, ResourceInfo> resourcesInfos = new Dictionary<string, ResourceInfo>();

            foreach (CategoryInfo cat in GlobalResourceInfosCategories)
            {
                ResourceInfo info = it.ResourceType.GetResourceInfo(it, cat.CategoryName);
                resourcesInfos.Add(cat.CategoryName, info);
            }

            return (resourcesInfos);
        }
    }

    /// <summary>
    /// Plain data holder for a particle effect build: counts and text for errors, warnings and
    /// infos, plus node, dependency and medium counts.
    /// </summary>
    public class ParticleEffectBuildReport
    {
        public int ErrorCount;
        public int WarningCount;
        public int InfoCount;
        public string ErrorString;
        public string WarningString;
        public string InfoString;

        public int NodeCount;
        public int Dependencies;
        public int NbMediums;
        public int NbRenderMediums;
        public int Date;
    };
}
