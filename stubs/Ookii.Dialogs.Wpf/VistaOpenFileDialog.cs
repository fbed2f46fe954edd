// Stand-in for Ookii.Dialogs.Wpf's VistaOpenFileDialog (not served by the package registry). It
// hands on to WPF's Microsoft.Win32.OpenFileDialog.
using System;

namespace Ookii.Dialogs.Wpf
{
	/// <summary>Asks for one existing file to open.</summary>
	public class VistaOpenFileDialog
	{
		/// <summary>"Description|*.ext" pairs separated by '|'.</summary>
		public string Filter { get; set; }

		/// <summary>The chosen file; set before showing to propose a name.</summary>
		public string FileName { get; set; }

		/// <summary>
		/// Shows the dialog, owned by the application's active window. True when a file was chosen
		/// (then <see cref="FileName"/> holds its full path), false when cancelled.
		/// </summary>
		public bool? ShowDialog()
		{
			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.Filter = FilterText.Normalize(Filter);
			if (!string.IsNullOrEmpty(FileName))
				dialog.FileName = FileName;
			bool? result = dialog.ShowDialog();
			if (result == true)
				FileName = dialog.FileName;
			return result;
		}
	}
}
