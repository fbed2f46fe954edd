/*
 * Defines tree nodes for a particle editor. Each ParticleNode registers itself with its editor
 * when constructed. Selecting a node passes its raw native pointer and its parent's pointer to the
 * native editor. Filling properties notifies nodes named in the build report, recurses into the
 * children, and marks the editor dirty. NodeEditor_AttibutteBindings keeps its NodeEditor parent
 * and the native editor taken from that parent.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace HHTools.Editors
{
    public class ParticleNode : AbstractNode
    {
        public ParticleEditor m_Editor;

        public ParticleNode(ParticleEditor ed, ParticleNode parent, HHBaseObject associatedBaseObject)
            : base(parent, associatedBaseObject, ed.m_ComEditor)
        {
            // The base constructor has already run, and m_Editor is set before RegisterNode is
            // called.
            m_Editor = ed;
            m_Editor.RegisterNode(this);
        }

        public override unsafe void OnSelect()
        {
            if (BaseObject != null && m_Editor.NativeEditor != null)
            {
                // Stays IntPtr.Zero for a root node or a parent without a base object.
                IntPtr parentPtr = IntPtr.Zero;
                if (ParentNode != null && ParentNode.BaseObject != null)
                {
                    parentPtr = ParentNode.BaseObject.RawNativePointer;
                }

                // Through dynamic, SelectNode is resolved at run time on whatever object
                // NativeEditor holds.
                dynamic dynamicWpfNative = m_Editor.NativeEditor;
                dynamicWpfNative.SelectNode(BaseObject.RawNativePointer, parentPtr);
                if (ParentNode != null)
                {
                    // The parent is told about the selection only after the native editor has been
                    // called.
                    ParentNode.SetChildSelected(this);
                }

            }
        }

        public override void FillProperties()
        {
            if (m_Editor != null && 
                m_Editor.ToolBuildReport != null)
            {
                foreach (BuildReportData report in m_Editor.ToolBuildReport.m_ReportList)
                {
                    NotifyInvalidationNode(report.TargetNode, report.Level);
                }
            }

            // Children are filled after the report notifications, so the recursion runs depth
            // first.
            foreach (AbstractNode child in Childs)
                {
                    if (child != null)
                    {
                        child.FillProperties();
                    }
                }
            // Every node in the recursion sets IsDirty, once its own subtree is done.
            m_ComEditor.IsDirty = true;
        }
    }

    public class NodeEditor_AttibutteBindings : ParticleNode
    {
        public object m_NativeEditor;
        public NodeEditor ParentEditorNode;

        public SceneLayers3DList Backdrops3DToSpawn;

        public override string NodeType()
        {
            return "Editor_AttibutteBindings";
        }

        public override string NodeName()
        {
            return "AttibutteBindings";
        }

        public NodeEditor_AttibutteBindings(ParticleEditor ed, NodeEditor parent, HHBaseObject l)
            : base(ed, parent, l)
        {
            ParentEditorNode = parent;
            // Reads the parent editor's native editor once, at construction; a later change to
            // that property does not reach this field.
            m_NativeEditor = parent.m_Editor.NativeEditor;
        }
    }


}
