/*
 * Rewrites every ResourceModel path in the .pkfx files under the project folder so that it points
 * at an .fbx file in lower case. Values that already contain ".fbx" are kept. Others get their
 * extension changed, are lower-cased and lose "cache/", and the search restarts after each edit.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace HHTools
{
public class ConversionAction_20320 : ConversionAction
{
	public ConversionAction_20320() : base(1, 5, 5, 20320, false) {}

	public override string Description() { return "    Unifying mesh resource type"; }
	public override bool OnProcess(string basePath, string projectUserPath, HHTools.Utils.IOutputLogger logger)
	{
		if (basePath == null || basePath.Length <= 0)
			return false;

		try
		{
			bool error = true;

			// Captures the text between the quotes lazily, so it stops at the first closing quote
			// that is followed by a semicolon.
			m_ResourceModelRegex = new Regex(@"ResourceModel\s*=\s*""(?<value>(\s|.)*?)"";");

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

			var modelRscMatch = m_ResourceModelRegex.Match(newStr);
			while (modelRscMatch.Success)
			{
				bool goToNext = false;

				// The check is case-sensitive, so a value that holds only ".FBX" is still
				// rewritten.
				if (!modelRscMatch.Groups["value"].Value.Contains(".fbx"))
				{
					// For example, "Cache/Meshes/Rock.pkmm" becomes "cache/meshes/rock.fbx" here,
					// and then "meshes/rock.fbx" below.
					var modelRscValue = System.IO.Path.ChangeExtension(modelRscMatch.Groups["value"].Value, ".fbx").ToLower();
					if (!string.IsNullOrEmpty(modelRscValue))
					{
						if (modelRscValue.StartsWith("cache/"))
						{
							// Replace removes every "cache/" in the value, not only the leading
							// one.
							modelRscValue = modelRscValue.Replace("cache/", "");
						}
						newStr = newStr.Remove(modelRscMatch.Groups["value"].Index, modelRscMatch.Groups["value"].Length);
						newStr = newStr.Insert(modelRscMatch.Groups["value"].Index, modelRscValue);

						goToNext = true;
					}
				}

				// A rewritten value now contains ".fbx", so restarting from the top skips it and
				// the loop ends.
				if (goToNext)
					modelRscMatch = m_ResourceModelRegex.Match(newStr);
				else
					modelRscMatch = modelRscMatch.NextMatch();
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
	Regex m_ResourceModelRegex;
}


}
