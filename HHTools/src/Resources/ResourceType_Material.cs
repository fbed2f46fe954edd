/*
 * Declares the material resource type for .hbo files, highlighted violet and collapsed. The
 * parameterless constructor forwards init false to the base.
 */
using System.Windows;

namespace HHTools.Resources
{
    public class ResourceType_Material : AbstractResourceType
    {
        public ResourceType_Material(bool init) : base(init)
        {
            ResourceType = EResourceType.Material;
            HighLightColor = System.Windows.Media.Colors.Violet;
            ResourceTypeVisibility = Visibility.Collapsed;
        }

        public ResourceType_Material() : this(false)
        {}
        
        /// <summary>
        /// The extension is added before the base implementation runs.
        /// </summary>
        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".hbo");

            base.InitializeDefaultSettings();
        }
    }
}
