/*
 * Child node of the editor node that presents the global particle system settings.
 */
using HHTools.BaseObjects;

namespace HHTools.Editors
{
    public class NodeEditor_Debug : ParticleNode
    {
        public NodeEditor ParentEditorNode;

        public override string NodeType()
        {
            return "Editor_Settings";
        }

        public override string NodeName()
        {
            return "Global Particle System Property";
        }

        /// <summary>
        /// Binds to the "Particles" module config entry rather than to l, and keeps the typed
        /// parent.
        /// </summary>
        public NodeEditor_Debug(ParticleEditor ed, NodeEditor parent, HHBaseObject l) : 
            base(ed, parent, ModuleConfigManager.ModulesConfig["Particles"])
        {
            ParentEditorNode = parent;
        }
    }
}
