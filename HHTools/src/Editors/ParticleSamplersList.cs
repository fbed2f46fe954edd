/*
 * Shows a particle descriptor's sampler array as a tree node with one child node per linked
 * sampler, and edits that link array for new samplers, paste, drag-and-drop and content-browser
 * drops. FillProperties picks a specialised node type from each sampler's handler name. It runs
 * again through UpdateLayout whenever the Samplers field notifies, unless the shared updating flag
 * is already set. Editing methods write a new HHBaseObjectArrayLink back into
 * Descriptor.Descriptor["Samplers"].Value. Most open a global transaction on the file's
 * ActionManager before their edits and end it afterwards. Content-browser drops create a sampler
 * through CreateSamplerAction and then configure it as the last entry of the array.
 */
using HHTools.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO;
using HHTools.Resources;

using System.Diagnostics;
using Microsoft.Win32;

namespace HHTools.Editors
{
	public class ParticleSamplersList : ParticleNode
	{
		/// <summary>
		/// Bound to OnNewSampler, so executing it with a handler creates a sampler of that
		/// handler's type in this descriptor's Samplers field.
		/// </summary>
		public HHTools.Utils.DelegateCommand<HHBaseObjectHandler> NewSamplerCommand { get; set; }
		
		protected override Brush GetDefaultBackgroundColor()
		{
			BrushConverter converter = new BrushConverter();
			return converter.ConvertFromString("#FFD23FFF") as Brush;
		}
		
		public ParticleSamplersList(ParticleEditor b, ParticleNode parent, ParticleDescriptor desc) 
			: base(b, parent, desc.Descriptor)
		{
			IsDraggable = true;
			Descriptor = desc;
			NewSamplerCommand = new DelegateCommand<HHBaseObjectHandler>(OnNewSampler);

			// Samplers can be null when the descriptor has no sampler array yet; in that case no
			// rebuild is wired to its changes.
			if(Descriptor.Samplers != null)
			{
				Descriptor.Samplers.Notifiers += UpdateLayout;
			}
		}
		
		public override void OnDispose()
		{
			if(Descriptor.Samplers != null)
			{
				// Mirrors the constructor's subscription so a disposed node no longer rebuilds
				// when the field notifies.
				Descriptor.Samplers.Notifiers -= UpdateLayout;
			}
			base.OnDispose();
		}
		
		public override void GoToWiki()
		{
			Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.example/index.php/Particle_samplers") { UseShellExecute = true });
		}

		public bool UpdateLayout(object o)
		{
			// Reentrancy guard: while the flag is set, for example during OnDropNode, a
			// notification is ignored and returns false instead of rebuilding the children.
			if(!IsUpdating())
			{
				SetIsUpdating(true);
				FillProperties();
				SetIsUpdating(false);
				return true;
			}
			return false;
		}
		
		public ParticleDescriptor Descriptor {get;set;}

		public override string NodeType()
		{
			return "CParticleSampler";
		}
		
		public override string NodeName()
		{
			return "Samplers";
		}

		public override void FillProperties()
		{
			List<AbstractNode> currentSamplers = new List<AbstractNode>();
			
			// Snapshots the old child nodes before clearing, so they can be disposed only after
			// the replacement nodes are in place.
			List<AbstractNode> samplers =  Childs.ToList();
			Childs.Clear();
			
			base.FillProperties();
			if (Descriptor.Samplers != null)
			{
				foreach (dynamic sampler in Descriptor.Samplers.Value)
				{
					HHBaseObject samplerObj = sampler.BaseObject;
					// A link that resolves to no object still gets a plain node, so the child list
					// keeps one entry per array slot.
					if(samplerObj == null)
					{
						ParticleNode samplerNode = new ParticleNode(m_Editor, this, samplerObj);
						currentSamplers.Add(samplerNode);
						continue;
					}
					ParticleSampler newSampler;
					// Chooses the node class by exact handler-name match; any unlisted handler
					// falls back to the generic ParticleSampler node.
					if(samplerObj.HandlerName == "CParticleSamplerCurve")
					{
						ParticleSamplerCurve samplerNode = new ParticleSamplerCurve(this.Descriptor.Parent.m_Editor, this, this.Descriptor.Samplers, samplerObj);
						newSampler = samplerNode;
					}
					else if(samplerObj.HandlerName == "CParticleSamplerDoubleCurve")
					{
						ParticleSamplerDoubleCurve samplerNode = new ParticleSamplerDoubleCurve(this.Descriptor.Parent.m_Editor, this, this.Descriptor.Samplers, samplerObj);
						newSampler = samplerNode;
					}
					else if(samplerObj.HandlerName == "CParticleSamplerTexture")
					{
						ParticleSamplerImage samplerNode = new ParticleSamplerImage(this.Descriptor.Parent.m_Editor, this, this.Descriptor.Samplers, samplerObj);
						newSampler = samplerNode;
					}
					else if(samplerObj.HandlerName == "CParticleSamplerShape")
					{
						ParticleSamplerShape samplerNode = new ParticleSamplerShape(this.Descriptor.Parent.m_Editor, this, this.Descriptor.Samplers, samplerObj);
						newSampler = samplerNode;
					}
					else if(samplerObj.HandlerName == "CParticleSamplerProceduralTurbulence")
					{
						ParticleSamplerTurbulence samplerNode = new ParticleSamplerTurbulence(this.Descriptor.Parent.m_Editor, this, this.Descriptor.Samplers, samplerObj);
						newSampler = samplerNode;
					}
					else if(samplerObj.HandlerName == "CParticleSamplerAnimTrack")
					{
						ParticleSamplerAnimTrack samplerNode = new ParticleSamplerAnimTrack(this.Descriptor.Parent.m_Editor, this, this.Descriptor.Samplers, samplerObj);
						newSampler = samplerNode;
					}
					else if(samplerObj.HandlerName == "CParticleSamplerSpectrum")
					{
						ParticleSamplerSpectrum samplerNode = new ParticleSamplerSpectrum(this.Descriptor.Parent.m_Editor, this, this.Descriptor.Samplers, samplerObj);
						newSampler = samplerNode;
					}
					else
					{
						ParticleSampler samplerNode = new ParticleSampler(this.Descriptor.Parent.m_Editor, this, this.Descriptor.Samplers, samplerObj);
						newSampler = samplerNode;
					}
					// Each specialised node fills its own properties before it is added, so its
					// subtree exists by the time it appears under this list.
					newSampler.FillProperties();
					currentSamplers.Add(newSampler);
				}
			}
			// New children are added before the old ones are disposed and their subtrees released.
			currentSamplers.ForEach(c => Childs.Add(c));
			foreach(AbstractNode samplerOld in samplers)
			{
				if (samplerOld != null)
				{
					samplerOld.Dispose();
					samplerOld.DisposeNodes();
				}
			}
			m_ComEditor.IsDirty = true;
		}

		private void OnNewSampler(HHBaseObjectHandler handler)
		{
			CreateSamplerAction.Execute(this.m_Editor.ToolLayers.m_ParticleEffect.BaseObject, this.Descriptor.Samplers, handler);
		}

		public bool CanPasteLayer
		{
			get
			{
				string Text = System.Windows.Clipboard.GetText();
				// True when the clipboard text contains "CShapeDescriptor" anywhere, without
				// parsing it.
				if(Text.IndexOf("CShapeDescriptor") >= 0)
				{
					return true;
				}
				return false;
			}
		}

		public void InsertParticleSampler(HHBaseObject newSampler, int index)
		{
			if(Descriptor.Samplers == null)
			{
				HHBaseObjectArrayLink newArray = new HHBaseObjectArrayLink();
				// A freshly created array holds only this link, so the rename below must target
				// slot 0.
				index = 0;
				newArray.Add(new HHBaseObjectLink(newSampler.FullName));
				Descriptor.Descriptor["Samplers"].Value = newArray;
			}
			else
			{
				HHBaseObjectArrayLink oldArray = Descriptor.Descriptor["Samplers"].Value as HHBaseObjectArrayLink;
				// An out-of-range index appends instead of inserting, and index is moved to the
				// new last slot. Example: with 3 entries and index 5, the link is added and index
				// becomes 3.
				if(index > oldArray.Count || index < 0)
				{
					index = oldArray.Count;
					oldArray.Add(new HHBaseObjectLink(newSampler.FullName));
				}
				else
				{
					oldArray.Insert(index, new HHBaseObjectLink(newSampler.FullName));
				}
				// The edited list is written back through the field's Value setter as a new
				// HHBaseObjectArrayLink rather than only mutated in place.
				Descriptor.Descriptor["Samplers"].Value = new HHBaseObjectArrayLink(oldArray);
			}

			HHBaseObjectArrayLink tmpArray = Descriptor.Descriptor["Samplers"].Value as HHBaseObjectArrayLink;
			// Reads the array back and gives the inserted sampler a generated SamplerName based on
			// the effect, the existing samplers and the handler name.
			tmpArray[index].BaseObject["SamplerName"].Value = ParticleDescriptor.GenerateNewSamplerName(this.m_Editor.ToolLayers.m_ParticleEffect.BaseObject, Descriptor.Samplers, newSampler.HandlerName);
		}

		public override void OnPaste(int index)
		{
			using (new Scope())
			{
				HHBaseObjectFile currFile = BaseObject.File;
				// Groups every insertion from this paste under one "Paste Node" transaction, which
				// is ended after the loop.
				currFile.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Paste Node", null);

				var pasteText = Clipboard.GetText();
				List<HHBaseObject> mergedFile = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(currFile, pasteText);

				foreach (HHBaseObject pastedObj in mergedFile) {
					// Only samplers that no other pasted object references are inserted, so
					// samplers owned by other pasted objects stay where they are. Each is inserted
					// at the same index, so pasting A then B at index 1 leaves B at 1 and A at 2.
					if (pastedObj.IsTypeOf ("CParticleSampler") && pastedObj.ReferencingObjects.Count == 0)
					{
						InsertParticleSampler(pastedObj, index);
					}
				}

				currFile.ActionManager.InvokeEndLastTransaction();
			}
		}

		public override Panel RefreshProperties()
		{
			this.m_Editor.ToolFields.SetCurrentFields(Descriptor.Descriptor);
			return this.m_Editor.ToolFields;
		}

		public override bool DetachNode(AbstractNode nodeToDetach)
		{
			if(Descriptor.Samplers == null || Descriptor.Descriptor == null)
				return false;

			HHBaseObject draggedObject = nodeToDetach.BaseObject;
			
			var array = Descriptor.Descriptor["Samplers"].Value as HHBaseObjectArrayLink;
			// Removes every link to the dragged object, so duplicate entries all go.
			array.RemoveAll(l => l.BaseObject == draggedObject);
			Descriptor.Descriptor["Samplers"].Value = new HHBaseObjectArrayLink(array);
			
			return true;
		}
		
		public override bool OnDropNode(AbstractNode draggedNode, int index)
		{
			if(Descriptor.Descriptor == null)
				return false;
			
			// Suppresses UpdateLayout rebuilds while the array is detached and re-inserted.
			SetIsUpdating( true );
			ParticleSampler samplerNode = draggedNode as ParticleSampler;
			ParticleShapeDescriptor shapeNode = draggedNode as ParticleShapeDescriptor;
			if(shapeNode != null)
			{
				// A sub-shape is moved out only when its parent shape sampler has more than one
				// child. Otherwise the drop is refused and the flag is cleared.
				if(shapeNode.ParentNode is ParticleSamplerShape && shapeNode.ParentNode.Childs.Count > 1)
				{
                    BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drop Node :" + BaseObject.Name, null);
                    NewSamplerCommand.Execute(HHBaseObjectManager.BaseObjectHandlers["CParticleSamplerShape"]);
                    // The move runs later on the UI thread. It treats the last Samplers entry as
                    // the sampler just created, unlinks the shape from the old collection's
                    // SubShapes, and makes it the new sampler's Shape.
                    DispatcherHelper.UIThread.BeginInvoke(new Action<ParticleSamplersList, ParticleShapeDescriptor>(delegate(ParticleSamplersList samplerListBis, ParticleShapeDescriptor shapeBis)
                    {
                        List<HHBaseObjectLink> arrayBis = samplerListBis.Descriptor.Samplers.Value;
                        var samplerBis = arrayBis.Last();
                        var shapeCollec = shapeBis.ParentNode.BaseObject["Shape"].Value;
                        List<HHBaseObjectLink> subShapesCollec = shapeCollec.BaseObject["SubShapes"].Value as List<HHBaseObjectLink>;
                        subShapesCollec.RemoveAll(l => l.BaseObject == shapeBis.BaseObject);
                        shapeCollec.BaseObject["SubShapes"].Value = subShapesCollec;
                        samplerBis.BaseObject["Shape"].Value = new HHBaseObjectLink(shapeBis.BaseObject.FullName);
                    }), this, shapeNode);

                BaseObject.File.ActionManager.InvokeEndLastTransaction();
				}
				else
				{
					SetIsUpdating( false );
					return false;
				}
			}
			using(new Scope())
			{
			if(samplerNode != null)
			{	

				HHBaseObject targetObject = samplerNode.BaseObject;
				targetObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drop Node :" + draggedNode.Name, null);

                // Detaching first shortens the source array, so index refers to positions after
                // removal. Example: [A,B,C] with A dropped at 2 becomes [B,C], then Insert(2)
                // gives [B,C,A].
                draggedNode.ParentNode.DetachNode(draggedNode);
			
				if(Descriptor.Samplers == null)
				{
					HHBaseObjectArrayLink newArray = new HHBaseObjectArrayLink();
					newArray.Add(new HHBaseObjectLink(targetObject.FullName));
					Descriptor.Descriptor["Samplers"].Value = newArray;
				}
				else
				{
					HHBaseObjectArrayLink oldArray = Descriptor.Descriptor["Samplers"].Value as HHBaseObjectArrayLink;
						// Only an index past the end appends; any other value is passed to Insert.
						if(index > oldArray.Count)
						{
							oldArray.Add(new HHBaseObjectLink(targetObject.FullName));
						}
						else
						{
							oldArray.Insert(index, new HHBaseObjectLink(targetObject.FullName));
						}
						Descriptor.Descriptor["Samplers"].Value = new HHBaseObjectArrayLink(oldArray);
				}
				
				
				targetObject.File.ActionManager.InvokeEndLastTransaction();
				SetIsUpdating( false );
				return true;
			}
			}
			// Reached when the dragged node is not a ParticleSampler, including after a shape move
			// has been queued above.
			SetIsUpdating( false );
			return false;
		}
		
				
		public override bool IsContentBrowserNodeCompatible(ContentBrowserItem item)
		{
			// Accepts the same three resource types that DropContentBrowserItem dispatches on.
			return ((item.ResourceTypeID == EResourceType.Mesh) || 
				(item.ResourceTypeID == EResourceType.Texture) ||
				(item.ResourceTypeID == EResourceType.Animation));
		}

		public static bool OnDropMesh(ParticleEditor_Treeview treeView, ContentBrowserItem item, HHBaseObjectField samplerList)
		{
			string draggedFileName = item.VirtualPath;
			List<string> itemNames = EditorBackend.GetMeshSubNames(draggedFileName);

			var file = samplerList.ParentObject.File;
			file.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drop " + item.FullKey, null);

			// A mesh with exactly one sub-name gets a single shape sampler pointing at it. Zero or
			// several sub-names produce a raw shape collection instead.
			if (itemNames.Count == 1)
			{				
				CreateSamplerAction.Execute(treeView.m_ParticleEffect.BaseObject, samplerList, HHBaseObjectManager.BaseObjectHandlers["CParticleSamplerShape"]);

				HHBaseObjectArrayLink samplerArray = samplerList.Value;
				// The sampler CreateSamplerAction just made is taken to be the last entry of the
				// array; its Shape link is then configured with the mesh path, ShapeType and first
				// sub-name.
				HHBaseObjectLink targetObject = samplerArray.Last();
				HHBaseObjectLink shapeCollection = targetObject.BaseObject["Shape"].Value;
				shapeCollection.BaseObject["MeshResource"].Value = draggedFileName;
				shapeCollection.BaseObject["ShapeType"].Value = 7;
				shapeCollection.BaseObject["CustomName"].Value = itemNames[0];
			}
			else
			{
				CreateSamplerAction.CreateRawSamplerShapeCollection(treeView.m_ParticleEffect.BaseObject, samplerList, HHBaseObjectManager.BaseObjectHandlers["CParticleSamplerShape"]);

				HHBaseObjectArrayLink samplerArray = samplerList.Value;
				HHBaseObject targetObject = samplerArray.Last().BaseObject;
				HHBaseObject shapeCollection = targetObject["Shape"].Value.BaseObject;
				// SamplingHeuristic is set on the new collection before every sub-mesh name is
				// added to it.
				shapeCollection["SamplingHeuristic"].Value = 2;
				ParticleEditor_Treeview.AddMeshInShapeCollection(shapeCollection, draggedFileName, itemNames);
			}

			file.ActionManager.InvokeEndLastTransaction();
			return true;
        }

        public static bool OnDropTexture(ParticleEditor_Treeview treeView, ContentBrowserItem item, HHBaseObjectField samplerList)
        {
            var file = samplerList.ParentObject.File;
            string draggedFileName = item.VirtualPath;

            file.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drop " + item.FullKey, null);
            // Creates a texture sampler, then sets TextureResource on the last entry of the array
            // to the dragged virtual path, all inside one drop transaction.
            CreateSamplerAction.Execute(treeView.m_ParticleEffect.BaseObject, samplerList, HHBaseObjectManager.BaseObjectHandlers["CParticleSamplerTexture"]);
            var samplerArray = samplerList.Value as HHBaseObjectArrayLink;
            var samplerImage = samplerArray.Last();
            samplerImage.BaseObject["TextureResource"].Value = draggedFileName;
            file.ActionManager.InvokeEndLastTransaction();

            return true;
        }

        public static bool OnDropAnimation(ParticleEditor_Treeview treeView, ContentBrowserItem item, HHBaseObjectField samplerList)
        {
            var file = samplerList.ParentObject.File;

            file.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drop " + item.FullKey, null);
            // Same pattern as the texture drop, but creates an anim-track sampler and sets its
            // AnimResource.
            CreateSamplerAction.Execute(treeView.m_ParticleEffect.BaseObject, samplerList, HHBaseObjectManager.BaseObjectHandlers["CParticleSamplerAnimTrack"]);
            var samplerArray = samplerList.Value as HHBaseObjectArrayLink;
            var samplerImage = samplerArray.Last();
            samplerImage.BaseObject["AnimResource"].Value = item.VirtualPath;
            file.ActionManager.InvokeEndLastTransaction();
            
            return true;
        }

        public override bool DropContentBrowserItem(ContentBrowserItem item, ParticleEditor_Treeview treeView)
		{
			// Any other resource type is rejected by returning false.
			if (item.ResourceTypeID == EResourceType.Mesh)
				return OnDropMesh(treeView, item, Descriptor.Samplers);
			else if (item.ResourceTypeID == EResourceType.Texture)
				return OnDropTexture(treeView, item, Descriptor.Samplers);
			else if (item.ResourceTypeID == EResourceType.Animation)
				return OnDropAnimation(treeView, item, Descriptor.Samplers);
			return false;
		}
	}
}
