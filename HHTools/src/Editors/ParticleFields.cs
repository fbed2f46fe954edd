/*
 * Represents a descriptor's field set as a draggable node in the particle editor, drawn on a dark
 * grey background. While a base object exists, the node subscribes UpdateLayout to the change
 * notifiers of two of its fields, and OnDispose removes those same handlers. RefreshProperties
 * points the editor's shared fields panel at the descriptor and returns that panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools.Editors
{
    public class ParticleFields : ParticleNode
    {
        public ParticleDescriptor m_Descriptor;
        protected override Brush GetDefaultBackgroundColor()
        {
            return (Brush)new BrushConverter().ConvertFromString("#FF444444");
        }
        public ParticleFields(ParticleEditor b, ParticleNode parent, ParticleDescriptor d)
            : base(b, parent, d.Descriptor)
        {
            IsDraggable = true;
            m_Descriptor = d;
            if (BaseObject != null) {
                HHBaseObjectField CustomFields = BaseObject["CustomFields"];  
                // Each subscription here is paired with a removal in OnDispose, so a disposed node
                // is no longer called back.
                CustomFields.Notifiers += UpdateLayout;
                HHBaseObjectField VirtualParentFields = BaseObject["VirtualParentFields"];  
                VirtualParentFields.Notifiers += UpdateLayout;
            }
        }
        public override void OnDispose()
        {
            if (BaseObject != null) {
                HHBaseObjectField CustomFields = BaseObject["CustomFields"];  
                CustomFields.Notifiers -= UpdateLayout;
                HHBaseObjectField VirtualParentFields = BaseObject["VirtualParentFields"];  
                VirtualParentFields.Notifiers -= UpdateLayout;
            }
            base.OnDispose();
        }
        public bool UpdateLayout(object o) {
            // The updating flag blocks re-entry: a notification raised while FillProperties runs
            // returns false instead of recursing.
            if (IsUpdating() == false) {
                SetIsUpdating(true);
                FillProperties();
                SetIsUpdating(false);
                return true;
            }
            return false;
        }
        public override string NodeName() { return "Fields"; }
        public override void FillProperties()
        {
        }
        public override Panel RefreshProperties()
        {
            // The panel is shared, so it is re-targeted to this descriptor on every refresh.
            m_Editor.ToolFields.SetCurrentFields(this.m_Descriptor.Descriptor);
            return m_Editor.ToolFields;
        }

        public override void GoToWiki()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.particles.example/index.php/Particle_fields") { UseShellExecute = true });
        }
    }
}
