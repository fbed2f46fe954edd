/*
 * A tree node for one spatial layer descriptor. It is deleted inside a transaction labelled with
 * its name, and it shows a fields panel that is created lazily and then cached.
 */
using HHActions;
using HHTools.Utils;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
namespace HHTools.Editors
{
	public class SpatialLayerDescriptor : ParticleNode
	{
		ParticleEffect ParticleEffect;
		
		private ParticleEditor_SpatialLayerFields SpatialLayerFields;

		public SpatialLayerDescriptor(ParticleEditor b, SpatialLayers parent, ParticleEffect ps, HHBaseObject o) : base(b, parent, ps.AttributeList)
		{
			BaseObject = o;
			ParticleEffect = ps;
		}

		public override void OnDelete()
		{
			BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Delete", "Deleted " + BaseObject.Name, null);

			BaseObject.File.DeleteInternalConnectedObjects(BaseObject);

			BaseObject.File.ActionManager.InvokeEndLastTransaction();
		}

		public override Panel RefreshProperties()
		{
			if (SpatialLayerFields == null)
			{
				SpatialLayerFields = new ParticleEditor_SpatialLayerFields(m_Editor, this);
			}

			return SpatialLayerFields;
		}
	}
}
