/*
 * Dockable window that hosts the content browser's tree view and, once loaded, binds the tree to
 * the ContentBrowser singleton's view model.
 */
using HHDock;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for Dock_Treeview.xaml
    /// </summary>
    public partial class Dock_Treeview : DockWindow
    {
        public ContentBrowserViewModel ModelView { get; private set; }

        public Dock_Treeview()
        {
            this.InitializeComponent();
        }

        public void SetDataContext(ContentBrowserViewModel mv)
        {
            // Sets only the tree's DataContext and leaves ModelView unchanged; calling it again
            // rebinds the tree.
            _Treeview.DataContext = mv;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The singleton's ViewModel is read when the window loads, not when it is constructed.
            SetDataContext(ContentBrowser.Instance.ViewModel);
        }
    }
}
