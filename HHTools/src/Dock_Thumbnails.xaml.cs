/*
 * Dock panel that hosts the thumbnail view; when it loads, it passes the shared content browser
 * view model to _Thumbnails as its ModelView and data context.
 */
using System.Timers;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Security.Principal;

namespace HHTools
{
	public partial class Dock_Thumbnails : HHDock.DockWindow
	{
        public ContentBrowserViewModel ModelView { get; private set; }


		public Dock_Thumbnails()
		{
			InitializeComponent();
        }

        public void SetDataContext(ContentBrowserViewModel mv)
        {
            this._Thumbnails.ModelView = mv;
            this._Thumbnails.DataContext = mv;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Takes the view model from the ContentBrowser singleton, so the caller does no setup.
            this.SetDataContext(ContentBrowser.Instance.ViewModel);

        }
	}
}
