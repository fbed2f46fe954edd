/*
 * Two tree nodes for the particle editor that show environment-wide settings instead of particle
 * data. The physics node creates one PhysicEnvironmentTools panel from the parent editor's native
 * editor at construction and returns that same panel on every refresh. The audio node builds a new
 * PropertyGrid on every refresh, limited to the "Audio Environment" category of its base object's
 * properties.
 */
#pragma warning disable 1591

namespace HHTools.Editors
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.ComponentModel;

    using HHTools;
    using System.Management;

    public class NodeEditor_PhysicEnvironment : ParticleNode
    {
        public override string NodeType()
        {
            return "Editor_Physics";
        }

        public override string NodeName()
        {
            return "PhysicEnvironment Properties";
        }

        public NodeEditor ParentEditorNode;
        public PhysicEnvironmentTools PhysicEnvironmentPanel;

        /// <summary>
        /// parent is dereferenced to reach m_Editor.NativeEditor, so it must not be null.
        /// </summary>
        public NodeEditor_PhysicEnvironment(ParticleEditor ed, NodeEditor parent, HHBaseObject l) : base(ed, parent, l)
        {
            ParentEditorNode = parent;
            BaseObject = l;
            PhysicEnvironmentPanel = new PhysicEnvironmentTools(parent.m_Editor.NativeEditor);
        }
        public override Panel RefreshProperties()
        {
            return PhysicEnvironmentPanel;
        }
    }

    public class NodeEditor_AudioEnvironment : ParticleNode
    {
        public override string NodeType()
        {
            return "Editor_Audio";
        }

        public override string NodeName()
        {
            return "AudioEnvironment Properties";
        }

        public NodeEditor ParentEditorNode;

        public NodeEditor_AudioEnvironment(ParticleEditor ed, NodeEditor parent, HHBaseObject l) : base(ed, parent, l)
        {
            ParentEditorNode = parent;
            BaseObject = l;
        }

        /// <summary>
        /// With no base object this returns null rather than an empty panel.
        /// </summary>
        public override Panel RefreshProperties()
        {
            if (BaseObject != null)
            {
                // Only property items whose Category is exactly "Audio Environment" reach the
                // grid; the filter is case-sensitive.
                return new PropertyGrid() { SelectedObject = HBOProperties.BuildPropertyItems(BaseObject).Where(r => r.Category == "Audio Environment").ToList() };
            }

            return null;
        }
    }
}
