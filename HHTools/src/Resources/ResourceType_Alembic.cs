/*
 * Declares the Alembic resource type for .abc files, with a salmon highlight and Visible
 * visibility. The parameterless constructor passes init false to the base.
 */
using System.Windows;

namespace HHTools.Resources
{
    public class ResourceType_Alembic : AbstractResourceType
    {
        public ResourceType_Alembic(bool init) : base(init)
        {
            ResourceType = EResourceType.Alembic;
            HighLightColor =  System.Windows.Media.Colors.Salmon;
            ResourceTypeVisibility = Visibility.Visible;
        }

        public ResourceType_Alembic() : this(false)
        {}
        
        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".abc");

            base.InitializeDefaultSettings();
        }
        
    }
}
