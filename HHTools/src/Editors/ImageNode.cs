/*
 * 2D backdrop layer that shows a texture chosen through ImagePath. Copying takes only the path
 * from the source node and leaves the other fields to the base copy.
 */
using HHTools.Resources;

namespace HHTools.Editors
{
    internal class ImageNode : BackdropLayers2D
    {
        public ImageNode(HHBaseObject o, ComEditor cEd, BackdropLayers2DList parent)
            : base(o, cEd, parent)
        {
            TargetFieldName = "ImagePath";
            ResourceType = new ResourceType_Texture(true);
        }

        // Image

        public override void CopyFields(BackdropNode node)
        {
            BaseObject["ImagePath"].Value = node.BaseObject["ImagePath"].Value;
            base.CopyFields(node);
        }
    }
}
