/*
 * 2D backdrop layer bound to a texture through CubemapTexture. Copying takes the texture and the
 * CubemapColor value from the source node, then defers to the base copy.
 */
using HHTools.Resources;

namespace HHTools.Editors
{
    internal class CubemapNode : BackdropLayers2D
    {
        public CubemapNode(HHBaseObject o, ComEditor cEd, BackdropLayers2DList parent)
            : base(o, cEd, parent)
        {
            TargetFieldName = "CubemapTexture";
            // Uses the same texture resource type as the image layer.
            ResourceType = new ResourceType_Texture(true);
        }

        public override void CopyFields(BackdropNode node)
        {
            BaseObject["CubemapTexture"].Value = node.BaseObject["CubemapTexture"].Value;
            BaseObject["CubemapColor"].Value = node.BaseObject["CubemapColor"].Value;
            base.CopyFields(node);
        }
    }
}
