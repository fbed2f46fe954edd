/*
 * Replaces the old parent-field syntax in every .pkfx file under the project folder with "parent."
 * access, writing a file only when its text changed. The result is true only if every file
 * succeeded.
 */
namespace HHTools
{
public class ConversionAction_20386 : ConversionAction
{
	public ConversionAction_20386() : base(1,5,5,20386, true)	{}

	public override string Description() { return "    Parent-Fields : Replaced old '__Parent_FieldName' syntax by 'parent.FieldName' inside particle-scripts.\n    (will patch particle-scripts)"; }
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
			// Order matters: "__Parent_Velocity" first becomes "parent.Velocity", then any
			// remaining capitalised "Parent." is lower-cased. Both are plain text replacements
			// with no word boundary.
			string newStr = originalStr.Replace("__Parent_", "parent.");
			newStr = newStr.Replace("Parent.",					"parent.");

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
