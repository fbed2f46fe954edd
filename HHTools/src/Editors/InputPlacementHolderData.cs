using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
    /// <summary>
    /// Represents the input placement holder
    /// </summary>
    public class InputPlacementHolderData : InputFieldData
    {
        /// <summary>
        /// Is it visible - add a new input
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(InputPlacementHolderData), new UIPropertyMetadata(false));

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// A placeholder never holds a link: RefreshLink does nothing, so field notifications leave
        /// it unlinked while IsVisible controls its display.
        /// </summary>
        public InputPlacementHolderData(HHBaseObjectField field, VirtualBlock owner, HHBaseObject ow, ArrayInputFieldData arrayParent) : base(field, owner, ow, arrayParent)
        {
        }

        /// <summary>
        /// - nothing
        /// </summary>
        public override void RefreshLink()
        {
        }
    }
}
