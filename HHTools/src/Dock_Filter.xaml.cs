/*
 * Code-behind for a WPF control that keeps a view model passed in after construction and binds
 * _Filter to it.
 */
using System.Windows.Controls;

namespace HHTools
{
    public partial class Dock_Filter
    {
        public ContentBrowserViewModel ModelView { get; private set; }
        public Dock_Filter()
        {
            InitializeComponent();
        }
        public void SetDataContext(ContentBrowserViewModel mv)
        {
            ModelView         = mv;
            // Only _Filter gets the view model as its DataContext; this method leaves the
            // control's own DataContext unchanged.
            _Filter.DataContext = mv;
        }
    }
}
