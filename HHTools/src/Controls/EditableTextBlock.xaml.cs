/*
 * A text display that switches into an in-place editor. F2 or the OnEdit mouse handler enter edit
 * mode, Return commits, Escape restores the text saved on entry, and losing keyboard focus commits
 * the editor's text into Text. IsInEditMode depends on IsEditable, and every change of Text, from
 * any source, runs the OnTextChanged command with the new string. The _IgnoreLostFocus flag links
 * the Return path to the focus-loss handler so that a commit caused by moving focus is not applied
 * twice.
 */
using HHTools.Utils;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
namespace HHTools.Controls
{
    /// <summary>
    /// Interaction logic for EditableTextBlock.xaml
    /// </summary>
    public partial class EditableTextBlock : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool ShowBackground { get; set; }

        public static readonly DependencyProperty OnTextChangedProperty =
            DependencyProperty.Register("OnTextChanged", typeof(DelegateCommand), typeof(EditableTextBlock), new PropertyMetadata(null));


        /// <summary>
        /// Defaults to an empty string; its callback fires on every distinct value, including
        /// values written by the editor or by Escape.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new PropertyMetadata("", new PropertyChangedCallback(OnTextPropertyChanged)));

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        /// <summary>
        /// Captured when edit mode is entered through the IsInEditMode setter; Escape writes it
        /// back.
        /// </summary>
        private string oldText;
        /// <summary>
        /// One-shot flag: the Return path sets it, and the next keyboard focus loss clears it
        /// whether or not it suppressed the commit.
        /// </summary>
        private bool _IgnoreLostFocus;

        public EditableTextBlock()
        {
            InitializeComponent();
        }

        public DelegateCommand OnTextChanged
        {
            get { return (DelegateCommand)GetValue(OnTextChangedProperty); }
            set { SetValue(OnTextChangedProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            EditableTextBlock p = d as EditableTextBlock;
            if (p.OnTextChanged != null)
            {
                p.OnTextChanged.Execute(p.Text);
            }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Setting IsInEditModeProperty directly, for example through a binding or style, skips
        /// this setter, so oldText is not captured and IsEditable is not checked on write; the
        /// getter still reports false whenever IsEditable is false.
        /// </summary>
        public bool IsInEditMode
        {
            get { return IsEditable && (bool)GetValue(IsInEditModeProperty); }
            set
            {
                if (IsEditable)
                {
                    if (value)
                    {
                        oldText = Text;
                    }
                    SetValue(IsInEditModeProperty, value);
                }

                // Focus is requested for any true value, even when IsEditable blocked the mode
                // change.
                if (value)
                {
                    Focus();
                }

            }
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            IsInEditMode = false;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            IsInEditMode = false;
        }

        private void TextBox_KeyboardLostFocus(object sender, RoutedEventArgs e)
        {
            if (!_IgnoreLostFocus)
            {
                Text = (sender as TextBox).Text;
                IsInEditMode = false;
                e.Handled = true;
            }
            // Cleared unconditionally so that only the single focus loss caused by the Return path
            // is skipped.
            _IgnoreLostFocus = false;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                IsInEditMode = false;
                e.Handled = true;

                UIElement element = System.Windows.Input.Keyboard.FocusedElement as UIElement;
                if (element != null && element is TextBox)
                {
                    FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                    TraversalRequest request = new TraversalRequest(focusDirection);
                    // Set before MoveFocus because moving focus raises the keyboard focus-loss
                    // handler, which would otherwise write the text box's text again.
                    _IgnoreLostFocus = true;
                    BindingExpression be = (element as TextBox).GetBindingExpression(TextBox.TextProperty);
                    // Pushes the edited text to the bound source explicitly, since the focus-loss
                    // commit is being suppressed.
                    be.UpdateSource();
                    element.MoveFocus(request);
                }
                System.Windows.Input.Keyboard.ClearFocus();
            }
            else if (e.Key == Key.Escape)
            {
                IsInEditMode = false;
                // oldText is null if edit mode was never entered through the setter, and in that
                // case Text becomes null.
                Text = oldText;
                e.Handled = true;
            }
        }

        private void TextBlock_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                IsInEditMode = true;
                e.Handled = true;
            }
        }

        private void OnEdit(object sender, MouseButtonEventArgs e)
        {
            if (!IsInEditMode)
            {
                IsInEditMode = true;
                TextBox textBox = sender as TextBox;
                textBox.Focus();
                textBox.SelectAll();
                e.Handled = true;
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

    }
}
