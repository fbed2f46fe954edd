/*
 * A dock window that is given a content browser view model after construction, keeps it in
 * ModelView, and hands it to the _Filter element as its data context.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

using HHDock;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for ContentBrowser_Dock_General.xaml
    /// </summary>
    public partial class Dock_General : DockWindow
    {
        public Dock_General()
        {
            InitializeComponent();
        }

        public ContentBrowserViewModel ModelView
        {
            get;
            private set;
        }

        public void SetDataContext(ContentBrowserViewModel mv)
        {
 
             ModelView = mv;
             // Only _Filter binds to the model; the window's own DataContext is left unchanged.
             _Filter.DataContext = mv;
        }
    }
}
