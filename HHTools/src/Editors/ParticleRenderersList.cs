/*
 * Tree node that shows and edits the renderer slot of a particle descriptor, which may be empty,
 * hold one renderer, or hold a CParticleRenderer_List whose Renderers array holds several.
 * FillProperties rebuilds the child nodes from the current renderer object. UpdateLayout is hooked
 * as a notifier on the descriptor's Renderer field and on the list's Renderers field, and reruns
 * FillProperties when they change. Drag and drop, paste, the new-renderer command and
 * content-browser drops edit those same fields inside global transactions of the file's action
 * manager. A single renderer becomes a list when a second arrives, and a list goes back to one
 * renderer when only one is left.
 */
using HHTools.Editors;
using HHTools.Resources;
using HHTools.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools.Editors
{
	/// <summary>
	/// The descriptor's Renderer field is the single source of truth. Each method rereads it, so
	/// nothing here caches the children.
	/// </summary>
	public class ParticleRenderersList : ParticleNode
	{
		/////////
		public DelegateCommand<HHBaseObjectHandler>				NewRendererCommand				{ get; set; }								

		protected override Brush GetDefaultBackgroundColor()
		{
			// The ARGB string is parsed on every call, so each caller gets its own Brush instance.
			return new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFD800") as Brush;
		}

		/////////
		public ParticleRenderersList(ParticleEditor b, ParticleNode parent, ParticleDescriptor desc)
			: base(b, parent, desc.Descriptor)
		{
			IsDraggable = true;
			Descriptor = desc;
			// OnDropMesh and OnDropSound also run this command directly, passing the handler of
			// the renderer type to create.
			NewRendererCommand = new DelegateCommand<HHBaseObjectHandler>(OnNewRenderer);

			if (Descriptor.Descriptor != null)
			{
				// The Renderer field is watched so that swapping the whole renderer, for example a
				// single renderer replaced by a list, triggers a rebuild.
				HHBaseObjectField descRenderer = Descriptor.Descriptor["Renderer"];
				descRenderer.Notifiers += UpdateLayout;

				// The Renderers array only exists on a list renderer, so it is watched only in
				// that case. UpdateLayout subscribes later if a list appears after construction.
				if (Descriptor.Renderer != null && !Descriptor.Renderer.IsDestroyed && Descriptor.Renderer.HandlerName == "CParticleRenderer_List")
				{
					HHBaseObjectField renderers = Descriptor.Renderer["Renderers"];
					renderers.Notifiers += UpdateLayout;
				}
			}

			if (Descriptor.Renderer != null && !Descriptor.Renderer.IsDestroyed)
			{
				// Minification changes made on the renderer object are mirrored into this node's
				// expanded state through _OnMinificationChanged.
				Descriptor.Renderer.MinificationNotifier += _OnMinificationChanged;
			}
		}

		/////////

		void _OnMinificationChanged(HHBaseObject.EMinificationMode mode)
		{
			OnPropertyChanged("IsExpanded");
			// Only Normal mode expands the node; every other minification mode collapses it.
			OnExpandedChanged(mode == HHBaseObject.EMinificationMode.Normal);
		}

		/////////

		public override void OnDispose()
		{
			// These unsubscriptions mirror the constructor, and the guards repeat its checks. A
			// list handler added later is only removed if that list is still the current renderer.
			if (Descriptor.Renderer != null && !Descriptor.Renderer.IsDestroyed)
			{
				Descriptor.Renderer.MinificationNotifier -= _OnMinificationChanged;
			}

			if (Descriptor.Descriptor != null)
			{
				HHBaseObjectField descRenderer = Descriptor.Descriptor["Renderer"];
				descRenderer.Notifiers -= UpdateLayout;
				if (Descriptor.Renderer != null && !Descriptor.Renderer.IsDestroyed && Descriptor.Renderer.HandlerName == "CParticleRenderer_List")
				{
					HHBaseObjectField renderers = Descriptor.Renderer["Renderers"];
					renderers.Notifiers -= UpdateLayout;
				}
			}

			base.OnDispose();
		}

		/////////

		public override void GoToWiki()
		{
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.product.example/index.php/Particle_renderers") { UseShellExecute = true });
		}


		/////////
		public bool UpdateLayout(object o)
		{
			// This is a reentrancy guard. It returns false and does nothing while an update is
			// already running, which includes the span of OnDropNode where IsUpdating is set.
			if (!IsUpdating())
			{
				SetIsUpdating(true);

				if (Descriptor.Renderer != null && !Descriptor.Renderer.IsDestroyed && Descriptor.Renderer.HandlerName == "CParticleRenderer_List")
				{
					// Delegate equality compares target and method, so this check stops a second
					// subscription when a list was created after construction. Without it, each
					// change would run FillProperties twice.
					if (Descriptor.Renderer["Renderers"].Notifiers == null || !Descriptor.Renderer["Renderers"].Notifiers.GetInvocationList().Contains(new Func<object, bool>(UpdateLayout)))
					{
						HHBaseObjectField renderers = Descriptor.Renderer["Renderers"];
						renderers.Notifiers += UpdateLayout;
					}
				}

				FillProperties();

				SetIsUpdating(false);
				return true;
			}

			return false;
		}

		/////////
		public ParticleDescriptor		Descriptor						{ get; set; }

		/////////
		public override string			NodeType()						{ return "CParticleRenderer_List"; }

		/////////
		public override string			NodeName()						{ return "Renderers"; }

		/////////
		public override void FillProperties()
		{
			// All children are collected first and handed to ReplaceChilds in one call at the end.
			List<AbstractNode> childs = new List<AbstractNode>();

			base.FillProperties();

			//erase renderer if it has been destroyed
			if (Descriptor.Renderer != null && Descriptor.Renderer.IsDestroyed)
				Descriptor.Descriptor["Renderer"].Value = new HHBaseObjectLink();

			//if renderer is a list, create renderer per list elem
			else if (Descriptor.Renderer != null && !Descriptor.Renderer.IsDestroyed && Descriptor.Renderer.HandlerName == "CParticleRenderer_List")
			{
				var renderers = Descriptor.Renderer["Renderers"];
				foreach (var elem in renderers.Value as System.Collections.IEnumerable)
				{
					// A list entry whose target is null still gets a plain ParticleNode built on
					// that null object, so the slot appears as a child.
					if (elem as HHBaseObjectLink != null && (elem as HHBaseObjectLink).BaseObject == null)
					{
						ParticleNode child = new ParticleNode(m_Editor, this, (elem as HHBaseObjectLink).BaseObject);
						childs.Add(child);
					}
					else if (elem as HHBaseObjectLink != null && !(elem as HHBaseObjectLink).BaseObject.IsDestroyed && (elem as HHBaseObjectLink).BaseObject.HandlerName == "CParticleRenderer_Mesh")
					{
						ParticleRenderer_Mesh child = new ParticleRenderer_Mesh(m_Editor, this, Descriptor, (elem as HHBaseObjectLink).BaseObject);
						child.FillProperties();

						childs.Add(child);
					}
					else if (elem as HHBaseObjectLink != null && !(elem as HHBaseObjectLink).BaseObject.IsDestroyed && (elem as HHBaseObjectLink).BaseObject.HandlerName == "CParticleRenderer_Sound")
					{
						ParticleRenderer_Sound child = new ParticleRenderer_Sound(m_Editor, this, Descriptor, (elem as HHBaseObjectLink).BaseObject);
						child.FillProperties();

						childs.Add(child);
					}
					else if (elem as HHBaseObjectLink != null && !(elem as HHBaseObjectLink).BaseObject.IsDestroyed)
					{
						ParticleRenderer child = new ParticleRenderer(m_Editor, this, Descriptor, (elem as HHBaseObjectLink).BaseObject);
						child.FillProperties();

						childs.Add(child);
					}
				}
			}

			//create a single renderer node
			else if (Descriptor.Renderer != null && !Descriptor.Renderer.IsDestroyed)
			{
				ParticleRenderer Renderer = null;
				// The same type dispatch as the list branch, applied to a renderer that sits
				// directly in the descriptor.
				if (Descriptor.Renderer.HandlerName == "CParticleRenderer_Mesh")
					Renderer = new ParticleRenderer_Mesh(m_Editor, this, Descriptor, Descriptor.Renderer);
				else if (Descriptor.Renderer.HandlerName == "CParticleRenderer_Sound")
				{
					Renderer = new ParticleRenderer_Sound(m_Editor, this, Descriptor, Descriptor.Renderer);
				}
				else
					Renderer = new ParticleRenderer(m_Editor, this, Descriptor, Descriptor.Renderer);
				Renderer.FillProperties();

				childs.Add(Renderer);
			}
				


			else if (Descriptor.Descriptor != null && Descriptor.Descriptor != null)
			{
				HHBaseObjectLink l = Descriptor.Descriptor["Renderer"].Value;
				if (l != null && l.TargetPath != null)
				{
					HHBaseObject currentObject = l.BaseObject;
				}
			}
				

			ReplaceChilds(childs);
		}

		/////////
		public override void OnPaste(int index)
		{
			// Cannot drop an object if no editor
			if (Descriptor.Descriptor == null)
				return;

			// The whole paste is one global transaction, so every inserted renderer is undone
			// together.
			using (new Scope())
			{
				HHBaseObjectFile file = BaseObject.File;

				file.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Pasted a ParticleRenderer from clipboard content", null);

				string pasteData = System.Windows.Clipboard.GetText();
				// The clipboard text is merged into the file, and the resulting objects are
				// returned for filtering.
				List<HHBaseObject> l = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(file, pasteData);

				foreach (var key in l)
				{
					// Only renderer objects that nothing references are inserted. This skips
					// objects that the merge brought in as dependencies of another pasted object.
					if (key.IsTypeOf("CParticleRenderer") && key.ReferencingObjects.Count == 0)
					{
						CreateRendererAction.InsertParticleRenderer(key, Descriptor.Descriptor, index);

						// A null Notifiers means nothing is watching the array yet, for example
						// when the insert has just turned a single renderer into a list.
						if (Descriptor.Renderer != null && !Descriptor.Renderer.IsDestroyed && Descriptor.Renderer.HandlerName == "CParticleRenderer_List" && Descriptor.Renderer["Renderers"].Notifiers == null)
						{
							HHBaseObjectField renderers = Descriptor.Renderer["Renderers"];
							renderers.Notifiers += UpdateLayout;
						}
					}
				}
				file.ActionManager.InvokeEndLastTransaction();
			}
		}

		/////////
		private void OnNewRenderer(HHBaseObjectHandler handler)
		{
			// Cannot drop an object if no editor
			if (Descriptor.Descriptor == null)
				return;

			string name = handler.PublishedName;

			if (Descriptor.Descriptor != null)
			{
				CreateRendererAction.Execute(name, Descriptor.Descriptor);
				if (Descriptor.Renderer != null && !Descriptor.Renderer.IsDestroyed && Descriptor.Renderer.HandlerName == "CParticleRenderer_List" && Descriptor.Renderer["Renderers"].Notifiers == null)
				{
					HHBaseObjectField renderers = Descriptor.Renderer["Renderers"];
					renderers.Notifiers += UpdateLayout;
				}
			}
		}

		//////////////////////
		public override bool GetExpanded()
		{
			// While a live renderer exists, its own IsExpanded is used. _IsExpanded is only the
			// fallback when there is no renderer.
			if (Descriptor.Renderer != null && !Descriptor.Renderer.IsDestroyed)
				return Descriptor.Renderer.IsExpanded;

			return _IsExpanded;

		}
		public override void SetExpanded(bool val)
		{
			// The local flag is always updated, so the fallback stays current even after the
			// renderer goes away.
			_IsExpanded = val;
			if (Descriptor.Renderer != null && !Descriptor.Renderer.IsDestroyed)
				Descriptor.Renderer.IsExpanded = val;
		}
		/////////
		public override Panel RefreshProperties()
		{
			if (Descriptor.Descriptor != null)
			{
				// The property panel edits the descriptor itself, not the renderer.
				m_Editor.ToolFields.SetCurrentFields(Descriptor.Descriptor);
			}

			return m_Editor.ToolFields;
		}

		/////////
		public override bool DetachNode(AbstractNode nodeToDetach)
		{
			// Removal matches on the dragged node's BaseObject, not on the node, so every list
			// entry pointing at that object is removed.
			HHBaseObject draggedObject = nodeToDetach.BaseObject;
			
			if (Descriptor.Renderer == null || Descriptor.Descriptor == null)
				return false;
			
			//the renderer is removed from the rendererList
			if (Descriptor.Renderer.HandlerName == "CParticleRenderer_List")
			{
				// The array is copied so that the stored value changes only through the later
				// assignment to the field.
				HHBaseObjectArrayLink renderers = new HHBaseObjectArrayLink(Descriptor.Renderer["Renderers"].Value as HHBaseObjectArrayLink);

				int i = renderers.Count;
				renderers.RemoveAll((l) => l.BaseObject == draggedObject);				

				// An emptied list is cleared and then deleted.
				if (renderers.Count == 0)
				{
					HHBaseObject rendererListRenderer = Descriptor.Renderer;
					rendererListRenderer["Renderers"].Value = new HHBaseObjectArrayLink();

					rendererListRenderer.Delete();
				}
				// With one entry left, the list is not kept. For example, dragging B out of [A, B]
				// leaves [A], so the list object is deleted and the descriptor's Renderer links
				// straight to A.
				if (renderers.Count == 1)
				{
					HHBaseObject rendererListRenderer = Descriptor.Renderer;
					rendererListRenderer.Delete();

					Descriptor.Descriptor["Renderer"].Value = new HHBaseObjectLink(renderers[0].BaseObject.FullName);
				}
				else
					Descriptor.Renderer["Renderers"].Value = new HHBaseObjectArrayLink(renderers);
			}
			//there wasn't a rendererList, so we can directly detach the renderer
			else if (draggedObject == Descriptor.Renderer)
				Descriptor.Descriptor["Renderer"].Value = new HHBaseObjectLink();
			else
				return false;

			return true;
		}


		/////////
		public override bool OnDropNode(AbstractNode draggedNode, int index)
		{
			// Cannot drop an object if no editor
			if (Descriptor.Descriptor == null)
				return false;

			ParticleRenderer renderer = draggedNode as ParticleRenderer;

			// This is set before any field is edited, so notifier-driven UpdateLayout calls return
			// false while the drop rewrites the links.
			SetIsUpdating(true);

			using (new Scope())
			{
				if (renderer != null)
				{
					HHBaseObject rendererObject = renderer.BaseObject;

					HHBaseObjectFile file = rendererObject.File;
					file.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drag&dropped node " + rendererObject.Name, null);

					// The node is first removed from its old parent, which may be this same node,
					// and only then linked here. This order keeps one object from ending up in two
					// places.
					draggedNode.ParentNode.DetachNode(draggedNode);

					// In an empty slot, the dropped renderer becomes the single renderer.
					if (Descriptor.Renderer == null)
						Descriptor.Descriptor["Renderer"].Value = new HHBaseObjectLink(rendererObject.FullName);
					else
					{
						//already a renderer list, so we just add the renderer element
						if (Descriptor.Descriptor["Renderer"].Value.BaseObject.HandlerName == "CParticleRenderer_List")
						{
							HHBaseObjectArrayLink renderers = Descriptor.Renderer["Renderers"].Value as HHBaseObjectArrayLink;
							// An index past the end appends. For example, with 2 entries, index 5
							// adds the renderer at the end, while index 1 inserts it between the
							// two.
							if (index > renderers.Count)
								renderers.Add(new HHBaseObjectLink(rendererObject.FullName));
							else
								renderers.Insert(index, new HHBaseObjectLink(rendererObject.FullName));

							// A new array object is assigned, not just the mutated one, which
							// makes the change go through the field's Value setter.
							Descriptor.Renderer["Renderers"].Value = new HHBaseObjectArrayLink(renderers);
						}
						//else we create a rendererList
						else
						{
							HHBaseObject currentRenderer = Descriptor.Renderer;

							// A second renderer turns the slot into a list. A new
							// CParticleRenderer_List object is created and filled with both
							// renderers.
							HHBaseObject rendererList = AsyncBaseObjectResult.WaitingNewBaseObject(currentRenderer.File, "CParticleRenderer_List", null, new Point(0, 0));
							HHBaseObjectArrayLink renderers = rendererList["Renderers"].Value as HHBaseObjectArrayLink;

							// Dropping at index 0 puts the new renderer first. Any other index
							// puts it after the existing one.
							if (index == 0)
							{
								renderers.Add(new HHBaseObjectLink(rendererObject.FullName));
								renderers.Add(new HHBaseObjectLink(currentRenderer.FullName));
							}
							else
							{
								renderers.Add(new HHBaseObjectLink(currentRenderer.FullName));
								renderers.Add(new HHBaseObjectLink(rendererObject.FullName));
							}

							HHBaseObjectField renderersField = rendererList["Renderers"];
							// The new list's array is watched before its value is set, so this
							// node is already subscribed when the list becomes the descriptor's
							// renderer.
							renderersField.Notifiers += UpdateLayout;

							rendererList["Renderers"].Value = renderers;
							Descriptor.Descriptor["Renderer"].Value = new HHBaseObjectLink(rendererList.FullName);

						}
					}
					// If the dragged node is not a ParticleRenderer, no transaction is opened, so
					// the flag is reset separately below.
					file.ActionManager.InvokeEndLastTransaction();
					SetIsUpdating(false);

					return true;
				}
			}

			SetIsUpdating(false);

			return false;
		}

		/////////
		public override bool IsContentBrowserNodeCompatible(ContentBrowserItem item)
		{
			// Only mesh and sound resources can be dropped here. Each creates a matching renderer.
			return (item.ResourceTypeID == Resources.EResourceType.Mesh || item.ResourceTypeID == Resources.EResourceType.Sound);
		}

		/////////
		public bool OnDropMesh(ParticleEditor_Treeview treeView, ContentBrowserItem item)
		{
			string _ResourcePath = item.VirtualPath;

			// Creating the renderer and assigning the mesh share one transaction, so a single undo
			// reverts both.
			BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("RendererList_DropContentBrowser", "Drop a content browser item into the rendererList node", null);

			// The command runs synchronously. It returns without creating anything if the
			// descriptor is null.
			NewRendererCommand.Execute(HHBaseObjectManager.BaseObjectHandlers["CParticleRenderer_Mesh"]);

			HHBaseObject target = Descriptor.Renderer;
			// When the slot holds a list, the last entry of the list is taken as the renderer that
			// receives the mesh.
			if (target != null && target.HandlerName == "CParticleRenderer_List")
			{
				HHBaseObjectArrayLink renderers = target["Renderers"].Value as HHBaseObjectArrayLink;
				target = renderers.Last().BaseObject;
			}

			if (target != null)
			{
				// The resource is referenced by its virtual path in the content browser.
				treeView.AddMeshInMeshRenderer(target, _ResourcePath);
			}

			BaseObject.File.ActionManager.InvokeEndLastTransaction();
			return true;
		}
		public bool OnDropSound(ParticleEditor_Treeview treeView, ContentBrowserItem item)
		{
			string _ResourcePath = item.VirtualPath;

			// This mirrors OnDropMesh, with a sound renderer and AddSoundInSoundRenderer.
			BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("RendererList_DropContentBrowser", "Drop a content browser item into the rendererList node", null);

			NewRendererCommand.Execute(HHBaseObjectManager.BaseObjectHandlers["CParticleRenderer_Sound"]);

			HHBaseObject target = Descriptor.Renderer;
			if (target != null && target.HandlerName == "CParticleRenderer_List")
			{
				HHBaseObjectArrayLink renderers = target["Renderers"].Value as HHBaseObjectArrayLink;
				// As with meshes, the last list entry is the target. It is read only after the
				// command has run.
				target = renderers.Last().BaseObject;
			}

			if (target != null)
			{
				treeView.AddSoundInSoundRenderer(target, _ResourcePath);
			}

			BaseObject.File.ActionManager.InvokeEndLastTransaction();
			return true;
		}

		public override bool DropContentBrowserItem(ContentBrowserItem item, ParticleEditor_Treeview treeView)
		{
			if (item.ResourceTypeID == Resources.EResourceType.Mesh)
			{
				OnDropMesh(treeView, item);
			}
			else if (item.ResourceTypeID == Resources.EResourceType.Sound)
			{
				OnDropSound(treeView, item);
			}

			// It returns false for every item type, including handled drops.
			return false;
		}


	}
}
