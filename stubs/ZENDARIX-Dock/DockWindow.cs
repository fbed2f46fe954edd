// Stand-in for the dock library (ZENDARIX-Dock, namespace HHDock), which is outside code that can't
// be had. A DockWindow is a content control that a DockSite shows as a tab at one of its sides.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace HHDock
{
	public class DockWindow : ContentControl
	{
		// Border (painting Background) around the content, so a Background set on a window shows.
		private static readonly ControlTemplate s_Template = MakeTemplate();

		// Set by the DockSite that holds the window.
		internal DockSite Site;
		internal eDockSide Side = eDockSide.Center;
		internal bool Floating;

		public DockWindow()
		{
			Template = s_Template;
		}

		private static ControlTemplate MakeTemplate()
		{
			FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
			border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
			border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
			border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
			border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
			return new ControlTemplate(typeof(DockWindow)) { VisualTree = border };
		}

		//
		// Properties
		//

		private static readonly DependencyProperty HeaderProperty =
			DependencyProperty.Register("Header", typeof(object), typeof(DockWindow), new PropertyMetadata(null));

		/// <summary>Text of the window's tab (and of its own window while floating).</summary>
		public object Header
		{
			get { return GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		private static readonly DependencyProperty CanCloseProperty =
			DependencyProperty.Register("CanClose", typeof(bool), typeof(DockWindow), new PropertyMetadata(true));

		/// <summary>While false, Close() does nothing and the tab shows no close button.</summary>
		public bool CanClose
		{
			get { return (bool)GetValue(CanCloseProperty); }
			set { SetValue(CanCloseProperty, value); }
		}

		/// <summary>Read by the windows themselves (a middle click closes a document while it is set).</summary>
		public bool AutoClose { get; set; }

		private static readonly DependencyProperty CanFloatProperty =
			DependencyProperty.Register("CanFloat", typeof(bool), typeof(DockWindow), new PropertyMetadata(true));

		/// <summary>While true, the tab's menu offers to move the window into a window of its own.</summary>
		public bool CanFloat
		{
			get { return (bool)GetValue(CanFloatProperty); }
			set { SetValue(CanFloatProperty, value); }
		}

		/// <summary>Set by callers, read by nothing: every window may be placed at the center (document) side.</summary>
		public bool CanDockAsDocument { get; set; }

		private static readonly DependencyProperty IsSelectedProperty =
			DependencyProperty.Register("IsSelected", typeof(bool), typeof(DockWindow),
				new PropertyMetadata(false, OnIsSelectedChanged));

		/// <summary>True while the window is the shown tab of its group; setting it brings the tab forward.</summary>
		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DockWindow w = (DockWindow)d;
			DockWindowGroup group = w.Parent as DockWindowGroup;
			if ((bool)e.NewValue && group != null && group.SelectedItem != w)
				group.SelectedItem = w;
		}

		private static readonly DependencyProperty VisibleProperty =
			DependencyProperty.Register("Visible", typeof(bool), typeof(DockWindow),
				new PropertyMetadata(true, OnVisibleChanged));

		/// <summary>False once the window is closed; setting it true shows the window again at its side.</summary>
		public bool Visible
		{
			get { return (bool)GetValue(VisibleProperty); }
			set { SetValue(VisibleProperty, value); }
		}

		private static void OnVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DockWindow w = (DockWindow)d;
			if (w.Site != null)
				w.Site.Place(w);
		}

		/// <summary>Tab text when no Header is set: the name without its underscores.</summary>
		internal string FallbackTitle
		{
			get { return Name.Replace('_', ' ').Trim(); }
		}

		//
		// Events
		//

		private static readonly RoutedEvent ClosingEvent =
			EventManager.RegisterRoutedEvent("Closing", RoutingStrategy.Direct,
				typeof(CancelSourceRoutedEventHandler), typeof(DockWindow));

		/// <summary>Raised by Close() before the window is hidden; setting Cancel keeps it open.</summary>
		public event CancelSourceRoutedEventHandler Closing
		{
			add { AddHandler(ClosingEvent, value); }
			remove { RemoveHandler(ClosingEvent, value); }
		}

		private static readonly RoutedEvent ClosedEvent =
			EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Direct,
				typeof(RoutedEventHandler), typeof(DockWindow));

		/// <summary>Raised by Close() once the window is hidden.</summary>
		public event RoutedEventHandler Closed
		{
			add { AddHandler(ClosedEvent, value); }
			remove { RemoveHandler(ClosedEvent, value); }
		}

		//
		// Methods
		//

		/// <summary>
		/// Hides the window (it stays registered in its site and can be shown again with Visible).
		/// Nothing happens while CanClose is false, when the window is already hidden, or when a
		/// Closing handler cancels.
		/// </summary>
		public void Close()
		{
			if (!CanClose || !Visible)
				return;

			CancelSourceRoutedEventArgs closing = new CancelSourceRoutedEventArgs(ClosingEvent, this);
			RaiseEvent(closing);
			if (closing.Cancel)
				return;

			Visible = false;
			RaiseEvent(new RoutedEventArgs(ClosedEvent, this));
		}

		/// <summary>
		/// Gives keyboard focus to the element the content marks as focused (FocusManager), or else
		/// to the first focusable element of the content. Waits for layout when the window has just
		/// been placed.
		/// </summary>
		public void FocusContent()
		{
			if (IsLoaded && IsVisible)
				FocusContentNow();
			else
				Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(FocusContentNow));
		}

		private void FocusContentNow()
		{
			DependencyObject content = Content as DependencyObject;
			if (content == null)
				return;

			IInputElement marked = FocusManager.GetFocusedElement(content);
			if (marked != null && Keyboard.Focus(marked) == marked)
				return;

			UIElement element = content as UIElement;
			if (element == null)
				return;
			if (!element.Focus())
				element.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
		}
	}
}
