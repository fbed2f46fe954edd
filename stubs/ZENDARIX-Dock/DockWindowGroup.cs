// Stand-in for the dock library (ZENDARIX-Dock, namespace HHDock), which is outside code that can't
// be had. A DockWindowGroup is the tab control that holds the shown windows of one side of a
// DockSite, or the one window of a floating window; it is the Parent of the windows it holds.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace HHDock
{
	public class DockWindowGroup : TabControl
	{
		private static readonly BooleanToVisibilityConverter s_BoolToVisibility = new BooleanToVisibilityConverter();

		/// <summary>True for the group of a window floating in a window of its own.</summary>
		public bool IsFloating { get; internal set; }

		// The window that holds a floating group.
		internal Window Host;

		// Tabs carry the window's header text, a close button and a Float/Dock/Close menu.
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);

			TabItem tab = (TabItem)element;
			DockWindow w = (DockWindow)item;

			TextBlock text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
			text.SetBinding(TextBlock.TextProperty,
				new Binding("Header") { Source = w, TargetNullValue = w.FallbackTitle });

			Button close = new Button
			{
				Content = "\u00D7",
				Padding = new Thickness(3, 0, 3, 0),
				Margin = new Thickness(6, 0, 0, 0),
				BorderThickness = new Thickness(0),
				Background = null,
				Focusable = false,
				ToolTip = "Close",
			};
			close.SetBinding(VisibilityProperty,
				new Binding("CanClose") { Source = w, Converter = s_BoolToVisibility });
			close.Click += (s, e) => w.Close();

			StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
			header.Children.Add(text);
			header.Children.Add(close);
			tab.Header = header;
			tab.ContextMenu = MakeMenu(w);
		}

		private ContextMenu MakeMenu(DockWindow w)
		{
			ContextMenu menu = new ContextMenu();
			if (IsFloating)
			{
				MenuItem dock = new MenuItem { Header = "Dock" };
				dock.Click += (s, e) => w.Site.SetFloating(w, false);
				menu.Items.Add(dock);
			}
			else
			{
				MenuItem floating = new MenuItem { Header = "Float" };
				floating.SetBinding(IsEnabledProperty, new Binding("CanFloat") { Source = w });
				floating.Click += (s, e) => w.Site.SetFloating(w, true);
				menu.Items.Add(floating);
			}
			MenuItem close = new MenuItem { Header = "Close" };
			close.SetBinding(IsEnabledProperty, new Binding("CanClose") { Source = w });
			close.Click += (s, e) => w.Close();
			menu.Items.Add(close);
			return menu;
		}

		// Keeps each window's IsSelected in step with the shown tab.
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			foreach (object removed in e.RemovedItems)
			{
				// A window moved to another group and selected there stays selected.
				DockWindow w = removed as DockWindow;
				DockWindowGroup now = w == null ? null : w.Parent as DockWindowGroup;
				if (w != null && (now == null || now == this || now.SelectedItem != w))
					w.IsSelected = false;
			}
			foreach (object added in e.AddedItems)
			{
				DockWindow w = added as DockWindow;
				if (w != null)
					w.IsSelected = true;
			}
		}
	}
}
