/*
 * Dialog that renames an EditableRect: the constructor fills the text box with its current name,
 * and Return or the validate button writes the text back before closing, while cancel closes
 * without writing anything.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AtlasBuilder
{
    /// <summary>
    /// Logique d'interaction pour renameinput.xaml
    /// </summary>
    public partial class RenameInput : Window
    {
        private EditableRect CurrentSelectedRect;


        public RenameInput(EditableRect RectToRename)
        {
            CurrentSelectedRect = RectToRename;

            // The XAML-created text box only exists after InitializeComponent, so it must run
            // before _RenameTextBox is filled.
            this.InitializeComponent();
            _RenameTextBox.Text = CurrentSelectedRect.RectangleName;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateInput();
            }
        }

        private void OnValidate(object sender, RoutedEventArgs e)
        {
            ValidateInput();
        }

        private void ValidateInput()
        {
            // The text is stored as typed, so an empty box gives an empty name.
            CurrentSelectedRect.RectangleName = _RenameTextBox.Text;
            Close();
        }     


        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        
    }
}
