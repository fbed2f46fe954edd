/*
 * Edits a mesh particle renderer as a tree node whose children mirror the renderer object's
 * "Meshes" array of links. The constructor subscribes to changes of that field so that
 * FillProperties rebuilds the sub-mesh children, and OnDispose unsubscribes. Creating, pasting,
 * content-browser drops and node drags all rewrite the "Meshes" link list, each inside an
 * action-manager transaction opened before the change and ended after it. While OnDropNode holds
 * the updating flag set, UpdateLayoutMeshes skips its rebuild.
 */
using System.Collections.Generic;
using HHTools.Resources;
using HHTools.Utils;
using System.Windows;

namespace HHTools.Editors
{
	public class ParticleRenderer_Mesh : ParticleRenderer
	{
		public DelegateCommand NewRendererSubMeshCommand
		{
			get;
			set;
		}

		/// <summary>
		/// The notifier added here must be removed in OnDispose, or the field keeps calling back
		/// into this node after disposal.
		/// </summary>
		public ParticleRenderer_Mesh(ParticleEditor b, ParticleNode parent, ParticleDescriptor d, HHBaseObject r) : base(b, parent, d, r)
		{
			NewRendererSubMeshCommand = new DelegateCommand(OnNewSubMesh);
			HHBaseObjectField f = BaseObject["Meshes"];
			f.Notifiers += UpdateLayoutMeshes;
		}

		public override void OnDispose()
		{
			// Unsubscribing is skipped when the object is missing or already destroyed, so the
			// field lookup only runs on a live object.
			if (BaseObject != null && BaseObject != null && !BaseObject.IsDestroyed)
			{
				HHBaseObjectField f = BaseObject["Meshes"];
				f.Notifiers -= UpdateLayoutMeshes;
			}
			base.OnDispose();
		}

		/// <summary>
		/// Rebuilds the children only when no update is in progress, and returns true only when it
		/// did rebuild.
		/// </summary>
		public bool UpdateLayoutMeshes(object o)
		{
			if (!IsUpdating())
			{
				SetIsUpdating(true);
				FillProperties();
				SetIsUpdating(false);
				return true;
			}
			return false;
		}

		public override string NodeName()
		{
			return "Particle renderer mesh";
		}

		/// <summary>
		/// Creates a new object of type rendererHandler at the origin and appends a link to it in
		/// pDesc's "Meshes" list (index -1), all inside one global transaction.
		/// </summary>
		public static void CreateRenderer_MeshDescriptor(string rendererHandler, HHBaseObject pDesc)
		{
			pDesc.File.ActionManager.CreateAndRegisterGlobalTransaction("NewMeshDescriptor", "Created new " + rendererHandler);
			HHBaseObjectFile hHBaseObjectFile = pDesc.File;
			using (new Scope())
			{
				HHBaseObject newRenderer = AsyncBaseObjectResult.WaitingNewBaseObject(hHBaseObjectFile, rendererHandler, null, new Point(0.0, 0.0));
				InsertParticleRenderer_MeshDescriptor(newRenderer, pDesc, -1);
			}
			hHBaseObjectFile.ActionManager.InvokeEndLastTransaction();
		}

		public static void InsertParticleRenderer_MeshDescriptor(HHBaseObject newRenderer, HHBaseObject pDesc, int index)
		{
			HHBaseObjectFile file = pDesc.File;
			// An object without a full name cannot be linked, so nothing is inserted.
			if (!string.IsNullOrEmpty(newRenderer.FullName))
			{
				HHBaseObjectArrayLink hHBaseObjectArrayLink = pDesc["Meshes"].Value as HHBaseObjectArrayLink;
				// An out-of-range index appends. With 3 links, index -1 or 4 adds at the end,
				// while index 3 inserts at position 3, which is also the end.
				if (index < 0 || index > hHBaseObjectArrayLink.Count)
				{
					hHBaseObjectArrayLink.Add(new HHBaseObjectLink(newRenderer.FullName));
				}
				else
				{
					hHBaseObjectArrayLink.Insert(index, new HHBaseObjectLink(newRenderer.FullName));
				}
				// Assigning the list back writes the change into the field.
				pDesc["Meshes"].Value = hHBaseObjectArrayLink;
			}
		}

		private void OnNewSubMesh()
		{
			if (BaseObject != null)
			{
				string renderertHandler = "CParticleRenderer_Mesh_Descriptor";
				CreateRenderer_MeshDescriptor(renderertHandler, BaseObject);
			}
		}

		public override void FillProperties()
		{
			List<AbstractNode> list = new List<AbstractNode>();
			HHBaseObjectField hHBaseObjectField = BaseObject["Meshes"];
			// Links whose target is missing or destroyed are skipped, and each node's index is
			// list.Count, so indices stay contiguous. For links [A, destroyed, B], A gets 0 and B
			// gets 1.
			foreach (dynamic item in hHBaseObjectField.Value)
			{
				if ((bool)(item.BaseObject != null && !item.BaseObject.IsDestroyed))
				{
					ParticleRenderer_SubMesh node = new ParticleRenderer_SubMesh(m_Editor, this, item.BaseObject, list.Count);
					list.Add(node);
				}
			}
			ReplaceChilds(list);
		}

		public override void OnPaste(int index)
		{
			using (new Scope())
			{
				HHBaseObjectFile file = BaseObject.File;
				file.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Pasted a CParticleRenderer_Mesh_Descriptor from clipboard content");
				string clipboardContent = Clipboard.GetText();
				// Only merged mesh descriptors that no other object references are inserted. Each
				// goes in at the same index, so when index is in range, several pasted descriptors
				// end up in reverse order.
				List<HHBaseObject> list = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(file, clipboardContent);
				foreach (HHBaseObject item in list)
				{
					if (item.IsTypeOf("CParticleRenderer_Mesh_Descriptor") && item.ReferencingObjects.Count == 0)
					{
						InsertParticleRenderer_MeshDescriptor(item, BaseObject, index);
					}
				}
				file.ActionManager.InvokeEndLastTransaction();
			}
		}

		public override bool IsContentBrowserNodeCompatible(ContentBrowserItem item)
		{
			return item.ResourceTypeID == EResourceType.Mesh;
		}

		private bool OnDropMesh(ParticleEditor_Treeview treeView, ContentBrowserItem item)
		{
			string virtualPath = item.VirtualPath;
			BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Renderer_DropContentBrowser", "Drop a content browser item into the renderer node");
			// The new descriptor and the mesh added by the tree view both fall inside this drop
			// transaction.
			NewRendererSubMeshCommand.Execute(HHBaseObjectManager.BaseObjectHandlers["CParticleRenderer_Mesh_Descriptor"]);
			treeView.AddMeshInMeshRenderer(BaseObject, virtualPath);
			BaseObject.File.ActionManager.InvokeEndLastTransaction();
			return true;
		}

		public override bool DropContentBrowserItem(ContentBrowserItem item, ParticleEditor_Treeview treeView)
		{
			if (item.ResourceTypeID == EResourceType.Mesh)
			{
				return OnDropMesh(treeView, item);
			}
			return false;
		}

		public override bool DetachNode(AbstractNode nodeToDetach)
		{
			HHBaseObject draggedObject = nodeToDetach.BaseObject;
			HHBaseObjectArrayLink hHBaseObjectArrayLink = BaseObject["Meshes"].Value as HHBaseObjectArrayLink;
			// Removes every link to the dragged object and stores a fresh copy of the list.
			hHBaseObjectArrayLink.RemoveAll((HHBaseObjectLink l) => l.BaseObject == draggedObject);
			BaseObject["Meshes"].Value = new HHBaseObjectArrayLink(hHBaseObjectArrayLink);
			return true;
		}

		public override bool OnDropNode(AbstractNode draggedNode, int index)
		{
			ParticleRenderer_SubMesh particleRenderer_SubMesh = draggedNode as ParticleRenderer_SubMesh;
			SetIsUpdating(true);
			using (new Scope())
			{
				if (particleRenderer_SubMesh != null)
				{
					HHBaseObject baseObject = particleRenderer_SubMesh.BaseObject;
					baseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("RendererMesh_DropNode", "Drop a node into the render mesh node");
					// The list is re-read after the old parent detaches, and links are removed
					// again, which covers the case where the old parent is this node.
					draggedNode.ParentNode.DetachNode(draggedNode);
					HHBaseObjectArrayLink hHBaseObjectArrayLink = BaseObject["Meshes"].Value as HHBaseObjectArrayLink;
					hHBaseObjectArrayLink.RemoveAll((HHBaseObjectLink l) => l.BaseObject == baseObject);
					// After removal with 2 links left, index 2 inserts at the end and index 5
					// appends.
					if (index > hHBaseObjectArrayLink.Count)
					{
						hHBaseObjectArrayLink.Add(new HHBaseObjectLink(baseObject.FullName));
					}
					else
					{
						hHBaseObjectArrayLink.Insert(index, new HHBaseObjectLink(baseObject.FullName));
					}
					BaseObject["Meshes"].Value = new HHBaseObjectArrayLink(hHBaseObjectArrayLink);
					baseObject.File.ActionManager.InvokeEndLastTransaction();
					SetIsUpdating(false);
					return true;
				}
			}
			// Any node that is not a sub-mesh is refused, and the flag is still cleared.
			SetIsUpdating(false);
			return false;
		}
	}
}
