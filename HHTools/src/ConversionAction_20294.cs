/*
 * Folds the BackdropOffset of each 3D model backdrop in the .pkfx files under the project folder
 * into that backdrop's Position. OnProcess builds three regexes, and UpdateFile then walks every
 * model backdrop node. For each one, the offset line is removed and its three components are added
 * to an existing three-component Position, or written as a new Position line when none can be
 * used. After each edit the search restarts from the top, because earlier match positions no
 * longer fit the changed text.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;


namespace HHTools
{


public class ConversionAction_20294 : ConversionAction
{
	public ConversionAction_20294() : base(1,5,5,20294, false)	{}

	public override string Description() { return "    Removes BackdropOffset from Model3D backdrops"; }
	public override bool OnProcess(string basePath, string projectUserPath, HHTools.Utils.IOutputLogger logger)
	{
		// A missing or empty path is reported as failure.
		if (basePath == null || basePath.Length <= 0)
			return false;

		try
		{
			bool error = true;

			// The content ends at the first closing brace followed by a non-semicolon, so nested
			// "};" blocks don't cut the node short.
			m_Model3DBackdropRegex = new Regex(@"CNEdEditorBackdrop_Model3D\s+\$LOCAL\$/(.*)\s\{(?<content>(\s|.)*?)}[^;]", RegexOptions.Multiline | RegexOptions.Compiled);
			m_BackdropOffsetRegex = new Regex(@"BackdropOffset\s*=\s*float3\((?<values>(\s|.)*?)\);", RegexOptions.Multiline | RegexOptions.Compiled);
			m_PositionRegex = new Regex(@"Position\s*=\s*float3\((?<values>(\s|.)*?)\);", RegexOptions.Multiline | RegexOptions.Compiled);

			var files = System.IO.Directory.EnumerateFiles(basePath, "*.pkfx", System.IO.SearchOption.AllDirectories);
			foreach (var filePath in files)
			{
				error &= UpdateFile(filePath, logger);
			}

			return error;
		}
		catch (System.Exception e)
		{
			NotifyException(e, logger);
		}
		return false;
	}

	private bool UpdateFile(string filePath, HHTools.Utils.IOutputLogger logger)
	{
		try
		{
			RunCommandLineBeforeUpgrading(filePath);

			string originalStr = System.IO.File.ReadAllText(filePath);
			string newStr = originalStr;

			if (!string.IsNullOrEmpty(originalStr))
			{
				var bdMatch = m_Model3DBackdropRegex.Match(newStr);
				while (bdMatch.Success)
				{
					bool goToNext = false;

					string bdContent = bdMatch.Groups["content"].Value;
					var offsetMatch = m_BackdropOffsetRegex.Match(bdContent);
					if (offsetMatch.Success)
					{
						// Values are split on commas and spaces, so "1, 2.5, -3" yields three
						// parts. Any other count leaves the node unchanged, and the scan moves on.
						var offsetValues = offsetMatch.Groups["values"].Value.Split(new[] { ',', ' '}, System.StringSplitOptions.RemoveEmptyEntries);
						bdContent = bdContent.Remove(offsetMatch.Index, offsetMatch.Length);

						// This search runs after the offset was removed, so its indexes fit the
						// shortened bdContent.
						var posMatch = m_PositionRegex.Match(bdContent);
						if (offsetValues.Length == 3)
						{
							// If the backdrop has a Position, sum both vectors and update it directly
							// Else insert the offset as the backdrop Position

							bool positionUpdated = false;
							if (posMatch.Success)
							{
								var posValues = posMatch.Groups["values"].Value.Split(new[] { ',', ' '}, System.StringSplitOptions.RemoveEmptyEntries);
								if (posValues.Length == 3)
								{
									for (int i = 0; i < 3; ++i)
									{
										// Invariant culture keeps "." as the decimal separator on
										// any machine, and a part that isn't a number throws and
										// fails the whole file. For example, Position 10, 0, 5
										// plus offset 1, 2, -1 gives "11, 2, 4".
										var newValue = float.Parse(posValues[i], CultureInfo.InvariantCulture) + float.Parse(offsetValues[i], CultureInfo.InvariantCulture);
										posValues[i] = newValue.ToString(CultureInfo.InvariantCulture);
									}

									bdContent = bdContent.Remove(posMatch.Groups["values"].Index, posMatch.Groups["values"].Length);
									bdContent = bdContent.Insert(posMatch.Groups["values"].Index, posValues[0] + ", " + posValues[1] + ", " + posValues[2]);

									positionUpdated = true;
								}
							}

							if (!positionUpdated)
							{
								// The new line is appended right after the node's last content.
								bdContent += "Position = float3(" + offsetValues[0] + ", " + offsetValues[1] + ", " + offsetValues[2] + ");\n";
							}

							newStr = newStr.Remove(bdMatch.Groups["content"].Index, bdMatch.Groups["content"].Length);
							newStr = newStr.Insert(bdMatch.Groups["content"].Index, bdContent);

							goToNext = true;
						}
					}

					// After an edit the scan restarts from the top. An updated node has no offset
					// left, so later passes step past it and the loop ends.
					if (!goToNext)
						bdMatch = bdMatch.NextMatch();
					else
						bdMatch = m_Model3DBackdropRegex.Match(newStr);
				}
			}

			if (newStr != originalStr)
			{
				WriteFile(filePath, newStr, logger);
			}
		}
		catch (System.Exception e)
		{
			NotifyException(e, logger);
			return false;
		}
		return true;
	}

	private delegate bool _ValidateFileForReplacement(string path);
	Regex m_Model3DBackdropRegex, m_BackdropOffsetRegex, m_PositionRegex;
}


}
