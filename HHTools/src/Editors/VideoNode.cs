/*
 * A video entry for the 2D backdrop layers: its parent must be a 2D layer list, its selector edits
 * the Video field, and CopyFields copies that field before the base fields.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;

using HHTools.Resources;
using HHTools.Utils;

#endregion

namespace HHTools.Editors
{
    class VideoNode
        : BackdropLayers2D
    {
        public VideoNode(HHBaseObject o, ComEditor cEd, BackdropLayers2DList parent)
            : base(o, cEd, parent)
        {
            TargetFieldName = "Video";
            ResourceType = new ResourceType_Video(true);
        }

        public override void CopyFields(BackdropNode node)
        {
            BaseObject["Video"].Value = node.BaseObject["Video"].Value;
            base.CopyFields(node);  
        }
    }
}
