/*
 * Sets up a level editor. When its tools are registered, it converts an outdated layout in which
 * the edited object named "Resource" is not a CCMGameDescriptor. It then makes sure the descriptor
 * links a container and the container links a CCompilerSyntaxNodeExpression script. Finally it
 * docks a scene inspector and a bottom docker that hosts the script editor. Sub-editors registered
 * with it are closed along with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace HHTools.Editors
{
    using HHTools.Resources;
    using HHDock;
    public class LevelEditor : BaseEditor
    {
        /// <summary>
        /// Sub-editors closed together with this editor; RegisterSubEditor keeps the list free of
        /// duplicates.
        /// </summary>
        private List<DockableEditor> m_SubEditorsList = new List<DockableEditor>();
        
        public SceneInspector m_SceneInspector;
        public LevelEditor_Docker m_Docker;
        public ScriptEditorInstance m_ScriptEditorInstance;

        public LevelEditor(HHBaseObject e, bool floating)
            : base(e, floating, "LevelEditor")
        {
            
        }

        public override string EditorTitle()
        {
            return "LevelEditor";
        }

        public override void RegisterTools()
        {
			base.RegisterTools();
			
			////////////////////////////////////////////////////////////////
			// Checking Outdated Level Editor Construction   
			bool isOldLevelEditor = false;
			// An edited object named "Resource" that is not a game descriptor marks the old
			// construction; renaming it "_Container" frees the name "Resource" for the descriptor.
			if (this.EditableResource != null && !this.EditableResource.IsTypeOf("CCMGameDescriptor") && this.EditableResource.Name == "Resource")
			{
				this.EditableResource.Name = "_Container";
				isOldLevelEditor = true;
			}
			
			if(isOldLevelEditor)
			{
				HHBaseObjectFile file = this.NativeEditor.File;
				// Reuses the first game descriptor found in the file, or otherwise creates one at
				// the origin.
				var found = file.Objects.Find(o => o.IsTypeOf("CCMGameDescriptor"));
				
				if(found != null)
				{
					if(found.Name != "Resource")
					{
						found.Name = "Resource";
					}
					this.EditableResource = found;
				}
				else
				{
					this.EditableResource = this.NativeEditor.File.NewObject(this.NativeEditor.File, "CCMGameDescriptor", new Point(0,0));
					this.EditableResource.Name = "Resource";
				}

                // An empty Container link is filled with the file's first entity container
                // factory, or with a newly created one.
                HHBaseObjectLink containerBean = this.EditableResource["Container"].Value;
                if (containerBean.BaseObject == null)
				{
					HHBaseObject entityContainer = file.Objects.Find(o => o.IsTypeOf("CEntityContainerFactory"));
					
					if(entityContainer != null)
					{	
						this.EditableResource["Container"].Value = new HHBaseObjectLink(entityContainer.FullName);
					}
					else 
					{
						entityContainer = this.NativeEditor.File.NewObject(this.NativeEditor.File, "CEntityContainerFactory", new Point(0,0));
                        this.EditableResource["Container"].Value = new HHBaseObjectLink(entityContainer.FullName);	
					}
				}				
			}
			////////////////////////////////////////////////////////////////
			
			HHBaseObjectLink containerBean2 = this.EditableResource["Container"].Value;
			HHBaseObjectLink scriptBean = containerBean2.BaseObject["Scripts"].Value;
			// A missing script is created and linked into the container's Scripts entry.
			if (scriptBean.BaseObject == null)
			{
				this.SpawnScript = this.NativeEditor.File.NewObject(this.NativeEditor.File, "CCompilerSyntaxNodeExpression", new Point(0, 0));
				containerBean2.BaseObject["Scripts"].Value = new HHBaseObjectLink(this.SpawnScript.FullName);
			}
			else
			{
                this.SpawnScript = scriptBean.BaseObject;
                // A script link of the wrong type is unlinked and its object graph deleted on the
                // dispatcher thread, sparing "_GlobalAttributes" and "EDITOR". The replacement
                // script is linked in its place.
                if (!this.SpawnScript.IsTypeOf("CCompilerSyntaxNodeExpression"))
                {
                    // The link is cleared before deletion so the container no longer points at the
                    // object being removed.
                    containerBean2.BaseObject["Scripts"].Value = new HHBaseObjectLink();
                    var script = this.SpawnScript;
                    DispatcherHelper.HHDispatcher.Invoke(new Action<HHBaseObject, List<string>, List<string>>(script.File.DeleteAllConnectedObjects), script, new List<string>() { "_GlobalAttributes", "EDITOR" }, new List<string>());
                    this.SpawnScript = this.NativeEditor.File.NewObject(this.NativeEditor.File, "CCompilerSyntaxNodeExpression", new Point(0, 0));
                    containerBean2.BaseObject["Scripts"].Value = new HHBaseObjectLink(this.SpawnScript.FullName);
                }
			}
			this.m_SceneInspector = new SceneInspector(this.NativeEditor, this.EditableResource);
			this.m_Docker = new LevelEditor_Docker(this);

            base.m_FloatingEditor.RegisterDockWindow(m_SceneInspector, eDockSide.eDock_Right);            
            base.m_FloatingEditor.RegisterDockWindow(m_Docker, eDockSide.eDock_Bottom);
            this.m_Docker.Close();
            this.m_SceneInspector.Close();

            // Script Editor
            this.m_ScriptEditorInstance = ScriptEditorInstance.GetScriptEditorInstanceFromObjectAndCreateIFN(this, this.SpawnScript);
            this.RegisterSubEditor(this.m_ScriptEditorInstance);
            this.m_ScriptEditorInstance.Detach();
            this.m_Docker.AttachCustomPanel(this.m_ScriptEditorInstance);
        }

        /// <summary>
        /// The base close runs first, then each sub-editor is closed; emptying the list afterwards
        /// keeps a repeated close from closing them twice.
        /// </summary>
        public override void OnClosed()
        {
            base.OnClosed();
            foreach (DockableEditor ed in m_SubEditorsList)
            {
                ed.OnClosed();
            }
            m_SubEditorsList.Clear();
        }

        /// <summary>
        /// An editor already in the list is ignored, so OnClosed closes each one once.
        /// </summary>
        public void RegisterSubEditor(DockableEditor ed)
        {
            if (!m_SubEditorsList.Contains(ed))
                m_SubEditorsList.Add(ed);
        }

        /// <summary>
        /// The level's script object, set in RegisterTools; after that call it is always a
        /// CCompilerSyntaxNodeExpression.
        /// </summary>
        public HHBaseObject SpawnScript;
    }
}
