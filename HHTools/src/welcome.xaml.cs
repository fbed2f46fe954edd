/*
 * Welcome window bound to the shared user info. Dragging the title bar moves it, and eight edge
 * and corner thumbs resize it through one helper. Link handlers open web pages through the shell,
 * and the closed handler saves the user info.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace HHTools
{
	public partial class WelcomeDialog : Window
	{
		public WelcomeDialog()
		{
			DataContext = Editor.UserInfos;
			InitializeComponent();
		}

		private void m_BorderTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove only works while the left button is down, which this event ensures.
			DragMove();
		}

		private void m_ThumbSizeTopNWSE_DragDelta(object sender, DragDeltaEventArgs e)
		{
			// Each thumb passes top/left deltas in the first point and right/bottom deltas in the
			// second, zeroing the axes it does not move. This corner passes both deltas first.
			ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, e.VerticalChange), new Point(0, 0), this);
		}

		private void m_ThumbSizeTopNS_DragDelta(object sender, DragDeltaEventArgs e)
		{
			ControlsHelper.ResizeWindow(new Point(0, e.VerticalChange), new Point(0, 0), this);
		}

		private void m_ThumbSizeTopNESW_DragDelta(object sender, DragDeltaEventArgs e)
		{
			// Top-right corner: the vertical change goes with the top edge, the horizontal change
			// with the right edge.
			ControlsHelper.ResizeWindow(new Point(0, e.VerticalChange), new Point(e.HorizontalChange, 0), this);
		}

		private void m_ThumbSizeLeftWE_DragDelta(object sender, DragDeltaEventArgs e)
		{
			ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, 0), new Point(0, 0), this);
		}

		private void m_ThumbSizeRightWE_DragDelta(object sender, DragDeltaEventArgs e)
		{
			ControlsHelper.ResizeWindow(new Point(0, 0), new Point(e.HorizontalChange, 0), this);
		}

		private void m_ThumbSizeBottomNESW_DragDelta(object sender, DragDeltaEventArgs e)
		{
			// Bottom-left corner: the horizontal change goes with the left edge, the vertical
			// change with the bottom edge.
			ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, 0), new Point(0, e.VerticalChange), this);
		}

		private void m_ThumbSizeBottomNS_DragDelta(object sender, DragDeltaEventArgs e)
		{
			ControlsHelper.ResizeWindow(new Point(0, 0), new Point(0, e.VerticalChange), this);
		}

		private void m_ThumbSizeBottomNWSE_DragDelta(object sender, DragDeltaEventArgs e)
		{
			ControlsHelper.ResizeWindow(new Point(0, 0), new Point(e.HorizontalChange, e.VerticalChange), this);
		}

		void OnClose(object sender, RoutedEventArgs e) { Close(); }
		/// <summary>
		/// UseShellExecute makes the shell open each address in its default handler. On .NET Core,
		/// Process.Start cannot open a URL without it.
		/// </summary>
		void OnClickWiki(object sender, RoutedEventArgs e) { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.product.example/wiki/index.php/Main_Page") { UseShellExecute = true }); }
		void OnClickAnswers(object sender, RoutedEventArgs e) { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://answers.product.example") { UseShellExecute = true }); }
		void OnClickWebsite(object sender, RoutedEventArgs e) { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.product.example") { UseShellExecute = true }); }
		void OnClickYoutube(object sender, RoutedEventArgs e) { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.youtube.com/user/ExampleStudio") { UseShellExecute = true }); }

		void OnDialogClosed(object sender, EventArgs e)
		{
			// Saves the user info this window is bound to, keeping edits made through its
			// bindings.
			Editor.UserInfos.Save();
		}
	}
}
