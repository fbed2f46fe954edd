/*
 * 2D backdrop layer bound to a sound resource through SoundPath. Copying takes the path, volume
 * and the time-window start and duration from another node, then hands the remaining fields to the
 * base copy.
 */
using HHTools.Resources;

namespace HHTools.Editors
{
    internal class Audio2DNode : BackdropLayers2D
    {
        public Audio2DNode(HHBaseObject o, ComEditor cEd, BackdropLayers2DList parent)
            : base(o, cEd, parent)
        {
            TargetFieldName = "SoundPath";
            ResourceType = new ResourceType_Sound(true);
        }

        public override void CopyFields(BackdropNode node)
        {
            // Source fields are read by the same names, so the source node's object must expose
            // each of these fields.
            BaseObject["SoundPath"].Value = node.BaseObject["SoundPath"].Value;
            BaseObject["SoundVolume"].Value = node.BaseObject["SoundVolume"].Value;
            BaseObject["SoundTimeWindow_Start"].Value = node.BaseObject["SoundTimeWindow_Start"].Value;
            BaseObject["SoundTimeWindow_Duration"].Value = node.BaseObject["SoundTimeWindow_Duration"].Value;
            base.CopyFields(node);
        }
    }
}
