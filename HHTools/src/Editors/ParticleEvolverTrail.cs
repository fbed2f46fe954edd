/*
 * A particle editor node for a trail evolver that shows its own base object's fields along with
 * those of a ParticleDescriptor built from itself. It subscribes to the base object's
 * "FluxFunction" field, so each notification refills the properties: the descriptor is refilled
 * and the flux function child node is replaced. OnDispose removes that subscription. A command
 * creates a flux function only when none is linked.
 */
using HHTools.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
    public class ParticleEvolverTrail : ParticleEvolver
    {
        public static DependencyProperty DescriptorProperty = DependencyProperty.Register("Descriptor", typeof(ParticleDescriptor), typeof(ParticleEvolverTrail), new PropertyMetadata());

        public DelegateCommand<ParticleEvolverTrail> NewFluxFunctionCommand { get; set; }

        public ParticleEvolverTrail(ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol) :
            base(ed, parent, state, pEvol)
        {
            Descriptor = new ParticleDescriptor(this);
            NewFluxFunctionCommand = new DelegateCommand<ParticleEvolverTrail>(OnNewFluxFunction);

            // This handler is removed again in OnDispose; the two must stay paired.
            var field = BaseObject["FluxFunction"];
            field.Notifiers += UpdateLayout;
        }

        public override void OnDispose()
        {
            var field = BaseObject["FluxFunction"];
            field.Notifiers -= UpdateLayout;
        }

        /// <summary>
        /// Returns true only when it did the refill. If an update is already in progress it does
        /// nothing and returns false, so nested notifications do not refill again.
        /// </summary>
        public bool UpdateLayout(object o)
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

        public ParticleDescriptor Descriptor
        {
            get { return (ParticleDescriptor)GetValue(DescriptorProperty); }
            set { SetValue(DescriptorProperty, value); }
        }

        HHBaseObject FluxFunction
        {
            get
            {
                var objectField = BaseObject["FluxFunction"];
                // A null or empty TargetPath counts as no flux function linked, so null is
                // returned whatever the field's value holds.
                if (string.IsNullOrEmpty(objectField.Value.TargetPath))
                    return null;
                return objectField.Value.BaseObject;
            }
        }

        public void InsertFluxFunctionIFP()
        {
            // Iterating from the end keeps RemoveAt from shifting indexes not yet visited.
            for (int i = Childs.Count - 1; i >= 0; i--)
            {
                if (Childs[i] is ParticleFluxFunction)
                {
                    Childs[i].Dispose();
                    Childs.RemoveAt(i);
                }
            }
            var ff = FluxFunction;
            if (ff == null) return;
            // Inserted at index 0 so the flux function child comes first among the children.
            // Any earlier flux function child is removed above, so only one is kept.
            Childs.Insert(0, new ParticleFluxFunction(m_Editor, this, FluxFunction));
        }

        public override void FillProperties()
        {
            Descriptor.FillProperties();
            // The descriptor is refilled before the child list is rebuilt, and the editor is then
            // marked dirty.
            InsertFluxFunctionIFP();
            m_ComEditor.IsDirty = true;
        }

        public override List<PropertyItem> GetProperties()
        {
            if (BaseObject != null)
            {
                var pgrid = new PropertyGrid();
                // Both queries use the same filter: displayed categories only, with link and
                // link-output fields left out. Base object items come first in the result,
                // followed by descriptor items.
                var lhs = from r in HBOProperties.BuildPropertyItems(BaseObject)
                          where (ShouldDisplayCategory(r.Category) &&
                                 ((r.ReferenceField.IsLink == false) &&
                                  (r.ReferenceField.IsLinkOutput == false)))
                          select r;
                var rhs = from r in HBOProperties.BuildPropertyItems(Descriptor.Descriptor)
                          where (ShouldDisplayCategory(r.Category) &&
                                 ((r.ReferenceField.IsLink == false) &&
                                  (r.ReferenceField.IsLinkOutput == false)))
                          select r;
                var rval = new List<PropertyItem>();
                rval.AddRange(lhs);
                rval.AddRange(rhs);
                return rval;
            }
            // Without a base object the grid gets an empty list.
            return new List<PropertyItem>();
        }

        void OnNewFluxFunction(ParticleEvolverTrail desc)
        {
            // Acts only when no flux function is linked, so an existing one is never replaced. The
            // action is run on the argument's base object.
            if (FluxFunction == null)
            {
                CreateFluxFunctionAction.Execute(desc.BaseObject);
            }
        }
    }
}
