using HHTools.Editors;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
    public class NodeEditor_Backdrop : ParticleNode
    {
        public dynamic m_RootEditor;
        public dynamic m_NativeEditor;
        public NodeEditor ParentEditorNode;
public SceneLayers3DList Backdrops3DToSpawn;
        public override string NodeType()
        {
            return "Editor_Backdrop";
        }

        public override string NodeName()
        {
            return "Backdrop Properties";
        }

        public NodeEditor_Backdrop(ParticleEditor ed, NodeEditor parent, HHBaseObject l) : base(ed, parent, l)
        {
            ParentEditorNode = parent;
            m_RootEditor = parent.m_Editor;
            m_NativeEditor = parent.m_Editor.NativeEditor;


            HHBaseObjectLink BackdropsLink = m_NativeEditor["Backdrops"].Value as HHBaseObjectLink;
            BaseObject = BackdropsLink.BaseObject;
            if (BackdropsLink.BaseObject == null)
            {
                // No backdrop list yet, so build one whose SceneLayers3D array holds a single 3D
                // model layer, named as New 3D backdrop names it. None of it is the user's edit, so
                // nothing is recorded until the matching EndDiscardActions call.
                HHActions.ActionManager.BeginDiscardActions();
                HHBaseObject def = AsyncBaseObjectResult.WaitingNewBaseObject(m_NativeEditor.File, "CNEdEditorBackdrop_List", null, new Point(0, 0));
                CreateBackdropAction.Execute("CNEdEditorBackdrop_Model3D", def, "SceneLayers3D");

                m_NativeEditor["Backdrops"].Value = new HHBaseObjectLink(def.FullName);
                // Flags the Backdrops property as changed so the new link is picked up.
                m_NativeEditor["Backdrops"].NeedToUpdate = true;
                // Re-read the link so the node and the code below work on the newly created list,
                // not the empty link read above. Reading waits until the engine has applied it (and,
                // in order, the fields set before it), so all these changes are discarded. OnLoaded
                // follows the list's expanded state, as the base constructor does for an existing list.
                BackdropsLink = m_NativeEditor["Backdrops"].Value as HHBaseObjectLink;
                HHActions.ActionManager.EndDiscardActions();
                BaseObject = BackdropsLink.BaseObject;
                OnLoaded();

            }
            // If the link still resolves to no object, the node gets no child lists.
            if (BackdropsLink.BaseObject != null)
            {
                // The bool picks the background (true) or foreground (false) layers. The string on
                // the 3D lists names the field they edit.
                BackdropLayers2DList BackdropBackgroundLayers2DList = new BackdropLayers2DList(BackdropsLink.BaseObject, parent.m_Editor.m_ComEditor, this, true);
                BackdropLayers2DList BackdropForegroundLayers2DList = new BackdropLayers2DList(BackdropsLink.BaseObject, parent.m_Editor.m_ComEditor, this, false);
                SceneLayers3DList BackdropSceneLayers3DList = new SceneLayers3DList(BackdropsLink.BaseObject, parent.m_Editor.m_ComEditor, this, "SceneLayers3D");
                Backdrops3DToSpawn = new SceneLayers3DList(BackdropsLink.BaseObject, parent.m_Editor.m_ComEditor, this, "Backdrops3DToSpawn");
                BackdropBackgroundLayers2DList.m_Editor = this;
                // Each list stores its expanded state under its own field name.
                BackdropBackgroundLayers2DList.IsExpandedFieldName = "IsBackgroundLayers2DExpanded";
                BackdropForegroundLayers2DList.m_Editor = this;
                BackdropForegroundLayers2DList.IsExpandedFieldName = "IsForegroundLayers2DExpanded";
                BackdropSceneLayers3DList.m_Editor = this;
                BackdropSceneLayers3DList.IsExpandedFieldName = "IsSceneLayers3DExpanded";
                Backdrops3DToSpawn.m_Editor = this;
                Backdrops3DToSpawn.IsExpandedFieldName = "IsBackdrops3DToSpawnExpanded";
                // Children go in background first and foreground last, with the two 3D lists
                // between them.
                Childs.Add(BackdropBackgroundLayers2DList);
                Childs.Add(BackdropSceneLayers3DList);
                Childs.Add(Backdrops3DToSpawn);
                Childs.Add(BackdropForegroundLayers2DList);

                        BackdropBackgroundLayers2DList.FillProperties();
                BackdropSceneLayers3DList.FillProperties();
                BackdropForegroundLayers2DList.FillProperties();
                Backdrops3DToSpawn.FillProperties();
            }
        }

        /// <summary>
        /// This node returns no panel of its own.
        /// </summary>
        public override Panel RefreshProperties()
        {

            return null;
        }
    }
}
