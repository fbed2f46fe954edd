/*
 * A value editor whose XAML binds to the control itself as data context; when asked to focus its
 * first element, it gives keyboard focus to _Cb.
 */
using HHTools.Utils;
using System;
using System.CodeDom.Compiler;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for GTTString.xaml
    /// </summary>
    public partial class GTTString : ValueEditorBase
    {
        static Type thisType = typeof(GTTString);

        public GTTString()
        {
            DataContext = this;
            InitializeComponent();
        }

        public GTTString(PropertyItem it)
            : base(it)
        {
            DataContext = this;
            InitializeComponent();
        }

        public override void FocusFirstElement()
        {
            System.Windows.Input.Keyboard.Focus(_Cb);
        }
    }
}
