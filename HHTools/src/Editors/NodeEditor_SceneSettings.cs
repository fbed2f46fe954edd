/*
 * Child node of the editor node that shares its object but shows only the scene-related property
 * groups.
 */
using System.Collections.Generic;
using System.Linq;
using HHTools.BaseObjects;

namespace HHTools.Editors
{
    public class NodeEditor_SceneSettings : ParticleNode
    {
        public NodeEditor ParentEditorNode;

        public override string NodeType()
        {
            return "SceneSettings";
        }

        public override string NodeName()
        {
            return "Scene Settings";
        }

        public NodeEditor_SceneSettings(ParticleEditor ed, NodeEditor parent, HHBaseObject l) : base(ed, parent, l)
        {
            ParentEditorNode = parent;
        }
        
        public override List<PropertyItem> GetProperties()
        {
            if (BaseObject != null)
            {
                // Builds every property item of the object and keeps those whose category is Scene
                // Settings, Animation Settings, Spawn, Audio or Grid. The match is an exact string
                // comparison, so a renamed category drops out; with no object the list is empty.
                return HBOProperties.BuildPropertyItems(BaseObject).Where(r => r.Category == "Scene Settings" ||
                                                                       r.Category == "Animation Settings" ||
                                                                       r.Category == "Spawn" ||
                                                                       r.Category == "Audio" ||
                                                                       r.Category == "Grid").ToList();
            }
            return new List<PropertyItem>();
        }
    }
}
