// Stand-in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog (not served by the package registry).
// It hands on to WPF's Microsoft.Win32.OpenFolderDialog.

namespace Ookii.Dialogs.Wpf
{
	/// <summary>Asks for a folder.</summary>
	public class VistaFolderBrowserDialog
	{
		/// <summary>The chosen folder; set before showing, the folder the dialog starts in.</summary>
		public string SelectedPath { get; set; }

		/// <summary>
		/// Shows the dialog, owned by the application's active window. True when a folder was chosen
		/// (then <see cref="SelectedPath"/> holds its full path), false when cancelled.
		/// </summary>
		public bool? ShowDialog()
		{
			Microsoft.Win32.OpenFolderDialog dialog = new Microsoft.Win32.OpenFolderDialog();
			if (!string.IsNullOrEmpty(SelectedPath))
				dialog.InitialDirectory = SelectedPath;
			bool? result = dialog.ShowDialog();
			if (result == true)
				SelectedPath = dialog.FolderName;
			return result;
		}
	}
}
