/*
 * A vector field layer node whose editor panel is a field viewer for its object instead of the
 * base entry selector.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;

using HHTools.Resources;
using HHTools.Utils;

#endregion

namespace HHTools.Editors
{
    class VectorFieldNode
        : SceneLayers3D
    {
        ParticleEditor_3DFieldViewer FieldViewer = null;

        public VectorFieldNode(HHBaseObject o, ComEditor cEd, BackdropNode parent)
            : base(o, cEd, parent)
        {
        }

        public override void CopyFields(BackdropNode node)
        {
            base.CopyFields(node);
        }

        public override UserControl RefreshEditor()
        {
            // The viewer is built on the first request, and the same instance is returned
            // afterwards.
            if (FieldViewer == null)
            {
                FieldViewer = new ParticleEditor_3DFieldViewer(BaseObject);
            }

            return FieldViewer;
        }
    }
}
