/*
 * Declares the video resource type for .mp4, .ogv, .avi, .mov and .wmv files, highlighted
 * yellow-green and collapsed. The parameterless constructor forwards init false to the base.
 */
using System.Windows;

namespace HHTools.Resources
{
    public class ResourceType_Video : AbstractResourceType
    {
        public ResourceType_Video(bool init) : base(init)
        {
            ResourceType = EResourceType.Video;
            HighLightColor = System.Windows.Media.Colors.YellowGreen;
            ResourceTypeVisibility = Visibility.Collapsed;
        }
        
        public ResourceType_Video() : this(false)
        {}
        
        /// <summary>
        /// The five extensions are registered before the base implementation runs.
        /// </summary>
        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".mp4");
            SupportedExtensions.Add(".ogv");
            SupportedExtensions.Add(".avi");
            SupportedExtensions.Add(".mov");
            SupportedExtensions.Add(".wmv");

            base.InitializeDefaultSettings();
        }
    }
}
