/*
 * Shows a preferences window through one static instance that is hidden rather than closed. On
 * close, the configuration panel is asked to save, and the window hides only if that save reports
 * success; the close itself is always cancelled. Pop shows the window, reloads both panels' lists
 * and activates it.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Preferences
{
    /// <summary>
    /// Interaction logic for Preferences.xaml
    /// </summary>
    public partial class Preferences : Window
    {
        // unique instance, can be accessed from global scope
        private static Preferences _uniqueInstance = new Preferences();
        public static Preferences Instance { get { return _uniqueInstance; } }

        public Preferences()
        {
            InitializeComponent();

            // override window closing
            Closing += _Closing;
        }
        private void _Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_Configuration.SaveChanges()) Hide();
            // Cancelling keeps the shared instance alive, so Instance can show it again later.
            e.Cancel = true;
        }
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        public void Refresh()
        {
            _Configuration.RefreshList();
            _HBOBrowser.RefreshList();
        }
        public void Pop()
        {
            Show();
            Refresh();
            Activate();
        }
    }
}
