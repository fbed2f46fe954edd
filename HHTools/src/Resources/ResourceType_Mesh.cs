/*
 * Declares the mesh resource type for .fbx files, highlighted brown. It adds a Triangles info
 * category to the base categories and keeps the base visibility.
 */
using System.Windows;

namespace HHTools.Resources
{
    public class ResourceType_Mesh : AbstractResourceType
    {
        public ResourceType_Mesh(bool init) : base(init)
        {
            ResourceType = EResourceType.Mesh;
            HighLightColor = System.Windows.Media.Colors.Brown;
            ResourceInfosCategories.Add("Triangles");
        }

        public ResourceType_Mesh() : this(false)
        {}
        
        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".fbx");

            base.InitializeDefaultSettings();
        }
    }
}
