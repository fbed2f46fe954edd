// Stand-in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog (not served by the package registry).
// It hands on to WPF's Microsoft.Win32.OpenFolderDialog.
using System;
using System.IO;

namespace Ookii.Dialogs.Wpf
{
	/// <summary>Asks for a folder.</summary>
	public class VistaFolderBrowserDialog
	{
		/// <summary>
		/// The chosen folder. Set before showing, it says where the dialog starts: a path ending in
		/// a separator opens that folder; otherwise the dialog opens its parent with the folder's
		/// name filled in.
		/// </summary>
		public string SelectedPath { get; set; }

		/// <summary>
		/// Shows the dialog, owned by the application's active window. True when a folder was chosen
		/// (then <see cref="SelectedPath"/> holds its full path), false when cancelled.
		/// </summary>
		public bool? ShowDialog()
		{
			Microsoft.Win32.OpenFolderDialog dialog = new Microsoft.Win32.OpenFolderDialog();
			string start = SelectedPath;
			if (!string.IsNullOrEmpty(start))
			{
				try
				{
					string parent = Path.GetDirectoryName(start);
					string name = Path.GetFileName(start);
					if (string.IsNullOrEmpty(name))
					{
						// "C:\project\" or a root: open that folder itself.
						if (Directory.Exists(start))
							dialog.InitialDirectory = start;
					}
					else
					{
						if (!string.IsNullOrEmpty(parent) && Directory.Exists(parent))
							dialog.InitialDirectory = parent;
						dialog.FolderName = name;
					}
				}
				catch (ArgumentException)
				{
					// A path that is not valid only loses the starting place.
				}
			}
			bool? result = dialog.ShowDialog();
			if (result == true)
				SelectedPath = dialog.FolderName;
			return result;
		}
	}
}
