/*
 * Declares the animation resource type for .pkan and .pksa files, with a yellow highlight.
 * Collapsed visibility hides it wherever it is bound and frees its layout space. The parameterless
 * constructor forwards init false.
 */
using System.Windows;

namespace HHTools.Resources
{
    public class ResourceType_Animation : AbstractResourceType
    {
        public ResourceType_Animation(bool init) : base(init)
        {
            ResourceType = EResourceType.Animation;
            HighLightColor = System.Windows.Media.Colors.Yellow;
            ResourceTypeVisibility = Visibility.Collapsed;
        }

        public ResourceType_Animation() : this(false)
        {}
        
        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".pkan");
            SupportedExtensions.Add(".pksa");

            base.InitializeDefaultSettings();
        }
    }
}
