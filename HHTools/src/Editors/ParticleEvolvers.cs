
/*
 * Customizes the property editors of particle evolvers. Three classes take the base property list
 * and hand one named property a sampler selector, configured with a descriptor that joins the
 * effect's samplers with the current state's samplers. The spatial-layer classes subscribe to the
 * editor's "SpatialLayers" resource and to that object's "LayerList" field. On each change they
 * rebuild a choice array whose first entry is an empty link, then raise property-changed events.
 * Handlers added in the constructor or in the update handlers are removed in OnDispose.
 */
using System.Collections.Generic;

using System.ComponentModel;
using System.Linq;

namespace HHTools.Editors
{
    public class ParticleEvolverProjection : ParticleEvolver
    {
        public ParticleEvolverProjection(ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol) : base(ed, parent, state, pEvol)
        {
        }
        public override List<PropertyItem> GetProperties()
        {
            List<PropertyItem> lsItems = base.GetProperties();

            // Only the first property whose display name is "Shape" is changed. The base list must
            // contain one, or indexing [0] throws.
            List<PropertyItem> lSamplerItems = lsItems.Where( (PropertyItem c)=> c.DisplayName == "Shape").ToList();
            lSamplerItems[0].EditorType = typeof(SamplerSelector_String);
            // The descriptor carries two sampler lists: the effect-level ones from the editor and
            // the ones declared on this state's descriptor.
            SSamplersDesc ssDesc = new SSamplersDesc(m_Editor.ToolLayers.m_ParticleEffect.Attributes.Samplers, m_State.m_Descriptor.Samplers);
            // Unlike the LimitDistance variant, this one sets a sampler class name on the
            // descriptor and uses SamplerSelector_String rather than ShapeSelector.
            ssDesc.SamplerClassName = "CParticleSamplerShape";
            lSamplerItems[0].Attributes = ssDesc;

            return lsItems;
        }
    }

    public class ParticleEvolverLimitDistance : ParticleEvolver
    {
        public ParticleEvolverLimitDistance(ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol) : base(ed, parent, state, pEvol)
        {

        }
        public override List<PropertyItem> GetProperties()
        {
            List<PropertyItem> lsItems = base.GetProperties();


            // The match is by display name, so renaming "DistanceSampler" in the base properties
            // leaves nothing at [0] and the next line throws.
            List<PropertyItem> lSamplerItems = lsItems.Where((PropertyItem c) => c.DisplayName == "DistanceSampler").ToList();
            // ShapeSelector is used with a descriptor that has no SamplerClassName set, in
            // contrast to the other two sampler-based evolvers here.
            lSamplerItems[0].EditorType = typeof(ShapeSelector);
            SSamplersDesc ssDesc = new SSamplersDesc(m_Editor.ToolLayers.m_ParticleEffect.Attributes.Samplers, m_State.m_Descriptor.Samplers);
            lSamplerItems[0].Attributes = ssDesc;

            return lsItems;
        }   
    }

    public class ParticleEvolverPhysics : ParticleEvolver
    {
        public ParticleEvolverPhysics(ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol) : base(ed, parent, state, pEvol)
        {
        }
        public override List<PropertyItem> GetProperties()
        {
            List<PropertyItem> lsItems = base.GetProperties();

            // Same pattern as the projection evolver, targeting "VelocityFieldSampler" with a
            // different sampler class name.
            List<PropertyItem> lSamplerItems = lsItems.Where((PropertyItem c) => c.DisplayName == "VelocityFieldSampler").ToList();
            lSamplerItems[0].EditorType = typeof(SamplerSelector_String);
            SSamplersDesc ssDesc = new SSamplersDesc(m_Editor.ToolLayers.m_ParticleEffect.Attributes.Samplers, m_State.m_Descriptor.Samplers);
            ssDesc.SamplerClassName = "CParticleSamplerProceduralTurbulence";
            lSamplerItems[0].Attributes = ssDesc;

            return lsItems;
        }
    }

    public class ParticleEvolverSpatialInsertion : ParticleEvolver
    {
        /// <summary>
        /// The object behind the editor's "SpatialLayers" link; it is null when the link points
        /// nowhere.
        /// </summary>
        public HHBaseObject SpatialLayersList { get; set; }
        public HHBaseObjectField SpatialLayersDescListField { get; set; }
        /// <summary>
        /// Choice list bound by the UI: an empty link followed by the current entries of the
        /// LayerList field.
        /// </summary>
        public HHBaseObjectArrayLink SpatialLayersDescListArray { get; set; }
        public HHBaseObjectField SpatialLayerField { get; set; }

        public ParticleEvolverSpatialInsertion(ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol) : base(ed, parent, state, pEvol)
        {
            // If the link's BaseObject is null, no LayerList field is read, and no field notifier
            // is attached.
            HHBaseObjectLink spld_link = ed.EditableResource["SpatialLayers"].Value;

            SpatialLayersList = spld_link.BaseObject;

            if (SpatialLayersList != null)
            {
                SpatialLayersDescListField = SpatialLayersList["LayerList"];
            }
            if (SpatialLayersDescListField != null)
            {
                // Edits to the layer list call back into this object so the choice array is
                // rebuilt.
                SpatialLayersDescListField.Notifiers += UpdateSpatialLayersDescListField; // first notifier
            }
            SpatialLayerField = this.BaseObject["SpatialLayer"];

            // A second subscription catches the whole SpatialLayers object being replaced, so the
            // LayerList binding can be moved to the new object.
            ed.EditableResource["SpatialLayers"].Notifiers += UpdateSpatialLayers; // 2nd notifier
            OnPropertyChanged("SpatialLayerField");

            // Builds the initial choice array. It must come after the field lookup above, or the
            // array would hold only the empty entry.
            UpdateSpatialLayersDescListArray();
        }

        bool UpdateSpatialLayersDescListField(object value)
        {
            OnPropertyChanged("SpatialLayersDescListField");
            UpdateSpatialLayersDescListArray();
            return true;
        }

        bool UpdateSpatialLayers(object value)
        {
            // Re-reads the link because the resource's value may now point to another object, or
            // to none.
            HHBaseObjectLink spld_link = this.m_Editor.EditableResource["SpatialLayers"].Value;

            SpatialLayersList = spld_link.BaseObject;

            // Detaches from the old LayerList first, so the previous object's list can no longer
            // trigger a rebuild here.
            if (SpatialLayersDescListField != null)
            {
                SpatialLayersDescListField.Notifiers -= UpdateSpatialLayersDescListField; // first notifier
                SpatialLayersDescListField = null;

            }

            if (SpatialLayersList != null)
            {
                SpatialLayersDescListField = SpatialLayersList["LayerList"];
                if (SpatialLayersDescListField != null)
                {
                    SpatialLayersDescListField.Notifiers += UpdateSpatialLayersDescListField; // first notifier
                }

                OnPropertyChanged("SpatialLayersDescListField");
                // Raises "Value" on the field itself so controls bound to it re-read the new list.
                SpatialLayersDescListField.OnPropertyChanged("Value");

            }
            OnPropertyChanged("SpatialLayersList");
            UpdateSpatialLayersDescListArray();
            return true;
        }

        /// <summary>
        /// Always replaces the array with a new one. For a LayerList holding two links the result
        /// has three entries: the empty link, then both links. Without a field it holds just the
        /// empty link.
        /// </summary>
        void UpdateSpatialLayersDescListArray()
        {
            SpatialLayersDescListArray = new HHBaseObjectArrayLink();

            SpatialLayersDescListArray.Add(new HHBaseObjectLink());

            if (SpatialLayersDescListField != null)
            {
                // ToList snapshots the current entries, so later list edits reach this array only
                // through the notifier-driven rebuild.
                SpatialLayersDescListArray.AddRange((SpatialLayersDescListField.Value as HHBaseObjectArrayLink).ToList());
            }

            OnPropertyChanged("SpatialLayersDescListArray");
        }

        /// <summary>
        /// Removes both subscriptions before the base cleanup. Otherwise the resource and the list
        /// would keep calling handlers on a disposed evolver.
        /// </summary>
        public override void OnDispose()
        {
            m_Editor.EditableResource["SpatialLayers"].Notifiers -= UpdateSpatialLayers; // 2nd notifier
            if (SpatialLayersDescListField != null)
            {
                SpatialLayersDescListField.Notifiers -= UpdateSpatialLayersDescListField; // first notifier
                SpatialLayersDescListField = null;
            }

            base.OnDispose();
        }
    }

    public class ParticleEvolverFlocking :  ParticleEvolver
    {
        public HHBaseObject SpatialLayersList { get; set; }
        public HHBaseObjectField SpatialLayersDescListField { get; set; }
        public HHBaseObjectArrayLink SpatialLayersDescListArray { get; set; }

        public HHBaseObjectField SpatialLayerField { get; set; }


        public ParticleEvolverFlocking(ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol) : base(ed, parent, state, pEvol)
        {
            HHBaseObjectLink spld_link = ed.EditableResource["SpatialLayers"].Value;

            SpatialLayersList = spld_link.BaseObject;

            if (SpatialLayersList != null)
            {
                SpatialLayersDescListField = SpatialLayersList["LayerList"];
            }
            if (SpatialLayersDescListField != null)
            {
                SpatialLayersDescListField.Notifiers += UpdateSpatialLayersDescListField; // first notifier
            }
            SpatialLayerField = this.BaseObject["SpatialLayer"];

            ed.EditableResource["SpatialLayers"].Notifiers += UpdateSpatialLayers; // 2nd notifier
            OnPropertyChanged("SpatialLayerField");

            // Unlike SpatialInsertion, this array stays null after construction when no LayerList
            // field was found.
            UpdateSpatialLayersDescListArray();
        }

        void UpdateSpatialLayersDescListArray()
        {
            // When the field is missing, the previous array is kept rather than reset to a lone
            // empty entry. After UpdateSpatialLayers clears the field, stale choices remain.
            if (SpatialLayersDescListField != null)
            {
                SpatialLayersDescListArray = new HHBaseObjectArrayLink();

                SpatialLayersDescListArray.Add(new HHBaseObjectLink());

                SpatialLayersDescListArray.AddRange((SpatialLayersDescListField.Value as HHBaseObjectArrayLink).ToList());

                OnPropertyChanged("SpatialLayersDescListArray");
            }
        }

        bool UpdateSpatialLayersDescListField(object value)
        {
            OnPropertyChanged("SpatialLayersDescListField");
            UpdateSpatialLayersDescListArray();
            return true;
        }

        bool UpdateSpatialLayers(object value)
        {
            HHBaseObjectLink spld_link = this.m_Editor.EditableResource["SpatialLayers"].Value;

            SpatialLayersList = spld_link.BaseObject;

            if (SpatialLayersDescListField != null)
            {
                SpatialLayersDescListField.Notifiers -= UpdateSpatialLayersDescListField; // first notifier
                SpatialLayersDescListField = null;

            }

            if (SpatialLayersList != null)
            {
                SpatialLayersDescListField = SpatialLayersList["LayerList"];
                if (SpatialLayersDescListField != null)
                {
                    SpatialLayersDescListField.Notifiers += UpdateSpatialLayersDescListField; // first notifier
                }

                OnPropertyChanged("SpatialLayersDescListField");
                // Notifies listeners of the field's value after the new LayerList has been
                // attached.
                SpatialLayersDescListField.OnPropertyChanged("Value");

            }
            OnPropertyChanged("SpatialLayersList");
            UpdateSpatialLayersDescListArray();
            return true;
        }
        /// <summary>
        /// Mirrors the SpatialInsertion cleanup: it drops the resource handler and any LayerList
        /// handler, then disposes the base.
        /// </summary>
        public override void OnDispose()
        {
            m_Editor.EditableResource["SpatialLayers"].Notifiers -= UpdateSpatialLayers; // 2nd notifier

            if (SpatialLayersDescListField != null)
            {
                SpatialLayersDescListField.Notifiers -= UpdateSpatialLayersDescListField; // first notifier
                SpatialLayersDescListField = null;
            }

            base.OnDispose();
        }
    }
}
