/*
 * A sound layer node: setting TargetFieldName and ResourceType makes the inherited RefreshEditor
 * show an entry selector for the SoundPath field.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;

using HHTools.Resources;
using HHTools.Utils;

#endregion

namespace HHTools.Editors
{
    class Sound3DNode
        : SceneLayers3D
    {
        public Sound3DNode(HHBaseObject o, ComEditor cEd, BackdropNode parent)
            : base(o, cEd, parent)
        {
            TargetFieldName = "SoundPath";
            ResourceType = new ResourceType_Sound(true);
        }

        public override void CopyFields(BackdropNode node)
        {
            // The path, volume and time window fields are copied before base.CopyFields runs.
            BaseObject["SoundPath"].Value = node.BaseObject["SoundPath"].Value;
            BaseObject["SoundVolume"].Value = node.BaseObject["SoundVolume"].Value;
            BaseObject["SoundTimeWindow_Start"].Value = node.BaseObject["SoundTimeWindow_Start"].Value;
            BaseObject["SoundTimeWindow_Duration"].Value = node.BaseObject["SoundTimeWindow_Duration"].Value;
            base.CopyFields(node);
        }
    }
}
