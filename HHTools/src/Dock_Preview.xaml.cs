/*
 * Dockable panel that shows a preview of one content item. ShowPreview first empties _Container
 * and then adds a ContentBrowser_PreviewAnimation, but only for animation items, so any other
 * resource type leaves the panel blank. SetDataContext stores the view model in ModelView.
 */
#pragma warning disable 1591
namespace HHTools
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Forms;
	using HHDock;

	public partial class Dock_Preview : DockWindow
    {
        #region DP

        public ContentBrowserViewModel ModelView
        {
            get;
            private set;
        }
            
        #endregion DP

		#region Constructor & Dectructor
		public Dock_Preview()
		{
			this.InitializeComponent();
		}

		public void SetDataContext(ContentBrowserViewModel mv)
		{
			this.ModelView = mv;
		}
		#endregion

		#region Previews
        /// <summary>
        /// Each call replaces the previous preview, because Clear runs before the type check.
        /// </summary>
        public void ShowPreview(ContentBrowserItem item)
        {
            Clear();
            if(item.ResourceTypeID == HHTools.Resources.EResourceType.Animation)
            {
				_Container.Children.Add(new ContentBrowser_PreviewAnimation(item));
            }
            
        }

        public void Clear()
        {
            _Container.Children.Clear();
        }

		#endregion

	}

	}
