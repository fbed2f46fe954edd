using System;
using HHDock;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools.Editors
{
	/// <summary>
	/// A tool window contiaining a DockableEditor
	/// </summary>
	public class EditorDocumentContent : DockWindow
	{
		//
		// Members
		//

		private DockableEditor  m_Editor;
		private DockPanel       m_DockPanel;
		public DockPanel        m_Status;
		public ToolBarTray      m_Tray;

		//
		// Handlers
		//

		public KeyboardFocusChangedEventHandler m_GotFocusHandler;
		public KeyboardFocusChangedEventHandler m_LostFocusHandler;
		

		//
		// Constructors
		//

		public EditorDocumentContent(DockableEditor ed)
		{
			CanClose   = false;
			AutoClose  = true;

			// Root panels
			Name        = "_EditorDocumentContent";
			m_DockPanel = new DockPanel();
			AddChild(m_DockPanel);
			Background = new SolidColorBrush(Colors.AliceBlue);
			
			// Toolbar
			m_Tray            = new ToolBarTray();
			m_Tray.Focusable  = true;

			// Status bar
			m_Status          = new DockPanel();
			m_Status.Focusable = false;
			
			// Main editor panel
			m_Editor            = ed;
			this.CanFloat       = true; // Dock windows can't be floated when empty until after setting at least the Editor
			this.CanClose       = true; // Dock windows can't be closed when empty until after setting at least the Editor
			m_Editor.Focusable  = true;

			// Must do after creation
			FocusManager.SetFocusedElement(this.Content as DependencyObject, m_Editor);
			Attach();

			// Event
			Closed  += new RoutedEventHandler(_Closed);
			Closing += new CancelSourceRoutedEventHandler(_Closing);
		}

		public bool IsFloating()
		{
			return Parent is DockWindowGroup && ((DockWindowGroup)Parent).IsFloating;
		}

		/// <summary>
		/// Manage middle button closing
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);

			// A middle click closes the window only while AutoClose is set.
			if (this.AutoClose && e.ChangedButton == MouseButton.Middle)
			{
				// The click must fall inside this window's own bounds.
				if (new Rect(RenderSize).Contains(e.GetPosition(this)))
				{
					Close();
					e.Handled = true;
				}
			}
		}

		private void _Closing(object sender, CancelSourceRoutedEventArgs e)
		{
			// The editor can veto closing; a false result cancels it.
			bool canClose = m_Editor.OnClosing();
			if (!canClose)
			{
				e.Cancel = true;
			}
		}

		private void _Closed(object sender, RoutedEventArgs e)
		{
			m_Editor.OnClosed();
		}

		public void Attach()
		{
			// Clearing first lets Attach run again after Detach without duplicate children. The
			// two inserts at index 0 leave the status bar before the tray. The editor is added
			// last, so it fills the space left between the bars.
			m_DockPanel.Children.Clear();
			m_DockPanel.Children.Insert(0, m_Tray);
			m_DockPanel.Children.Insert(0, m_Status);
			DockPanel.SetDock(m_Tray, Dock.Top);
			DockPanel.SetDock(m_Status, Dock.Bottom);
			m_DockPanel.Children.Add(m_Editor);
		}

		/// <summary>
		/// Only the editor is removed, and Attach puts it back with both bars.
		/// </summary>
		public void Detach()
		{
			m_DockPanel.Children.Remove(m_Editor);
		}
	}
}
