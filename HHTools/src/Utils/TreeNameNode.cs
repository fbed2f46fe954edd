/*
 * Holds and reshapes a tree of name fragments in which each node stores a NameSubPart.
 * OptimizeBranch folds a node that has too few children into those children by prefixing its
 * fragment to theirs, and SortBranch orders every level by fragment. Subclasses decide through
 * Valid whether a folded node stays as a leaf.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HHTools.Utils
{
    public abstract class TreeNameNode
    {
        public String NameSubPart { get; set; }
        public int MinChildCountBeforeBranching { get; set; }
        public List<TreeNameNode> Childs = new List<TreeNameNode>();

        public abstract bool Valid();

        public TreeNameNode GetChild(String childName)
        {
            // Returns null when no child matches and throws InvalidOperationException when two
            // children share the fragment.
            return Childs.SingleOrDefault(child => child.NameSubPart == childName);
        }

        public TreeNameNode(String nameSubPart)
        {
            NameSubPart = nameSubPart;
            MinChildCountBeforeBranching = 2;
        }

        public void OptimizeBranch()
        {
            Childs.ForEach(child => child.OptimizeBranch());
            var invalidChilds = Childs.Where(child => child.Childs.Count > 0 && child.Childs.Count < MinChildCountBeforeBranching).ToList();

            // A child is folded when it has at least 1 and fewer than this node's
            // MinChildCountBeforeBranching children (exactly 1 with the default of 2). Example: a
            // child "ab" whose only child is "cd": "cd" becomes "abcd" and moves up to this node,
            // and "ab" stays as a leaf if Valid(), else it is removed. The ToList calls
            // materialize the renamed grandchildren before the ForEach below clears their old
            // parent's list.
            var childsToAdd = invalidChilds.Select(child => child.Childs.Select(subChild =>
            {
                subChild.NameSubPart = child.NameSubPart + subChild.NameSubPart;
                return subChild;
            }).ToList()).ToList();

            invalidChilds.ForEach(child => { if (child.Valid()) child.Childs.Clear(); else Childs.Remove(child); });
            childsToAdd.ForEach(list => Childs.AddRange(list));
            Childs.ForEach(child => child.OptimizeBranch());
        }

        public void SortBranch()
        {
            // Uses the default culture-sensitive string comparer; OrderBy is stable, so equal
            // fragments keep their relative order.
            Childs = Childs.OrderBy(child => child.NameSubPart).ToList();
            Childs.ForEach(child => child.SortBranch());
        }
    }

}
