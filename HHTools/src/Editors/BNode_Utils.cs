using System.Windows.Controls;

namespace HHTools.Editors
{
    /// <summary>Keyboard moves in the backdrop tree, in the order the tree shows its nodes.</summary>
    public static class BNode_Utils
    {
        public static void Expand(TreeView tree, BackdropNode node, bool expand)
        {
            node.IsExpanded = expand;
        }

        /// <summary>
        /// The node shown just above: the last shown node under the previous sibling, or the
        /// parent. A first root stays where it is.
        /// </summary>
        public static BackdropNode GetLeaveAbove(BackdropNode node)
        {
            AbstractNode parent = node.ParentNode;
            if (parent == null)
                return node;
            int index = parent.Childs.IndexOf(node);
            if (index <= 0)
                return parent as BackdropNode ?? node;
            AbstractNode above = parent.Childs[index - 1];
            while (above.IsExpanded && above.Childs.Count > 0)
                above = above.Childs[above.Childs.Count - 1];
            return above as BackdropNode ?? node;
        }

        /// <summary>
        /// The node shown just below: the first child of an expanded node, else the next sibling
        /// of the node or of its nearest parent that has one. The last node stays where it is.
        /// </summary>
        public static BackdropNode GetLeaveBelow(BackdropNode node)
        {
            if (node.IsExpanded && node.Childs.Count > 0)
                return node.Childs[0] as BackdropNode ?? node;
            for (AbstractNode n = node; n.ParentNode != null; n = n.ParentNode)
            {
                int index = n.ParentNode.Childs.IndexOf(n);
                if (index + 1 < n.ParentNode.Childs.Count)
                    return n.ParentNode.Childs[index + 1] as BackdropNode ?? node;
            }
            return node;
        }
    }
}
