/*
 * A tree node for a layer script. Deleting it removes its base object inside one global
 * transaction. Its editor is a script editor instance that is fetched or created for the base
 * object on first request, registered as a sub-editor, detached and then cached.
 */
using HHActions;
using System.Windows.Controls;

namespace HHTools.Editors
{
	public class LayerScript : ParticleNode
	{
		public ScriptEditorInstance Editor;

		public LayerScript(ParticleEditor b, ParticleNode parent, HHBaseObject l) : base(b, parent, l)
		{
		}


		public override string NodeName()
		{
			return "LayerScript";
		}

		public override void OnDelete()
		{
			BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("DeleteNode", "Delete Node", null);

			BaseObject.File.DeleteInternalConnectedObjects(BaseObject);

			BaseObject.File.ActionManager.InvokeEndLastTransaction();
		}


		public override UserControl RefreshEditor()
		{
			// The editor is built only once. If creation returns null, the field stays null and
			// the next call tries again.
			if (Editor == null && BaseObject != null)
			{
				ActionManager.BeginDiscardActions();

				Editor = ScriptEditorInstance.GetScriptEditorInstanceFromObjectAndCreateIFN(m_Editor, BaseObject);
				if (Editor != null)
				{
					m_Editor.RegisterSubEditor(Editor);
					Editor.Detach();
				}

				ActionManager.EndDiscardActions();
			}

			return Editor;
		}

		public override System.Windows.Controls.Panel RefreshProperties()
		{
			return null;
		}
	}
}
