/*
 * 2D backdrop layer that holds a top and bottom background color. Unlike the image and sound
 * layers, it leaves TargetFieldName and ResourceType as the base sets them.
 */
namespace HHTools.Editors
{
    internal class BrushNode : BackdropLayers2D
    {
        public BrushNode(HHBaseObject o, ComEditor cEd, BackdropLayers2DList parent)
            : base(o, cEd, parent)
        {
        }

        // Brush
        public override void CopyFields(BackdropNode node)
        {
            // Both colors and the linear-space flag are copied before the base fields.
            BaseObject["BackgroundColorTop"].Value = node.BaseObject["BackgroundColorTop"].Value;
            BaseObject["BackgroundColorBottom"].Value = node.BaseObject["BackgroundColorBottom"].Value;
            BaseObject["BackgroundColorIsInLinearSpace"].Value = node.BaseObject["BackgroundColorIsInLinearSpace"].Value;
            base.CopyFields(node);
        }
    }
}
