/*
 * Adds a global light backdrop to every .pkfx file under the project folder that has a backdrop
 * list but no light backdrop yet. UpdateFile finds the backdrop list node and adds
 * "$LOCAL$/_Backdrop_Light" to its 3D scene layers. It then appends a light factory node and the
 * light node that points to it. Files without a backdrop list, or with a light backdrop already,
 * are left untouched and count as success. The regexes are created in OnProcess, which must run
 * before UpdateFile.
 */
namespace HHTools
{


public class ConversionAction_19840 : ConversionAction
{
	public ConversionAction_19840() : base(1,5,5,19840, false)	{}

	public override string Description() { return "    Added new 'Light' backdrop type"; }
	public override bool OnProcess(string basePath, string projectUserPath, HHTools.Utils.IOutputLogger logger)
	{
		try
		{
			// The content ends at the first closing brace followed by a non-semicolon, so inner "{
			// ... };" layer lists stay inside the match.
			m_BackdropListRegex = new System.Text.RegularExpressions.Regex(@"CNEdEditorBackdrop_List\s+\$LOCAL\$/(.*)\s\{(?<content>(\s|.)*?)}[^;]", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Compiled);
			// The layers group is the text between the braces of SceneLayers3D. The regex runs on
			// the list content only, so its indexes are relative to that content.
			m_SceneLayers3DRegex = new System.Text.RegularExpressions.Regex(@"\s*SceneLayers3D\s*=\s*\{(?<layers>(\s|.)*?)};[^;]", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Compiled);

			// Starts true and is ANDed with each file's result, so it ends false if any file
			// fails.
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
	private bool UpdateFile(string file, HHTools.Utils.IOutputLogger logger)
	{
		try
		{
			RunCommandLineBeforeUpgrading(file);

			string originalStr = System.IO.File.ReadAllText(file);
			// A light backdrop already in the file marks it as upgraded.
			if (!originalStr.Contains("CNEdEditorBackdrop_Light"))
			{
				string content = "";
				string lightLayerStr = "";
			

				var match = m_BackdropListRegex.Match(originalStr);
				if (match.Success && !string.IsNullOrEmpty(match.Value))
				{
					content = match.Groups["content"].Value;

					var layers3Dmatch = m_SceneLayers3DRegex.Match(content);
				
					// Without an existing SceneLayers3D block, a new block referencing the
					// light is added to the backdrop list.
					if (layers3Dmatch.Success && !string.IsNullOrEmpty(layers3Dmatch.Value))
					{
						// The existing entries are kept and the light entry is appended after
						// them, followed by a tab so that the closing brace stays indented.
						content = content.Remove(layers3Dmatch.Groups["layers"].Index, layers3Dmatch.Groups["layers"].Length);
						lightLayerStr = layers3Dmatch.Groups["layers"].Value;
						lightLayerStr += "\t\"$LOCAL$/_Backdrop_Light\",\n	";
						content = content.Insert(layers3Dmatch.Groups["layers"].Index, lightLayerStr);
					}
					else
					{
						content += "\tSceneLayers3D = {\n\t\t\"$LOCAL$/_Backdrop_Light\",\n\t};\n";
					}

					// Insert new backdrop infos
					originalStr = originalStr.Remove(match.Groups["content"].Index, match.Groups["content"].Length);
					// The content is replaced at the list's original position before anything is
					// appended, because the group index refers to the unedited text.
					originalStr = originalStr.Insert(match.Groups["content"].Index, content);

					// The factory name must match the LightFactory value written into the light
					// node below.
					originalStr += "CNEdEditorLightFactory	$LOCAL$/_Backdrop_Light_Factory\n";
					originalStr += "{\n";
					originalStr += "	NearClipPlane = 1.0000000e+002;\n";
					originalStr += "	FarClipPlane = 1000.0f;\n";
					originalStr += "	Fov = 1.1154704e+002;\n";
					originalStr += "	LightSize = 1.0000000e-003;\n";
					originalStr += "	SpotFalloff = 8.8541701e-002;\n";
					originalStr += "	Magnitude = 1.0000000e+005;\n";
					originalStr += "}\n";

					originalStr += "CNEdEditorBackdrop_Light	$LOCAL$/_Backdrop_Light\n";
					originalStr += "{\n";
					originalStr += "	LayerName = \"GlobalLight\";\n";
					originalStr += "	UniformScale = 1.0000000;\n";
					originalStr += "	Position = float3(1.1233553e+002, 2.8270447e+002, 2.2297581e+002);\n";
					originalStr += "	EulerOrientation = float3(-4.8550171e+001, 2.6739031e+001, -9.5600376e-007);\n";
					originalStr += "	LightDistance = 3.7717276e+002;\n";
					originalStr += "	LightFactory = \"$LOCAL$/_Backdrop_Light_Factory\";\n";
					originalStr += "}\n";

					WriteFile(file, originalStr, logger);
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

	private delegate bool				_ValidateFileForReplacement(string path);
	System.Text.RegularExpressions.Regex m_BackdropListRegex, m_SceneLayers3DRegex;
}


}
