/*
 * Describes one resource type in the project's type list, with a highlight color and enabled and
 * selected flags. It also holds two static lookups: default source folders indexed by
 * EResourceType value, and a mapping from file extension to type. ProjectSettings builds these
 * items from the global type registry and falls back on the folder table when no override exists.
 */
using HHTools.Utils;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.ComponentModel;

namespace HHTools.Resources
{
    public class ResourceTypeItem : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// The order must follow EResourceType, because ProjectSettings indexes this array with the
        /// enum value cast to int.
        /// </summary>
        public static System.String[] ResourcesDefaultFolders = {
                                               "Particles", 
                                               "Meshes",
                                               "Models",
                                               "Entities",
                                               "Materials",
                                               "MaterialProxies",
                                               "Textures",
                                               "Sounds",
                                               "Levels",
                                               "Animations"};

        /// <summary>
        /// Matching is exact and case-sensitive, and the extension must include the leading dot, so
        /// ".PNG" or "png" do not match. Any extension that is not recognized returns Material
        /// instead of failing. This method never returns Model.
        /// </summary>
        public static EResourceType GetResourceTypeIDFromExtension(string ext)
        {
            if (ext == ".hfx")                     return EResourceType.ParticleEffect;
            if (ext == ".dds" ||
               ext == ".tga" ||
               ext == ".png" ||
               ext == ".tif" ||
               ext == ".psd" ||
               ext == ".exr" ||
               ext == ".hdr" ||
               ext == ".jpg" ||
               ext == ".jpeg" ||
               ext == ".gif")                      return EResourceType.Texture;
            if (ext == ".hlv")                     return EResourceType.Level;
            if (ext == ".hma")                     return EResourceType.MaterialProxy;
            if (ext == ".fbx")                     return EResourceType.Mesh;
            if (ext == ".han"  ||
                ext == ".hsa")                     return EResourceType.Animation;
            return EResourceType.Material;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        public void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public Color HighLightColor { get; set; }
        public EResourceType ResourceType { get; set; }
        public Boolean Enabled { get; set; }
        public Boolean Selected { get; set; }

        /// <summary>
        /// Has no setter, so it comes from the enum name and XmlSerializer does not store it.
        /// </summary>
        public string ResourceName
        {
            get { return ResourceType.ToString(); }
        }

        /// <summary>
        /// Used by XmlSerializer; both flags stay false until values are read from the file.
        /// </summary>
        public ResourceTypeItem() { }

        public ResourceTypeItem(EResourceType resourceType, Color c)
        {
            HighLightColor = c;
            ResourceType = resourceType;
            // New items start selected and enabled, which is how FillResourceTypeIFN leaves every
            // rebuilt entry.
            Selected = true;
            Enabled = true;
        }
    }
}
