/*
 * Presents a particle effect resource as a node in the particle editor tree and builds its child
 * nodes from fields of the wrapped object. The "OnSpawn" field is central: changing it triggers a
 * full rebuild through UpdateLayout. Dropping a folder or layer node on this node makes the
 * dropped object the new spawner. FillProperties makes sure the spawner sits inside a
 * child-holding action factory and shows it as a preview folder. Private helpers and properties
 * read the spatial layer list, the attribute list and the spawner from their link fields, creating
 * and linking the object when it is missing.
 */
using System;
using HHResources = HHTools;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace HHTools.Editors
{
	public class ParticleEffect : ParticleNode
	{
		public LayerGroups LayerGroups
		{
			get;set;
		}

		public Attributes Attributes
		{
			get;set;
		}

		public SpatialLayers SpatialLayers
		{
			get;set;
		}

		public override string NodeType() { return @"CParticleEffect"; }
		public override string NodeName() { return @"Resource"; }

		protected override Brush GetDefaultBackgroundColor() { return new BrushConverter().ConvertFromString("#FFEFEFEF") as Brush; }

		public ParticleEffect(ParticleEditor ed, ParticleNode parent, HHResources.HHBaseObject l)
			: base(ed, parent, l)
		{
			// Handle On spawn modification
			var onSpawn = BaseObject["OnSpawn"];
			// Any change to the OnSpawn link rebuilds this node's children; OnDispose removes the
			// same handler, so the two must stay paired.
			onSpawn.Notifiers += UpdateLayout;
		}

		public override void OnDispose()
		{
			var onSpawn = BaseObject["OnSpawn"];
			onSpawn.Notifiers -= UpdateLayout;
			base.OnDispose();
		}

		public override void GoToWiki()
		{
			Process.Start(new ProcessStartInfo(@"http://wiki.fxeditor.example/index.php/CParticleEffect") { UseShellExecute = true });
		}

		public override bool OnDropNode(AbstractNode draggedNode, int index)
		{
			if (draggedNode is ParticleFolder || draggedNode is ParticleLayer || draggedNode is SoundLayer || draggedNode is DecalLayer)
			{
				var draggedHHBaseObject = draggedNode.BaseObject;

				draggedHHBaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction(@"Drop", @"Drag&dropped node " + draggedHHBaseObject.Name, null);
				draggedNode.ParentNode.DetachNode(draggedNode);

				// The previous spawner object is deleted outright, not just unlinked, before
				// OnSpawn is pointed at the dropped node's object by its full name.
				var comSpawner = BaseObject["OnSpawn"].Value as HHResources.HHBaseObjectLink;
				if(comSpawner != null && comSpawner.BaseObject != null)
				{
					comSpawner.BaseObject.Delete();
				}

				BaseObject["OnSpawn"].Value = new HHResources.HHBaseObjectLink(draggedHHBaseObject.FullName);
				draggedHHBaseObject.File.ActionManager.InvokeEndLastTransaction();

				return true;
			}

			// Any other node type is refused and nothing is changed.
			return false;
		}

		public override void FillProperties()
		{
			// Children are collected in a fixed order: spatial layers, attributes, an optional
			// spawner preview, then layer groups. LayerGroups is filled only after ReplaceChilds
			// has installed the list.
			using (new Scope())
			{
				Attributes = new Attributes(m_Editor, this);
				SpatialLayers = new SpatialLayers(m_Editor, this);

				List<AbstractNode> childs = new List<AbstractNode>();
				childs.Add(SpatialLayers);
				childs.Add(Attributes);

				SpatialLayers.FillProperties();
				Attributes.FillProperties();

				HHResources.HHBaseObjectField comSpawner = BaseObject["OnSpawn"];
				// The preview is skipped when the field is absent, its link is null, its target
				// path is empty or its target does not resolve.
				if (!(comSpawner == null || comSpawner.Value == null || string.IsNullOrEmpty(comSpawner.Value.TargetPath) || comSpawner.Value.BaseObject == null))
				{
					if (comSpawner.Value.BaseObject.Name != @"Spawner")
					{
						comSpawner.Value.BaseObject.Name = @"Spawner";
					}

					// Wrap the spawner into an action factory with childs
					if (comSpawner.Value.BaseObject.HandlerName != @"CActionFactoryWithChilds" &&
						comSpawner.Value.BaseObject.HandlerName != @"CActionFactoryWithSequentialChilds" &&
						comSpawner.Value.BaseObject.HandlerName != @"CActionFactoryWithRandomChilds")
					{
						// A spawner with any other handler is wrapped: a new
						// CActionFactoryWithChilds is created, a link to the old spawner goes into
						// its ChildList, and OnSpawn is pointed at the wrapper. The field is then
						// re-read so the preview below shows the wrapper.
						var hhFile = BaseObject.File;
						var hhBaseObject = BaseObject;
						var asyncBaseObj = HHResources.AsyncBaseObjectResult.WaitingNewBaseObject(hhFile, @"CActionFactoryWithChilds", null, new Point());
						var comChilds = new HHResources.HHBaseObjectLink(asyncBaseObj.FullName);
						var comChildList = comChilds.BaseObject[@"ChildList"];
						var childList = comChildList.Value;
						childList.Add(new HHResources.HHBaseObjectLink(comSpawner.Value.BaseObject.FullName));
						comChildList.Value = childList; // Make sure to set again the value to notify it changed

						hhBaseObject["OnSpawn"].Value = comChilds;
						comSpawner = hhBaseObject["OnSpawn"];
					}

					ParticleFolder preview = new ParticleFolder(m_Editor, this, this, comSpawner.Value.BaseObject);
					childs.Add(preview);
					preview.FillProperties();
				}

				LayerGroups = new LayerGroups(m_Editor, this, this, BaseObject);
				childs.Add(LayerGroups);

				ReplaceChilds(childs);

				LayerGroups.FillProperties();
			}

			// Each rebuild flags the editor as modified, even when nothing in the resource
			// changed.
			m_ComEditor.IsDirty = true;
		}

		/// <summary>
		/// Used when the spawner is modified to update this node
		/// </summary>
		public bool UpdateLayout(object o)
		{
			if (IsUpdating() == false)
			{
				SetIsUpdating(true);
				FillProperties();
				SetIsUpdating(false);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Matches by the linked object's name and returns false for an empty array.
		/// </summary>
		private static bool IsLayerPresent(HHResources.HHBaseObjectArrayLink layers, string name)
		{
			foreach (HHResources.HHBaseObjectLink layer in layers)
			{
				if (name == layer.BaseObject_Name)
				{
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Gives a three-state summary of the children's visibility. If all non-null children are
		/// visible, or there are none, it returns true. If none are visible, it returns false. If
		/// the children are mixed, for example one visible and one hidden, visible becomes false
		/// and activeLayers becomes true, so it returns null. A child whose IsVisible is null
		/// counts as hidden.
		/// </summary>
		public bool? IsAllLayersVisible
		{
			get
			{
				bool activeLayers = false;
				bool? visible = true;
				foreach (var layer in Childs)
				{
					if (layer != null)
					{
						if (!layer.IsVisible.GetValueOrDefault(false) || layer.IsVisible == null)
						{
							visible = false;
						}
						else
						{
							activeLayers = true;
						}
					}
				}

				if ((visible == false) && (activeLayers == true))
				{
					return null;
				}

				return visible;
			}
			// Pushes the same value, null included, to every non-null child inside one undoable
			// transaction, then raises a change for "IsVisible".
			set
			{
				using (new Scope())
				{
					BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction(@"SetVisibility", @"Changed visibility of " + BaseObject.Name + @" to " + value, null);

					foreach (var layer in Childs)
					{
						if (layer != null)
						{
							layer.IsVisible = value;
						}
					}

					OnPropertyChanged(@"IsVisible");
					BaseObject.File.ActionManager.InvokeEndLastTransaction();
				}
			}
		}

		/// <summary>
		/// When the link is missing or has an empty path, this creates a CActionFactoryWithChilds
		/// and links it as OnSpawn. In every case the returned spawner is renamed to "Spawner" if
		/// needed.
		/// </summary>
		private HHResources.HHBaseObject GetSpawnerBaseObject()
		{
			var comSpawner = BaseObject[@"OnSpawn"];
			HHResources.HHBaseObject spawner;
			if (comSpawner == null || comSpawner.Value == null || string.IsNullOrEmpty(comSpawner.Value.TargetPath))
			{
				HHResources.HHBaseObject createdLayer = HHResources.AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, @"CActionFactoryWithChilds", null, new Point());
				BaseObject[@"OnSpawn"].Value = new HHResources.HHBaseObjectLink(createdLayer.FullName);
				comSpawner = BaseObject[@"OnSpawn"];
				spawner = comSpawner.Value.BaseObject;
			}
			else
			{
				spawner = ((HHResources.HHBaseObjectLink)comSpawner.Value).BaseObject;
			}
			// Fix wrong name of the spawner
			if (spawner.Name != @"Spawner")
			{
				spawner.Name = @"Spawner";
			}
			return spawner;
		}

		private HHResources.HHBaseObject CreateSpatialLayerList()
		{
			if (BaseObject == null)
				throw new ArgumentNullException("BaseObject == null");
			HHResources.HHBaseObject spatialLayerList;
			// An existing linked list is reused. Otherwise a CParticleSpatialLayerList is created
			// and linked, so repeated calls do not create duplicates.
			if (BaseObject["SpatialLayers"].Value != null && BaseObject["SpatialLayers"].Value.BaseObject != null)
			{
				spatialLayerList = BaseObject["SpatialLayers"].Value.BaseObject;
			}
			else
			{
				spatialLayerList = HHResources.AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, @"CParticleSpatialLayerList", null, new Point());
				BaseObject["SpatialLayers"].Value = new HHResources.HHBaseObjectLink(spatialLayerList.FullName);
			}
			return spatialLayerList;
		}

		private HHResources.HHBaseObject GetOrCreateAttributeList()
		{
			if (BaseObject == null)
				throw new ArgumentNullException("BaseObject == null");

			HHResources.HHBaseObject retList = null;
			if (BaseObject[@"CustomAttributes"].Value != null && BaseObject[@"CustomAttributes"].Value.BaseObject != null)
			{
				retList = BaseObject[@"CustomAttributes"].Value.BaseObject;
			}
			else
			{
				HHResources.AsyncBaseObjectResult asyncAttributeList = new HHResources.AsyncBaseObjectResult();
				HHResources.HHBaseObjectManager.Instance.BaseObjectAndCreateIFN.Invoke(BaseObject.File.Path + @"/_GlobalAttributes", asyncAttributeList);
				retList = asyncAttributeList.GetObject();
				if (retList == null)
				{
					retList = HHResources.AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, @"CParticleAttributeList", @"_GlobalAttributes", new Point());
				}
				if (retList != null)
				{
					BaseObject["CustomAttributes"].Value = new HHResources.HHBaseObjectLink(retList.FullName);
				}
			}
			return retList;
		}

		public HHResources.HHBaseObject AttributeList
		{
			get
			{
				if (BaseObject == null)
					throw new ArgumentNullException("BaseObject == null");

				// Once a non-null list is cached, it is returned without re-reading
				// CustomAttributes. A null result is not cached, so the next access tries again.
				if (_AttributeList != null)
					return _AttributeList;

				_AttributeList = GetOrCreateAttributeList();
				return _AttributeList;
			}
		}
		public HHResources.HHBaseObject _AttributeList = null;

		public HHResources.HHBaseObject SpatialLayerList
		{
			get
			{
				if (BaseObject == null)
					throw new ArgumentNullException("BaseObject == null");
				// Read-only lookup: returns null when the link is absent or does not resolve, and
				// never creates anything.
				var spatialLayerListLink = BaseObject["SpatialLayers"].Value as HHResources.HHBaseObjectLink;
				return spatialLayerListLink != null ? spatialLayerListLink.BaseObject : null;
			}
		}

		public HHResources.HHBaseObject GetSpatialLayerListAndCreateIFN()
		{
			// Falls back to CreateSpatialLayerList only when the lookup returns null.
			HHResources.HHBaseObject ret = SpatialLayerList;
			if (ret == null)
				ret = CreateSpatialLayerList();
			return ret;
		}
	}
}
