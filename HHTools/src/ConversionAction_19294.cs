/*
 * Renames the project file PopcornSettings.xml in the project root to PopcornProject.xml and
 * renames its root element to match. Nothing is done when the old file is absent. A failed rename
 * skips the content rewrite and returns false.
 */
namespace HHTools
{


public class ConversionAction_19294 : ConversionAction
{
	public ConversionAction_19294() : base(1,5,5,19294, false)	{}

	public override string				Description() { return "    Changed project filename :\n    PopcornSettings.xml \t -> PopcornProject.xml"; }
	public override bool				OnProcess(string basePath, string projectUserPath, HHTools.Utils.IOutputLogger logger)
	{
		if (!System.IO.File.Exists(basePath + "/PopcornSettings.xml"))
			return true;

		bool bOk = RenameFileInFolder(basePath, "PopcornSettings.xml", "PopcornProject.xml", logger);
		if (bOk)
		{
			string projectPath = basePath + "/PopcornProject.xml";
			try
			{
				string projectXmlContent = System.IO.File.ReadAllText(projectPath);
				// The opening pattern has no closing bracket, so a root tag that carries
				// attributes is renamed as well.
				projectXmlContent = projectXmlContent.Replace("<PopcornSettings", "<PopcornProject");
				projectXmlContent = projectXmlContent.Replace("</PopcornSettings>", "</PopcornProject>");
				WriteFile(projectPath, projectXmlContent, logger);
			}
			catch (System.Exception e)
			{
				NotifyException(e, logger);
				bOk = false;
			}
		}
		
		return bOk;
	}
	private bool RenameFileInFolder(string folder, string oldFilename, string newFilename, HHTools.Utils.IOutputLogger logger)
	{
		// A missing folder is treated as nothing to rename and counts as success.
		if (!System.IO.Directory.Exists(folder))
			return true;

		bool bOk = true;
		try
		{
			string oldPath = HHTools.Utils.UTPath.NormalizePath(folder + "/" + oldFilename, false);
			string newPath = HHTools.Utils.UTPath.NormalizePath(folder + "/" + newFilename, false);

			if (System.IO.File.Exists(oldPath))
			{
				try
				{
					// Any file already at the target name is removed first so that the move cannot
					// collide with it.
					DeleteFile(newPath, logger);
					MoveFile(oldPath, newPath, logger);
				}
				catch (System.Exception e)
				{
					NotifyException(e, logger);
					bOk = false;
				}
			}
		}
		catch (System.Exception e)
		{
			NotifyException(e, logger);
			bOk = false;
		}

		return bOk;
	}
	private delegate bool				_ValidateFileForReplacement(string path);
}

}
