/*
 * Defines two 3D backdrop node kinds: one bound to a mesh resource field and one bound to an
 * animation resource field. Each constructor tells the base class which field it edits and which
 * resource type it accepts. CopyFields copies that field from another node, then lets the base
 * class copy the rest. SelfInsert creates a new native backdrop object, stores a resource path
 * relative to the startup pack in it, and appends a link to it in the parent folder's child list.
 */
using HHTools.Controls;
using HHTools.Resources;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
    // -----------------------------------------------
    class Model3DNode : SceneLayers3D
    {
        // constructors ------------------------------
        public Model3DNode(HHBaseObject o, ComEditor cEd, BackdropNode parent) : base(o, cEd, parent)
        {
            TargetFieldName = "ResourceModel";
            ResourceType = new ResourceType_Mesh(true);
        }

        // functionality -----------------------------
        public override void CopyFields(BackdropNode node)
        {
            // The node's own resource field is copied here, and the base class copies the
            // remaining fields.
            BaseObject["ResourceModel"].Value = node.BaseObject["ResourceModel"].Value;
            base.CopyFields(node);
        }
        public static void SelfInsert(BackdropFolder parent, ContentBrowserItem src)
        {
            HHBaseObject newBA = AsyncBaseObjectResult.WaitingNewBaseObject(parent.m_Editor.m_NativeEditor.File, "CNEdEditorBackdrop_Model3D", null, new Point(0, 0));
            HHBaseObjectArrayLink backLink = parent.BaseObject[parent.ChildListFieldName].Value as HHBaseObjectArrayLink;
            // Paths are compared in lower case with forward slashes. For example, FullKey
            // "Pack\Meshes\a.mesh" with StartupPack "Pack\" gives startupP "pack", and the
            // Substring then yields "Meshes/a.mesh".
            string goodLink = src.FullKey.Replace('\\', '/');
            string startupP = Editor.StartupPack.ToLower().Replace('\\', '/').TrimEnd('/');
            if (goodLink.ToLower().Contains(startupP))
                goodLink = goodLink.Substring(startupP.Length + 1);

            // When no object was created, no link is added, but the list is still assigned back
            // below.
            if (newBA != null)
            {
                HHBaseObjectLink newBackDropLinktoNewBaseObject = new HHBaseObjectLink(newBA.FullName);
                newBA["ResourceModel"].Value = goodLink;
                backLink.Add(newBackDropLinktoNewBaseObject);
            }
            // The child list is written back to the parent's field whether or not a link was
            // added.
            parent.BaseObject[parent.ChildListFieldName].Value = backLink;
        }
    }
    // -----------------------------------------------
    class AnimTrackNode : SceneLayers3D
    {
        // constructors ------------------------------
        public AnimTrackNode(HHBaseObject o, ComEditor cEd, BackdropNode parent) : base(o, cEd, parent)
        {
            // This node edits the animation field, where Model3DNode edits the mesh field.
            TargetFieldName = "AnimResource";
            ResourceType = new ResourceType_Animation(true);
        }

        // functionality -----------------------------
        public override void CopyFields(BackdropNode node)
        {
            BaseObject["AnimResource"].Value = node.BaseObject["AnimResource"].Value;
            base.CopyFields(node);
        }
        public static void SelfInsert(BackdropFolder parent, ContentBrowserItem src)
        {
            HHBaseObject newBA = AsyncBaseObjectResult.WaitingNewBaseObject(parent.m_Editor.m_NativeEditor.File, "CNEdEditorBackdrop_AnimTrack", null, new Point(0, 0));
            HHBaseObjectArrayLink backLink = parent.BaseObject[parent.ChildListFieldName].Value as HHBaseObjectArrayLink;
            // The path is made relative to the startup pack in the same way as in
            // Model3DNode.SelfInsert.
            string goodLink = src.FullKey.Replace('\\', '/');
            string startupP = Editor.StartupPack.ToLower().Replace('\\', '/').TrimEnd('/');
            if (goodLink.ToLower().Contains(startupP))
                goodLink = goodLink.Substring(startupP.Length + 1);

            if (newBA != null)
            {
                HHBaseObjectLink newBackDropLinktoNewBaseObject = new HHBaseObjectLink(newBA.FullName);
                // The new object gets the relative animation path before its link is appended to
                // the parent's list.
                newBA["AnimResource"].Value = goodLink;
                backLink.Add(newBackDropLinktoNewBaseObject);
            }
            parent.BaseObject[parent.ChildListFieldName].Value = backLink;
        }
    }
}
