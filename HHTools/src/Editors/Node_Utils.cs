namespace HHTools.Editors
{
    /// <summary>Keyboard moves in a node tree, in the order the tree shows its nodes.</summary>
    public static class Node_Utils
    {
        /// <summary>
        /// The node shown just above: the last shown node under the previous sibling, or the
        /// parent; null above a root.
        /// </summary>
        public static AbstractNode GetLeaveAbove(AbstractNode node)
        {
            AbstractNode parent = node.ParentNode;
            if (parent == null)
                return null;
            int index = parent.Childs.IndexOf(node);
            if (index <= 0)
                return parent;
            AbstractNode above = parent.Childs[index - 1];
            while (above.IsExpanded && above.Childs.Count > 0)
                above = above.Childs[above.Childs.Count - 1];
            return above;
        }

        /// <summary>
        /// The node shown just below: the first child of an expanded node, else the next sibling
        /// of the node or of its nearest parent that has one; null after the last node.
        /// </summary>
        public static AbstractNode GetLeaveBelow(AbstractNode node)
        {
            if (node.IsExpanded && node.Childs.Count > 0)
                return node.Childs[0];
            for (AbstractNode n = node; n.ParentNode != null; n = n.ParentNode)
            {
                int index = n.ParentNode.Childs.IndexOf(n);
                if (index + 1 < n.ParentNode.Childs.Count)
                    return n.ParentNode.Childs[index + 1];
            }
            return null;
        }
    }
}
