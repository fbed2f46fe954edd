/*
 * Tree node for a material list resource. FillProperties rebuilds its children as one MaterialNode
 * for each entry of the object's "Materials" array that reaches a material through a non-null
 * "MaterialProxy" link, and each child then fills its own children. The node shows no properties
 * panel and accepts no drops.
 */
using System.Windows;
using System.Windows.Controls;

using HHTools;

namespace HHTools.Editors
{
    public class MaterialListNode : MeshNode
    {
        public override string NodeType() { return "CMaterialList"; }
        public override string NodeName() { return "Resource"; }
        /// <summary>
        /// Opaque light grey, parsed from an ARGB hex string on each request.
        /// </summary>
        protected override System.Windows.Media.Brush GetDefaultBackgroundColor() { return (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFEFEFEF"); }

        public MaterialListNode(MeshEditor ed, MeshNode parent, HHBaseObject l)
            : base(ed, parent)
        {
            BaseObject = l;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        public override Panel RefreshProperties()
        {
            // With null, the properties window's AttachCustomPanel leaves its panel empty while
            // this node is selected.
            return null;
        }

        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {
            return false;
        }

        public override void FillProperties()
        {
            // Cleared first so repeated calls rebuild rather than append. With entries [A, null,
            // B] where B's proxy link is empty, only A yields a child.
            Childs.Clear();
            HHBaseObjectArrayLink list = BaseObject["Materials"].Value;
            foreach (HHBaseObjectLink l in list)
            {
                if (l.BaseObject == null)
                    continue;

                HHBaseObjectLink link = l.BaseObject["MaterialProxy"].Value;
                if (link.BaseObject == null)
                    continue;

                MaterialNode newNode = new MaterialNode(m_Editor, this, link.BaseObject);
                newNode.FillProperties();
                Childs.Add(newNode);
            }
        }
    }
}
