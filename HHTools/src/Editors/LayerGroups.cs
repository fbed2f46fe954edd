/*
 * Shows an object's "LayerGroups" list field as a tree of child nodes: folders, sound layers,
 * decal layers, particle layers, and plain nodes for unresolved links. The children are rebuilt
 * whenever that field notifies a change. The node's expanded state is kept in the native editor's
 * "IsLayerGroupsExpanded" field, not locally. Editing commands, drag-and-drop, paste and
 * folder-type cycling change the list by reading the field, editing the list and assigning it
 * back. Most of them open a global transaction on the file's ActionManager first and end it
 * afterwards, so each edit is one undoable step.
 */
using HHTools.Data;
using HHTools.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace HHTools.Editors
{
	public class LayerGroups : ParticleNode
	{
		public ParticleEffect ParticleEffect;

		public DelegateCommand DeleteFolderCommand { get; set; }
		public DelegateCommand NewLayerCommand { get; set; }
		public DelegateCommand NewSoundCommand { get; set; }
        public DelegateCommand NewDecalCommand { get; set; }
        public DelegateCommand NewFolderCommand { get; set; }
		public DelegateCommand CycleFolderTypeCommand { get; set; }
		/// <summary>
		/// Stores the effect, creates the commands and picks the starting point of the folder-type
		/// cycle from the handler name. Any handler name other than the sequential or random ones,
		/// null included, starts the cycle at "CActionFactoryWithChilds".
		/// </summary>
		public LayerGroups(ParticleEditor b, ParticleNode parent, ParticleEffect ps, HHBaseObject l) : base(b, parent, l)
		{
			ParticleEffect = ps;
			DeleteFolderCommand = new DelegateCommand(OnDeleteFolder);
			NewLayerCommand = new DelegateCommand(OnNewLayer);
			NewFolderCommand = new DelegateCommand(OnNewFolder);
			NewSoundCommand = new DelegateCommand(OnNewSound);
			NewDecalCommand = new DelegateCommand(OnNewDecal);
			CycleFolderTypeCommand = new DelegateCommand(OnCycleFolderType);
			if (BaseObject.HandlerName == "CActionFactoryWithSequentialChilds")
			{
				CycleFolderTypeString = "CActionFactoryWithSequentialChilds";
			}
			else if (BaseObject.HandlerName == "CActionFactoryWithRandomChilds")
			{
				CycleFolderTypeString = "CActionFactoryWithRandomChilds";
			}
			else
			{
				CycleFolderTypeString = "CActionFactoryWithChilds";
			}
			// Both subscriptions are removed in OnDispose, so the two must stay paired.
			BaseObject["LayerGroups"].Notifiers += UpdateLayout;
		    m_Editor.NativeEditor["IsLayerGroupsExpanded"].Notifiers += OnLayerGroupExpandedChanged;
		    OverrideMinification = true;
            HookExpandedStateOnBaseObjectMinificationMode = false;
        }

		/// <summary>
		/// Invoked when native editor's IsLayerGroupsExpanded was changed.
		/// There's no need to notify native editor back of the change.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
	    private bool OnLayerGroupExpandedChanged(object value)
	    {
	        // Raises the IsExpanded change before OnExpandedChanged. The value is cast straight to
	        // bool, so a non-bool value throws InvalidCastException.
	        OnPropertyChanged("IsExpanded");
	        OnExpandedChanged((bool)value);
            return true;
        }

	    public override void SetExpanded(bool val)
	    {
            // _IsExpanded is stored even when the native editor exists, because GetExpanded falls
            // back to it when there is none.
            _IsExpanded = val;
            if(m_Editor.NativeEditor != null)
                m_Editor.NativeEditor["IsLayerGroupsExpanded"].Value = val;
        }

	    public override bool GetExpanded()
	    {
            // As LayerGroups are a part of effects definition they should be contained within an effect. So NativeEditor should be always present.
            // This leaves this line here for debugging purporses.
	        if (m_Editor.NativeEditor != null)
	            return m_Editor.NativeEditor["IsLayerGroupsExpanded"].Value;
	        // Reached only without a native editor; otherwise the native field wins over the local
	        // copy.
	        return _IsExpanded;
	    }
        
		public override void OnDispose()
		{
			// Undoes the two subscriptions made in the constructor before base disposal.
			m_Editor.NativeEditor["IsLayerGroupsExpanded"].Notifiers -= OnLayerGroupExpandedChanged;
            BaseObject["LayerGroups"].Notifiers -= UpdateLayout;
            base.OnDispose();
		}

		public bool UpdateLayout(object o)
		{
			// Re-entrancy guard: while the updating flag is set, for example during OnNewLayer, a
			// notification returns false and does not rebuild the children.
			if(!IsUpdating())
			{ 
			    SetIsUpdating(true);
                FillProperties();
				SetIsUpdating(false);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds one node per link, in list order, and replaces all children at once. The type
		/// checks run in a fixed order: "CActionFactoryWithChilds" gives a folder, then sound, then
		/// decal, and anything else gives a particle layer. A link whose BaseObject is null becomes
		/// a bare ParticleNode.
		/// </summary>
		public override void FillProperties()
		{
			List<AbstractNode> obj = new List<AbstractNode>();
			foreach (var l in BaseObject["LayerGroups"].Value)
			{
				ParticleNode newNode;
				if (l.BaseObject != null)
				{
					if (l.BaseObject.IsTypeOf("CActionFactoryWithChilds"))
					{
						ParticleFolder p = new ParticleFolder(m_Editor, this, ParticleEffect, l.BaseObject);
						p.FillProperties();
						newNode = p;
					}
					else if (l.BaseObject.IsTypeOf("CActionFactorySound"))
					{
						SoundLayer p = new SoundLayer(m_Editor, this, ParticleEffect, l.BaseObject);
						p.FillProperties();
						newNode = p;
					}
                    else if (l.BaseObject.IsTypeOf("CActionFactoryDecalSpawner"))
                    {
                        DecalLayer p = new DecalLayer(m_Editor, this, ParticleEffect, l.BaseObject);
                        p.FillProperties();
                        newNode = p;
                    }
                    else
					{
						ParticleLayer p = new ParticleLayer(m_Editor, this, ParticleEffect, l.BaseObject);
						p.FillProperties();
						newNode = p;
					}
				}
				else
				{
					newNode = new ParticleNode(m_Editor, this, l.BaseObject);
				}
				obj.Add(newNode);
			}
			ReplaceChilds(obj);
		}

		public string FolderIcon
		{
			get
			{
				// Derived from IsExpanded, so it follows the native editor's expanded flag.
				return IsExpanded ? "FolderOpen" : "FolderClosed";
			}
		}

		public string CycleFolderTypeString { get; set; }

		public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
		{
			// Rejects every candidate, whatever nd is; the sibling check below does the same.
			return false;
		}

		public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
		{
			return false;
		}
		/// <summary>
		/// Removes every link to the detached node's object, duplicates included, then stores the
		/// edited list back as a new array link. No transaction is opened here, so callers such as
		/// OnDropNode and OnCycleFolderType run it inside theirs.
		/// </summary>
		public override bool DetachNode(AbstractNode nodeToDetach)
		{
			HHBaseObject draggedObject = nodeToDetach.BaseObject;

			string layerGroup = "LayerGroups";
			HHBaseObjectArrayLink childs = BaseObject[layerGroup].Value as HHBaseObjectArrayLink;
			childs.RemoveAll((l) => l.BaseObject == draggedObject);
			BaseObject[layerGroup].Value = new HHBaseObjectArrayLink(childs);
			return true;
		}

		public override bool OnDropNode(AbstractNode draggedNode, int index)
		{

			// Only folder, particle, sound and decal nodes are accepted; any other node returns
			// false without opening a transaction.
			if (draggedNode is ParticleFolder || draggedNode is ParticleLayer || draggedNode is SoundLayer || draggedNode is DecalLayer)
			{
				HHBaseObject draggedObject = draggedNode.BaseObject;

				// The transaction is opened before the detach from the old parent, so removal and
				// insertion undo as one step.
				draggedObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drag&dropped node " + draggedObject.Name);
				draggedNode.ParentNode.DetachNode(draggedNode);

				string layerGroup = "LayerGroups";
				HHBaseObjectArrayLink childs = BaseObject[layerGroup].Value as HHBaseObjectArrayLink;
				// Clears any link to the same object that is still here, so the object ends up
				// listed once. The index then counts positions after that removal.
				childs.RemoveAll((l) => l.BaseObject == draggedObject);
				// An out-of-range index appends: with 3 remaining links, index -1 or 3 adds at the
				// end, while index 1 inserts before the current second link.
				if (index < 0 || index >= childs.Count)
					childs.Add(new HHBaseObjectLink(draggedObject.FullName));
				else
					childs.Insert(index, new HHBaseObjectLink(draggedObject.FullName));
				BaseObject[layerGroup].Value = new HHBaseObjectArrayLink(childs);
				draggedObject.File.ActionManager.InvokeEndLastTransaction();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Base name handed to FindNextPasteName for the pasted root object.
		/// </summary>
		public static string PasteName = "Layer_1";

		public override string NodeName()
		{
			return BaseObject.Name;
		}

		public override void OnPaste(int index)
		{
			// Pastes into this node's own "LayerGroups" field.
			PasteLayers(this, "LayerGroups", index);
		}

		/// <summary>
		/// Pastes the clipboard's layer or folder into the target's list field: the effect's
		/// "LayerGroups" or a folder's "ChildList".
		/// </summary>
		public static void PasteLayers(AbstractNode target, string layerGroup, int index)
		{
			HHBaseObjectFile file = target.BaseObject.File;
			HHBaseObject node = target.BaseObject;

			HHBaseObjectField layerGroupField = node[layerGroup];

			int countBefore = layerGroupField.Value.Count;

			// The transaction is opened before the Scope and ended after it is disposed, so
			// everything the merge creates or deletes is one undo step.
			file.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Pasted layerGroup from clipboard content");

			using (var s = new Scope())
			{
				//heavy operations below
				//create a merge file
                string xml = System.Windows.Clipboard.GetText();
                // Merges the clipboard text into the file and returns the objects it created, in
                // the order the loop below inspects them.
                List<HHBaseObject> createdElementWaitingListCopy = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(file, xml);

				//try to find name for child paste
				string newName = AbstractNode.FindNextPasteName(file, PasteName, target);


				HHBaseObject targetObject = null;

				HHBaseObject firstCActionFactory = null;//empty
				HHBaseObject firstFolder = null;//childs
				HHBaseObject firstLayer = null;//spawner particles
				bool isHandled = false;
				foreach (HHBaseObject targetObj in createdElementWaitingListCopy)
				{
					if (targetObj.IsTypeOf("CActionFactory"))
					{
						var p = targetObj;
						// An action factory that nothing references is the root of the pasted
						// tree: it takes the new paste name and is chosen directly. A later
						// unreferenced root can still replace it.
						if (p.ReferencingObjects.Count == 0)
						{
							p.Name = newName;
							targetObject = p;
							isHandled = true;
						}
						else if (p.IsTypeOf("CActionFactoryWithChilds") ||
								 p.IsTypeOf("CActionFactoryWithSequentialChilds") ||
								 p.IsTypeOf("CActionFactoryWithRandomChilds"))
						{
							// Referenced folders are only remembered, the first one in list order,
							// as a fallback target.
							if (firstFolder == null)
							{
								firstFolder = p;                                
							}
                            if (p.IsAutoBuiltName)
                            {
                                string nameProposal = AbstractNode.FindNextPasteName(file, "Folder_1", target);
                                // Automated name generator would come up with same name - we have to use something else based on input name
                                if (nameProposal == newName)
                                    nameProposal = AbstractNode.FindNextPasteName(file, newName, target);
                            }
						}
						else
						{
							// Other referenced action factories are remembered the same way.
							// Auto-named ones are renamed to the next free "Layer_" name.
							if (firstCActionFactory == null)
							{
								firstCActionFactory = p;
							}
						    if (p.IsAutoBuiltName)
						    {
						        string nameProposal = AbstractNode.FindNextPasteName(file, "Layer_1", target);
						        p.Name = nameProposal;
						    }

						}
					}
					else if (targetObj.IsTypeOf("CParticleEvolver_Spawner"))
					{
						var patricleEvolverSpawner = targetObj;
						// An unreferenced particle spawner with a descriptor is replaced by a new
						// particle spawner factory named with the paste name and linked to the
						// same descriptor asset. The original spawner is deleted.
						if (patricleEvolverSpawner.ReferencingObjects.Count == 0)
						{
							HHBaseObjectLink desc = patricleEvolverSpawner["Descriptor"].Value;

							HHBaseObject particleAssetLink = desc.BaseObject;
							//target is a new particle style:
							if (particleAssetLink != null)
							{
								//remove created particle evolver, we don't care
								patricleEvolverSpawner.Delete();
								//not referenced, create and add to package
								HHBaseObject newParticleStyle = AsyncBaseObjectResult.WaitingNewBaseObject(file,
																								  "CActionFactoryParticleSpawnerBase",
																								  newName,
																								  new Point(0, 0));
								newParticleStyle["Descriptor"].Value = new HHBaseObjectLink(particleAssetLink.FullName);
								targetObject = newParticleStyle;
								isHandled = true;
							}
							else
							{
								//Sprite/sound spawner (so no descriptor). Let it be a "standard" folder with one child. 
								isHandled = false;
								// A spawner without a descriptor stops the loop and clears
								// isHandled, even if an earlier object was chosen, so the fallback
								// below decides.
								break;
							}
						}
						else if (firstLayer == null)
						{
							firstLayer = patricleEvolverSpawner;
						}
					}
				}

				// Fallback priority: the first folder, then the first other action factory, then
				// the first referenced spawner.
				if (!isHandled)
				{
					//now choose one possible target object
					if (firstFolder != null)
					{
						targetObject = firstFolder;
						isHandled = true;
					}
					else if (firstCActionFactory != null)
					{
						targetObject = firstCActionFactory;
						isHandled = true;
					}
					else if (firstLayer != null)
					{
						targetObject = firstLayer;
						isHandled = true;
					}
				}
				// When nothing usable was found, every merged object is deleted, so the file keeps
				// none of the clipboard content. Otherwise the chosen object is inserted at the
				// index.
				if (!isHandled)
				{
					createdElementWaitingListCopy.ForEach(b => b.Delete());
				}
				else
					AbstractNode.InsertParticleNode(node, targetObject, layerGroup, index);
			}

			file.ActionManager.InvokeEndLastTransaction();
		}


		private void OnDeleteFolder()
		{

		}

		private void OnNewLayer()
		{
			// The updating flag stays set for the whole CreateLayerAction call, so UpdateLayout
			// returns false for any notification it raises.
			SetIsUpdating(true);
            CreateLayerAction.Execute(this.BaseObject, "LayerGroups");
			SetIsUpdating(false);
		}

		private void OnNewFolder()
		{
			using (var s = new Scope())
			{
				HHBaseObject lg = BaseObject;
				HHBaseObjectFile file = BaseObject.File;
				// The name is chosen before the transaction opens so it can appear in the
				// transaction's description.
				string n = Tools.GetNextNumberedObjectName(file, "Folder_");
				BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("NewFolder", "Created " + n);

				HHBaseObject newFolder = AsyncBaseObjectResult.WaitingNewBaseObject(file,
																					"CActionFactoryWithChilds",
																					n,
																					new Point(0, 0));


				HHBaseObjectField layerGroupField = lg["LayerGroups"];
				var layerGroup = layerGroupField.Value;
				// The new folder is always appended at the end of the list; the write-back to the
				// field is what the LayerGroups notifier observes.
				layerGroup.Add(new HHBaseObjectLink(newFolder.FullName));
				layerGroupField.Value = layerGroup;
				BaseObject.File.ActionManager.InvokeEndLastTransaction();
			}
		}

		private void OnNewSound()
		{
			using (var s = new Scope())
			{
				HHBaseObject lg = BaseObject;
				HHBaseObjectFile file = BaseObject.File;
				// Same sequence as OnNewFolder, with a sound factory and the "SoundLayer_" prefix.
				string n = Tools.GetNextNumberedObjectName(file, "SoundLayer_");
				BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("NewSound", "Created " + n);

				HHBaseObjectField layerGroupField = lg["LayerGroups"];
				HHBaseObject newSoundLayer = AsyncBaseObjectResult.WaitingNewBaseObject(file,
																					 "CActionFactorySound",
																					 n,
																					new Point(0, 0));


				var layerGroup = layerGroupField.Value;
				layerGroup.Add(new HHBaseObjectLink(newSoundLayer.FullName));
				layerGroupField.Value = layerGroup;
				BaseObject.File.ActionManager.InvokeEndLastTransaction();
			}
		}

        private void OnNewDecal()
        {
            using (var s = new Scope())
            {
                HHBaseObject lg = BaseObject;
                HHBaseObjectFile file = BaseObject.File;
                // Same sequence as OnNewFolder, with a decal spawner and the "DecalLayer_" prefix.
                string n = Tools.GetNextNumberedObjectName(file, "DecalLayer_");
                BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("NewDecal", "Created " + n);

                HHBaseObjectField layerGroupField = lg["LayerGroups"];
                HHBaseObject newDecal = AsyncBaseObjectResult.WaitingNewBaseObject(file,
                                                                                     "CActionFactoryDecalSpawner",
                                                                                     n,
                                                                                    new Point(0, 0));


                var layerGroup = layerGroupField.Value;
                layerGroup.Add(new HHBaseObjectLink(newDecal.FullName));
                layerGroupField.Value = layerGroup;
                BaseObject.File.ActionManager.InvokeEndLastTransaction();
            }
        }
        
		/// <summary>
		/// Cycles plain → sequential → random → plain, and any other value goes back to plain. For
		/// example, "CActionFactoryWithSequentialChilds" becomes "CActionFactoryWithRandomChilds".
		/// </summary>
		private void OnCycleFolderType()
		{
			//in order to switch between these classes, rebuild everything:
			if (CycleFolderTypeString == "CActionFactoryWithChilds")
			{
				CycleFolderTypeString = "CActionFactoryWithSequentialChilds";
			}
			else if (CycleFolderTypeString == "CActionFactoryWithSequentialChilds")
			{
				CycleFolderTypeString = "CActionFactoryWithRandomChilds";
			}
			else
			{
				CycleFolderTypeString = "CActionFactoryWithChilds";
			}

			// The new label is announced before the object is rebuilt.
			OnPropertyChanged("CycleFolderTypeString");


			using (var s = new Scope())
			{
				BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("SetCycleType", "Changed " + BaseObject.Name + " folder's cycle type to " + CycleFolderTypeString);

				HHBaseObject oldFolder = BaseObject;
				HHBaseObjectFile file = BaseObject.File;

				// The list value is read from the old object so the new one receives the same
				// children.
				var val = oldFolder["LayerGroups"].Value;

				HHBaseObject newFolder;

				if (CycleFolderTypeString == "CActionFactoryWithChilds")
				{
					newFolder = AsyncBaseObjectResult.WaitingNewBaseObject(file,
					                                                       "CActionFactoryWithChilds",
					                                                       null,
					                                                       new Point(0, 0));
				}
				else if (CycleFolderTypeString == "CActionFactoryWithSequentialChilds")
				{
					newFolder = AsyncBaseObjectResult.WaitingNewBaseObject(file,
					                                                       "CActionFactoryWithSequentialChilds",
					                                                       null,
					                                                       new Point(0, 0));
				}
				else
				{
					newFolder = AsyncBaseObjectResult.WaitingNewBaseObject(file,
					                                                       "CActionFactoryWithRandomChilds",
					                                                       null,
					                                                       new Point(0, 0));
				}
				newFolder["LayerGroups"].Value = val;


				// The position is recorded before the detach so the rebuilt folder can be dropped
				// back at the same place.
				int index = this.ParentNode.Childs.IndexOf(this);
				ParentNode.DetachNode(this);

				// The name is read before the old object is deleted and given to the new one only
				// afterwards, so the two objects never carry the same name at once.
				string name = BaseObject.Name;
				oldFolder.Delete();
				newFolder.Name = name;

				// This node is reused: it takes the new object and is then re-dropped into its
				// parent at the recorded index.
				BaseObject = newFolder;
				ParentNode.OnDropNode(this, index);

				BaseObject.File.ActionManager.InvokeEndLastTransaction();
			}
		}
	}
}
