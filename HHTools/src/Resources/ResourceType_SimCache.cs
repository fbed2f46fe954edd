/*
 * Declares the SimCache resource type for .pksc files, highlighted royal blue. Its visibility and
 * info categories keep the base values.
 */
using System.Windows;

namespace HHTools.Resources
{
    public class ResourceType_SimCache : AbstractResourceType
    {
        public ResourceType_SimCache(bool init) : base(init)
        {
            ResourceType = EResourceType.SimCache;
            HighLightColor = System.Windows.Media.Colors.RoyalBlue;
        }
        
        public ResourceType_SimCache() : this(false)
        {}
        
        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".pksc");

            base.InitializeDefaultSettings();
        }
    }
}
