/*
 * Rewrites the axis system value in each PopcornProject.xml found under the project folder,
 * mapping old axis system names to names built from handedness and up axis. Only the exact
 * <AxisSystem> elements listed below change, and a file is written only when its text differs.
 */
namespace HHTools
{
public class ConversionAction_20010 : ConversionAction
{
	public ConversionAction_20010() : base(1,5,5,20010, false)	{}

	public override string Description() { return "    Updates PopcornProject.xml"; }
	public override bool OnProcess(string basePath, string projectUserPath, HHTools.Utils.IOutputLogger logger)
	{
		// An empty or missing path is treated as nothing to do and counts as success.
		if (basePath == null || basePath.Length <= 0)
			return true;

		try
		{
			var popcornProjectPath = HHTools.Utils.Tools.FindFile(basePath, "PopcornProject.xml");

			// A project with no PopcornProject.xml is logged as an error but still counts as
			// success.
			if(popcornProjectPath.Count == 0)
			{
				logger.AddMessageLog(HHTools.Utils.ELogSeverity.Error, Revision.ToString(), "could not find PopcornProject.xml file in project : " + basePath);
				return true;
			}

			foreach (var i_filePath in popcornProjectPath)
			{
				RunCommandLineBeforeUpgrading(i_filePath);
				string originalStr = System.IO.File.ReadAllText(i_filePath);
				string newStr = originalStr;

				// Replace AxisSystem
				newStr = newStr.Replace("<AxisSystem>Axis_MayaZUp</AxisSystem>",				"<AxisSystem>Axis_RightHand_Z_Up</AxisSystem>");
				newStr = newStr.Replace("<AxisSystem>Axis_MayaYUp</AxisSystem>",				"<AxisSystem>Axis_RightHand_Y_Up</AxisSystem>");
				// Several old names collapse to one new name. For example, both Axis_Max and
				// Axis_MotionBuilder become Axis_LeftHand_Z_Up.
				newStr = newStr.Replace("<AxisSystem>Axis_Max</AxisSystem>",					"<AxisSystem>Axis_LeftHand_Z_Up</AxisSystem>");
				newStr = newStr.Replace("<AxisSystem>Axis_MotionBuilder</AxisSystem>",			"<AxisSystem>Axis_LeftHand_Z_Up</AxisSystem>");

				newStr = newStr.Replace("<AxisSystem>Axis_OpenGL</AxisSystem>",					"<AxisSystem>Axis_RightHand_Y_Up</AxisSystem>");
				newStr = newStr.Replace("<AxisSystem>Axis_DirectX</AxisSystem>",				"<AxisSystem>Axis_LeftHand_Y_Up</AxisSystem>");
				newStr = newStr.Replace("<AxisSystem>Axis_Lightwave</AxisSystem>",				"<AxisSystem>Axis_RightHand_Y_Up</AxisSystem>");

				// Files that need no change are not rewritten.
				if(newStr != originalStr)
				{
					WriteFile(i_filePath, newStr, logger);
				}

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
}


}
