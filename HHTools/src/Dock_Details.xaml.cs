/*
 * Dock panel that hosts the details view; SetDataContext stores the content browser view model and
 * hands it to _DetailsView as both its data context and its ModelView.
 */
using System.Timers;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace HHTools
{
	public partial class Dock_Details : HHDock.DockWindow
	{
        public ContentBrowserViewModel ModelView { get; private set; }


		public Dock_Details()
		{
			InitializeComponent();
        }

        public void SetDataContext(ContentBrowserViewModel mv)
        {
            this.ModelView = mv;
            _DetailsView.DataContext = mv;
            _DetailsView.ModelView = mv;

        }
	}
}
