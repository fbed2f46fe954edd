/*
 * Defines an entity editor: a BaseEditor titled "Entity Editor" with the default name
 * "EntityEditor", which adds a ParticleEditor_Docker tool panel.
 */
using System.Windows;
using ICSharpCode.AvalonEdit.Highlighting;


namespace HHTools.Editors
{
    public class EntityEditor : BaseEditor
    {
        // <-- created dynamically
        public ParticleEditor_Docker ToolDocker;

        public EntityEditor(HHBaseObject baseObjectEdited, bool floating, string editorName) : base(baseObjectEdited, floating, editorName)
        {
        }

        public EntityEditor(HHBaseObject baseObjectEdited, bool floating) : this(baseObjectEdited, floating, "EntityEditor")
        {
        }

        public override string EditorTitle()
        {
            return "Entity Editor";
        }

        /// <summary>
        /// The docker is created before base.RegisterTools and docked at the bottom of the floating
        /// editor. Close is called on it right after docking.
        /// </summary>
        public override void RegisterTools()
        {
            ToolDocker = new ParticleEditor_Docker(this);

            base.RegisterTools();


            // EditorTools
            m_FloatingEditor.RegisterDockWindow(ToolDocker, HHDock.eDockSide.BOTTOM);
            ToolDocker.Close();

        }

    }
}
