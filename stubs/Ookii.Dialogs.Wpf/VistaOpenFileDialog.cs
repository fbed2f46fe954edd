// Stand-in for Ookii.Dialogs.Wpf's VistaOpenFileDialog (not served by the package registry). It
// hands on to WPF's Microsoft.Win32.OpenFileDialog.

namespace Ookii.Dialogs.Wpf
{
	/// <summary>Asks for one existing file to open.</summary>
	public class VistaOpenFileDialog
	{
		/// <summary>"Description|*.ext" pairs separated by '|'.</summary>
		public string Filter { get; set; }

		/// <summary>The chosen file.</summary>
		public string FileName { get; set; }

		/// <summary>True when a file was chosen (then <see cref="FileName"/> holds its full path), false when cancelled.</summary>
		public bool? ShowDialog()
		{
			string chosen = FileDialogs.Show(new Microsoft.Win32.OpenFileDialog(), Filter, FileName);
			if (chosen != null)
				FileName = chosen;
			return chosen != null;
		}
	}
}
