/*
 * Tree node for a particle's spawner script, tied to the ParticleDescriptor that owns it. The
 * properties panel shows that descriptor's fields. The editor pane lazily creates and caches a
 * script editor for the descriptor's SpawnScript. The edit command opens that script in the
 * content browser.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using HHActions;
using HHTools;
using HHTools.Utils;



namespace HHTools.Editors
{
    public class ParticleSpawnerScript : ParticleNode
    {
        public HHTools.Utils.DelegateCommand<ParticleSpawnerScript> EditScriptCommand { get; set; }

        protected override Brush GetDefaultBackgroundColor()
        {
            // Parses a new brush from a hex ARGB string on each call.
            return (Brush)new BrushConverter().ConvertFromString("#FFb200cd");
        }

        public ParticleSpawnerScript(ParticleEditor b, ParticleNode parent, ParticleDescriptor d, HHBaseObject r)
            : base(b, parent, r)
        {
            IsDraggable = true;
            EditScriptCommand = new DelegateCommand<ParticleSpawnerScript>(OnEditScript);
            m_Descriptor = d;
        }

        public override string NodeName()
        {
            return "Spawner Script";
        }

        /// <summary>
        /// The fields come from the owning descriptor, not from this node's own object.
        /// </summary>
        public override Panel RefreshProperties() { m_Editor.ToolFields.SetCurrentFields(m_Descriptor.Descriptor); return m_Editor.ToolFields; }
        /// <summary>
        /// Returns the cached editor if one exists, or null while there is no SpawnScript. Creation
        /// runs between BeginDiscardActions and EndDiscardActions so that opening the editor
        /// records no actions. The new editor is registered as a sub-editor of the descriptor
        /// parent's editor and then detached.
        /// </summary>
        public override UserControl RefreshEditor()
        {
            if (Editor == null && m_Descriptor.SpawnScript != null)
            {
                ActionManager.BeginDiscardActions();
                Editor = ScriptEditorInstance.GetScriptEditorInstanceFromObjectAndCreateIFN(m_Editor, m_Descriptor.SpawnScript);
                if (Editor != null)
                {
                    m_Descriptor.Parent.m_Editor.RegisterSubEditor(Editor);
                    Editor.Detach();
                }
                ActionManager.EndDiscardActions();
            }
            return Editor;
        }

        /// <summary>
        /// Opens the script resource itself by full name; with no SpawnScript it does nothing.
        /// </summary>
        private void OnEditScript(ParticleSpawnerScript renderer)
        {
            if (m_Descriptor.SpawnScript == null)
                return;
            ContentBrowser.Instance.OpenResourceObject(m_Descriptor.SpawnScript.FullName);
        }

        public override void GoToWiki()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.example/index.php/CParticleEvolver_Script") { UseShellExecute = true });
        }

        /// <summary>
        /// Stays null until RefreshEditor first succeeds with a script, and is reused after that.
        /// </summary>
        public ScriptEditorInstance Editor;
        public ParticleDescriptor m_Descriptor;
    }
}
