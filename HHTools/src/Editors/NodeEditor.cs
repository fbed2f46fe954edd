/*
 * Builds the top node of the particle editor tree for the editor object, and shows only part of
 * that object's properties. The constructor creates three child nodes. The scene settings and
 * debug nodes are built over the same object. The backdrop node is built over the object linked
 * from the native editor's "Backdrops" entry.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using HHTools.BaseObjects;
using HHTools.Editors;
using HHTools.Resources;

namespace HHTools.Editors
{
    public class NodeEditor : ParticleNode
    {
        public NodeEditor_SceneSettings SceneSettings;
        public NodeEditor_Debug Debug;
        public NodeEditor_Backdrop Backdrop;
        
        public override string NodeType()
        {
            return "Editor";
        }

        public override string NodeName()
        {
            return "Editor Properties";
        }

        public NodeEditor(ParticleEditor ed, ParticleNode parent, HHBaseObject l) : base(ed, parent, l)
        {
            // The "Backdrops" value must hold an HHBaseObjectLink, and the backdrop node is bound
            // to the object it links to, not to l.
            var bro = ed.NativeEditor["Backdrops"].Value as HHBaseObjectLink;
            Backdrop = new NodeEditor_Backdrop(ed, this, bro.BaseObject);
            Debug = new NodeEditor_Debug(ed, this, l);
            SceneSettings = new NodeEditor_SceneSettings(ed, this, l);
            Childs.Add(SceneSettings);
            Childs.Add(Backdrop);
            Childs.Add(Debug);
        }

        public override List<PropertyItem> GetProperties()
        {
            if (BaseObject != null)
            {
                // Keeps only items in the Debug or Camera Settings categories, plus the single
                // CursorVelocityFactor item; with no object the list is empty.
                return HBOProperties.BuildPropertyItems(BaseObject).Where(r => 
                    r.Category == "Debug" ||
                    r.Category == "Camera Settings" ||
                    r.DisplayName == "CursorVelocityFactor" ).ToList();
            }
            return new List<PropertyItem>();
        }
    }
}
