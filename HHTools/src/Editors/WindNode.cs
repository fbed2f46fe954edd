/*
 * A wind layer node that adds nothing to SceneLayers3D; CopyFields only defers to the base, so
 * wind entries behave like plain layers.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;

using HHTools.Resources;
using HHTools.Utils;

#endregion

namespace HHTools.Editors
{
    class WindNode
        : SceneLayers3D
    {
        public WindNode(HHBaseObject o, ComEditor cEd, BackdropNode parent)
            : base(o, cEd, parent)
        {
        }

        public override void CopyFields(BackdropNode node)
        {
            base.CopyFields(node);
        }
    }
}
