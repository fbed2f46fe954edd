// Stand-in for the dock library (ZENDARIX-Dock, namespace HHDock), which is outside code that can't
// be had. Arguments of DockWindow.Closing: a handler sets Cancel to keep the window open.
using System.Windows;

namespace HHDock
{
	public delegate void CancelSourceRoutedEventHandler(object sender, CancelSourceRoutedEventArgs e);

	public class CancelSourceRoutedEventArgs : RoutedEventArgs
	{
		internal CancelSourceRoutedEventArgs(RoutedEvent routedEvent, object source)
			: base(routedEvent, source)
		{
		}

		public bool Cancel { get; set; }

		protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
		{
			((CancelSourceRoutedEventHandler)genericHandler)(genericTarget, this);
		}
	}
}
