// Stand-in for Ookii.Dialogs.Wpf's VistaSaveFileDialog (not served by the package registry). It
// hands on to WPF's Microsoft.Win32.SaveFileDialog.

namespace Ookii.Dialogs.Wpf
{
	/// <summary>Asks for a file name to save to; confirms before overwriting an existing file.</summary>
	public class VistaSaveFileDialog
	{
		/// <summary>"Description|*.ext" pairs separated by '|'.</summary>
		public string Filter { get; set; }

		/// <summary>The chosen file; set before showing to propose a name.</summary>
		public string FileName { get; set; }

		/// <summary>True when a file was chosen (then <see cref="FileName"/> holds its full path), false when cancelled.</summary>
		public bool? ShowDialog()
		{
			string chosen = FileDialogs.Show(new Microsoft.Win32.SaveFileDialog(), Filter, FileName);
			if (chosen != null)
				FileName = chosen;
			return chosen != null;
		}
	}
}
