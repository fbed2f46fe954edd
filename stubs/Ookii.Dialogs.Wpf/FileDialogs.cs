// Stand-in for Ookii.Dialogs.Wpf (not served by the package registry): what the open and save file
// dialogs share; both hand on to WPF's Microsoft.Win32 dialogs.

namespace Ookii.Dialogs.Wpf
{
	internal static class FileDialogs
	{
		/// <summary>
		/// Shows <paramref name="dialog"/>, owned by the application's active window, with the filter's
		/// blanks trimmed around each description and pattern ("Package | *.pkkg" filters on "*.pkkg")
		/// and <paramref name="fileName"/> proposed. Gives the chosen file's full path, or null when
		/// cancelled.
		/// </summary>
		public static string Show(Microsoft.Win32.FileDialog dialog, string filter, string fileName)
		{
			string[] parts = filter.Split('|');
			for (int i = 0; i < parts.Length; i++)
			{
				if (i % 2 == 0)
				{
					parts[i] = parts[i].Trim();
					continue;
				}
				string[] patterns = parts[i].Split(';');
				for (int j = 0; j < patterns.Length; j++)
					patterns[j] = patterns[j].Trim();
				parts[i] = string.Join(";", patterns);
			}
			dialog.Filter = string.Join("|", parts);
			dialog.FileName = fileName;
			return dialog.ShowDialog() == true ? dialog.FileName : null;
		}
	}
}
