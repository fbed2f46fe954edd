/*
 * Model editor built on EntityEditor, passing "ModelEditor" to the base constructor as its name.
 * RegisterTools runs the base registration first and then creates five tool windows, each bound to
 * this editor. It docks the base, entity and skin tools in the middle slot of the floating editor.
 * It then closes four of them: those three and the sub-entity tool.
 */
using HHTools.Resources;
using System;
using HHDock;

namespace HHTools.Editors
{
    public class ModelEditor : EntityEditor
    {
        public ModelEditorTools ToolBase;
        public ModelEditorTools_Entity ToolEntity;
        public ModelEditorTools_Animation ToolAnimation;
        public ModelEditorTools_Skin ToolSkin;
        public ModelEditorTools_SubEntity ToolSubEntity;
        public ModelEditorTools_AnchorPoints ToolAnchorPoints;

        public ModelEditor(HHBaseObject e, Boolean floating)
            : base(e,floating, "ModelEditor")
        {
        }

        public override string EditorTitle()
        {
            return "ModelEditor";
        }

        public override void RegisterTools()
        {
            // Runs first so the base editor's tools and m_FloatingEditor are set up before the
            // model tools are docked into it.
            base.RegisterTools();

            ToolSubEntity = new ModelEditorTools_SubEntity(this);
            ToolEntity = new ModelEditorTools_Entity(this);
            ToolSkin = new ModelEditorTools_Skin(this);
            ToolAnimation = new ModelEditorTools_Animation(this);
            ToolBase = new ModelEditorTools(this);

            // All three share DOCK_MIDDLE_C, so they are registered into the same slot of the
            // floating editor.
            this.m_FloatingEditor.RegisterDockWindow(ToolBase, eDockSide.DOCK_MIDDLE_C);
            this.m_FloatingEditor.RegisterDockWindow(ToolEntity, eDockSide.DOCK_MIDDLE_C);
            this.m_FloatingEditor.RegisterDockWindow(ToolSkin, eDockSide.DOCK_MIDDLE_C);
            ToolBase.Close();
            ToolSubEntity.Close();
            ToolEntity.Close();
            ToolSkin.Close();
        }
    }
}
