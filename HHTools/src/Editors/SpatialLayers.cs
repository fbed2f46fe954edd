/*
 * A tree node listing an effect's spatial layers. Its base object, the layer list, may not exist
 * yet; it is created on demand before a layer is added or pasted. UpdateLayout is subscribed to
 * the list's LayerList field whenever a list exists and is removed on dispose, so each change
 * rebuilds the child descriptor nodes through FillProperties. Drag and drop onto or around this
 * node is refused.
 */
using HHTools.Utils;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using HHActions;
using System.Linq;
using System.Windows.Automation.Peers;
using System.Diagnostics;

namespace HHTools.Editors
{
	public class SpatialLayers : ParticleNode
	{
		public ParticleEffect ParticleEffect;

		public DelegateCommand NewSpatialLayerCommand
		{
			get;
			set;
		}

		protected override Brush GetDefaultBackgroundColor()
		{
			BrushConverter converter = new BrushConverter();

			return (Brush)converter.ConvertFromString("#FFD23FFF");
		}

		public SpatialLayers(ParticleEditor b, ParticleEffect ps) : base(b, ps, ps.SpatialLayerList)
		{
			ParticleEffect = ps;
			NewSpatialLayerCommand = new DelegateCommand(OnNewSpatialLayer);

			if (BaseObject != null)
			{
				var field = BaseObject["LayerList"];
				// The handler is hooked here only when the list already exists. Otherwise,
				// _CreateNewSpatialLayerIFN subscribes it once it creates the list.
				field.Notifiers += UpdateLayout;
			}
		}

		public override string NodeType()
		{
			return "CParticleSpatialLayerList";
		}

		public override string NodeName()
		{
			return "SpatialLayers List";
		}

		public override void OnDispose()
		{
			if (BaseObject != null)
			{
				var field = BaseObject["LayerList"];
				// Unsubscribing stops the field from calling back into a disposed node.
				field.Notifiers -= UpdateLayout;
			}

			base.OnDispose();
		}

		HHBaseObjectField SpatialLayerList
		{
			get
			{
				return BaseObject["LayerList"];
			}
		}

		public override UserControl RefreshEditor()
		{
			return null;
		}

		void _CreateNewSpatialLayerIFN()
		{
			if (BaseObject == null)
			{
				m_Editor.EditableResource.File.ActionManager.CreateAndRegisterGlobalTransaction("NewSpatialLayerList", "Create New SpatialLayerList", null);

				// Subscribing right after creation means layers added next will refresh this
				// node's children.
				BaseObject = this.ParticleEffect.GetSpatialLayerListAndCreateIFN();
				var field = BaseObject["LayerList"];
				field.Notifiers += UpdateLayout;

				m_Editor.EditableResource.File.ActionManager.InvokeEndLastTransaction();
			}
		}

		private void OnNewSpatialLayer()
		{
			_CreateNewSpatialLayerIFN();
			// Ensures the list exists before a layer is created in it.
			CreateSpatialLayerAction.Execute(SpatialLayerList, this);
		}

		public override void GoToWiki()
		{
			Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.vendor.example/index.php/CParticleSpatialDescriptor") { UseShellExecute = true });
		}

		public bool UpdateLayout(object o)
		{
			// The updating flag stops a reentrant rebuild if filling the properties raises the
			// notifier again. A false return reports that the call was ignored.
			if (!IsUpdating())
			{
				SetIsUpdating(true);
				FillProperties();
				SetIsUpdating(false);

				return true;
			}

			return false;
		}

		public override Panel RefreshProperties()
		{
			return null;
		}

		public override void FillProperties()
		{
			if (BaseObject == null)
				return;

			var spatialLayer = SpatialLayerList;
			dynamic nb = spatialLayer.Value;
			var children = new System.Collections.Generic.List<AbstractNode>();
			// Links whose base object is null are skipped, so the child count can be smaller than
			// the list length.
			foreach (var obj in nb)
			{
				HHBaseObject bo = obj.BaseObject;

				if (bo != null)
				{
					var SpatialLayerDescriptorNode = new SpatialLayerDescriptor(m_Editor, this, ParticleEffect, bo);
					SpatialLayerDescriptorNode.FillProperties();
					children.Add(SpatialLayerDescriptorNode);
				}
			}

			// All children are replaced at once rather than merged with the previous nodes.
			ReplaceChilds(children);
		}

		public string FolderIcon
		{
			get
			{
				if (IsExpanded)
					return "FolderOpen";
				return "FolderClosed";
			}
		}

		public string CycleFolderTypeString
		{
			get;
			set;
		}

		public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
		{
			return false;
		}

		public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
		{
			return false;
		}

		public override bool DetachNode(AbstractNode nodeToDetach)
		{
			return true;
		}

		public override bool OnDropNode(AbstractNode draggedNode, int index)
		{
			return false;
		}

		protected override bool BOContainsNameAsField(HHBaseObjectFile f, string name)
		{
			// Compares name against the LayerName of each descriptor in the list.
			HHBaseObjectArrayLink links = SpatialLayerList.Value;

			foreach (HHBaseObjectLink o in links)
			{
				var BaseObject = o.BaseObject;
				if (BaseObject != null && BaseObject.HandlerName.Contains("CParticleSpatialDescriptor"))
					if (BaseObject["LayerName"].Value == name)
						return true;
			}

			return false;
		}

		public override void OnPaste(int index)
		{
			var file = this.m_Editor.NativeEditor.File;
			// The outer transaction also spans list creation, so the new list and the pasted layer
			// fall inside one transaction.
			file.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Pasted a SpatialLayer from clipboard content", null);

			_CreateNewSpatialLayerIFN();

			string Content = System.Windows.Clipboard.GetText();

			CreateSpatialLayerAction.PasteSpatialLayer(SpatialLayerList, Content, this);

			file.ActionManager.InvokeEndLastTransaction();
		}

		public static string PasteName = "SpatialLayer";
	}
}
