
/*
 * Tree node for the editor's backdrop, wrapping the native editor object and keeping its parent
 * node and the editor's NativeEditor in public fields next to BaseObject.
 */
using HHTools;
using System.Windows;

namespace HHTools.Editors
{
    public class MeshEditor_Backdrop : MeshNode
    {
        public object m_NativeEditor;
        public MeshNode ParentEditorNode;

        public override string NodeType() { return "Editor_Backdrop"; }
        public override string NodeName() { return "Backdrop Properties"; }
        public MeshEditor_Backdrop(MeshEditor ed, MeshNode parent, HHBaseObject l) : base(ed, parent)
        {
            ParentEditorNode = parent;
            BaseObject = l;
            m_NativeEditor = ed.NativeEditor;
        }
    }
}
