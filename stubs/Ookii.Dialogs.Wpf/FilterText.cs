// Stand-in for Ookii.Dialogs.Wpf (not served by the package registry): shared filter handling for
// the file dialogs, which hand on to WPF's Microsoft.Win32 dialogs.
using System;

namespace Ookii.Dialogs.Wpf
{
	internal static class FilterText
	{
		/// <summary>
		/// Trims the blanks around each description and pattern, so "Package | *.pkkg"
		/// filters on "*.pkkg" and the framework dialog can add that extension to a bare name.
		/// Null stays null.
		/// </summary>
		public static string Normalize(string filter)
		{
			if (string.IsNullOrEmpty(filter))
				return filter;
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
			return string.Join("|", parts);
		}
	}
}
