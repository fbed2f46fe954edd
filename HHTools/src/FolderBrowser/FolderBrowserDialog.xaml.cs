/*
 * Hosts the folder browser in a window and exposes the folder chosen in its view model once OK is
 * pressed.
 */
using System.Windows;
using HHTools.FolderBrowser;

namespace HHTools.FolderBrowser
{
    public partial class FolderBrowserDialog : Window
    {
        private BrowserViewModel _viewModel;
        public BrowserViewModel ViewModel
        {
            // Created lazily on first access, so every later read returns the same instance.
            get { return _viewModel ?? (_viewModel = new BrowserViewModel()); }
        }

        public string SelectedFolder
        {
            get { return this.ViewModel.SelectedFolder; }
        }

        public FolderBrowserDialog()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = true;
        }
    }
}
