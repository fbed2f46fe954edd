/*
 * Patches particle scripts and node fields in every .pkfx file under the project folder. Three
 * script identifiers become member accesses, one field is renamed, and a SampleRawValues line is
 * added before each TextureResource assignment. A file is written only when its text changed, and
 * the result is true only if every file succeeded.
 */
namespace HHTools
{
public class ConversionAction_23998 : ConversionAction
{
	public ConversionAction_23998() : base(1,8,0,23998, true)	{}

	public override string Description() { return "    Scripts : will patch particle-scripts and replace the following:\n      'SpawnerLifeRatio' --> 'spawner.LifeRatio'\n      'SpawnerRunningTime' --> 'spawner.Age'\n      'CurrentDate' --> 'scene.Time'\n    Renamed some fields in various nodes:\n      'UseVelocityOrientedSpawnMatrix' --> 'UseOrientedSpawnMatrix'"; }

	public override bool	OnProcess(string basePath, string projectUserPath, HHTools.Utils.IOutputLogger logger)
	{
		if (basePath == null || basePath.Length <= 0)
			return false;

		try
		{
			bool error = true;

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

	public bool UpdateFile(string filePath, HHTools.Utils.IOutputLogger logger)
	{
		try
		{
			RunCommandLineBeforeUpgrading(filePath);

			string originalStr = System.IO.File.ReadAllText(filePath);
			string newStr = originalStr;

			// Replacements in scripts :
			newStr = System.Text.RegularExpressions.Regex.Replace(newStr, @"\bSpawnerLifeRatio\b", "spawner.LifeRatio", System.Text.RegularExpressions.RegexOptions.Multiline);
			// Each \b pair limits matches to whole identifiers, so "SpawnerRunningTime" changes
			// but "SpawnerRunningTimeMax" does not.
			newStr = System.Text.RegularExpressions.Regex.Replace(newStr, @"\bSpawnerRunningTime\b", "spawner.Age", System.Text.RegularExpressions.RegexOptions.Multiline);
			newStr = System.Text.RegularExpressions.Regex.Replace(newStr, @"\bCurrentDate\b", "scene.Time", System.Text.RegularExpressions.RegexOptions.Multiline);

			// Renamed variables :
			newStr = newStr.Replace("UseVelocityOrientedSpawnMatrix = ", "UseOrientedSpawnMatrix = ");
			// Inserts "SampleRawValues = false;" and a tab-indented new line before every
			// "TextureResource = ", so the texture keeps its assignment on its own line. Every
			// occurrence gets the line, whatever node it is in.
			newStr = newStr.Replace("TextureResource = ", "SampleRawValues = false;\n	TextureResource = ");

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
}


}
