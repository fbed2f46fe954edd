/*
 * Fallback type with resource type None, a red highlight and collapsed visibility. It registers no
 * extensions and keeps the base settings.
 */
using System.Windows;

namespace HHTools.Resources
{
    public class ResourceType_Unknown : AbstractResourceType
    {
        public ResourceType_Unknown(bool init) : base(init)
        {
            ResourceType = EResourceType.None;
            HighLightColor = System.Windows.Media.Colors.Red;
            // Collapsed hides this type and frees its layout space wherever its visibility is
            // bound.
            ResourceTypeVisibility = Visibility.Collapsed;
        }

        public ResourceType_Unknown() : this(false)
        {}
    }
}
