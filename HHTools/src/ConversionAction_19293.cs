/*
 * Upgrades every .pkfx file under the project folder by moving backdrop settings out of the editor
 * particle data block and into new backdrop nodes appended at the end of the file. OnProcess
 * builds the shared regexes first, and UpdateFile then uses them for each file. UpdateFile cuts
 * each known field line from the block and decides which optional layers are needed. It then
 * writes list, brush, model and audio nodes that refer to one another by fixed $LOCAL$ names.
 * Files that already contain a backdrop list are left alone, and the overall result is true only
 * when every file succeeded.
 */
namespace HHTools
{


public class ConversionAction_19293 : ConversionAction
{
	public ConversionAction_19293() : base(1,5,5,19293, false)	{}

	public override string				Description() { return "    Upgrade backdrops to new 1.5.5 format"; }
	public override bool				OnProcess(string basePath, string projectUserPath, HHTools.Utils.IOutputLogger logger)
	{
		try
		{
			// The lazy content group stops at the first closing brace that is followed by a
			// character other than a semicolon, so inner blocks written as "{ ... };" don't end
			// the match early.
			m_FileRegex = new System.Text.RegularExpressions.Regex(@"CNEdEditorParticle_Data\s+\$LOCAL\$/EDITOR\s*\{(?<content>(\s|.)*?)}[^;]", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Compiled);
			m_FieldRegexList = new System.Text.RegularExpressions.Regex[(int) Field.COUNT];
			// Each field regex takes the line's leading tabs or spaces and its trailing newline,
			// so removing a match later deletes the whole line. Colour fields capture only the
			// text inside float3(...), and the other fields capture the whole value.
			for (int i = 0; i < (int)Field.COUNT; i++)
			{
				if (i == (int)Field.BACKGROUND_COLORBOT || i == (int)Field.BACKGROUND_COLORTOP)
				{
					m_FieldRegexList[i] = new System.Text.RegularExpressions.Regex("(\\t| )*" + m_Fields[i] + @"\s*=\s*float3\((?<field>.*?)\)\s*;\s*(\n|\r\n)", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Compiled);
				}
				else
				{
					m_FieldRegexList[i] = new System.Text.RegularExpressions.Regex("(\\t| )*" + m_Fields[i] + @"\s*=\s*(?<field>.*?)\s*;\s*(\n|\r\n)", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Compiled);
				}
			}

			// Despite its name, this starts true and is ANDed with each file's result, so it ends
			// false if any file fails, while the remaining files are still processed.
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
			// A backdrop list in the file marks it as already upgraded; such files are left
			// untouched and count as success.
			if (!originalStr.Contains("CNEdEditorBackdrop_List"))
			{
				var match = m_FileRegex.Match(originalStr);
				if (!match.Success)
				{
					logger.AddMessageLog(HHTools.Utils.ELogSeverity.Info, Revision.ToString(), "could not find backdrop infos in file : " + file);
					return true;
				}

				string infos = match.Groups["content"].Value;

				// This is inserted before the fields are extracted, so the pruned block keeps a
				// reference to the list node appended below.
				infos = infos.Insert(0, "\n\tBackdrops = \"$LOCAL$/_BackdropList\";");

				var infoMatches = new System.Text.RegularExpressions.Match[(int)Field.COUNT];
				// Each field is searched in the string as already shortened by earlier removals,
				// so its match index is valid for the Remove on the same pass.
				for (int i = 0; i < (int)Field.COUNT; ++i)
				{
					infoMatches[i] = m_FieldRegexList[i].Match(infos);
					if (infoMatches[i].Success)
						infos = infos.Remove(infoMatches[i].Index, infoMatches[i].Length);
				}

				// A 3D layer is needed when the path is non-empty and not just an empty quoted
				// string, or when any offset is present. Sound needs a non-empty sound path.
				bool hasModel3D = (infoMatches[(int)Field.BACKDROP_PATH].Success && !string.IsNullOrEmpty(infoMatches[(int)Field.BACKDROP_PATH].Groups["field"].Value) && infoMatches[(int)Field.BACKDROP_PATH].Groups["field"].Value != "\"\"") || (infoMatches[(int)Field.BACKDROP_OFFSET].Success && !string.IsNullOrEmpty(infoMatches[(int)Field.BACKDROP_OFFSET].Groups["field"].Value));
				bool hasSound = infoMatches[(int)Field.SOUND_PATH].Success && !string.IsNullOrEmpty(infoMatches[(int)Field.SOUND_PATH].Groups["field"].Value);
					
				// The group indexes refer to the unedited originalStr, so the content is swapped
				// in place before anything is appended.
				originalStr = originalStr.Remove(match.Groups["content"].Index, match.Groups["content"].Length);
				originalStr = originalStr.Insert(match.Groups["content"].Index, infos);

				originalStr += "CNEdEditorBackdrop_List	$LOCAL$/_BackdropList\n";
				originalStr += "{\n";
				originalStr += "	EditorInfosPosition = int2(-100, -365);\n";
				originalStr += "	BackgroundLayers2D = \n";
				originalStr += "	{\n";
				originalStr += "		\"$LOCAL$/_Backdrop_Brush\",\n";
				if (hasSound)
				{
					originalStr += "		\"$LOCAL$/_Backdrop_Audio2D\",\n";
				}
				originalStr += "	};\n";
				if (hasModel3D)
				{
					originalStr += "	SceneLayers3D = \n";
					originalStr += "	{\n";
					originalStr += "		\"$LOCAL$/_Backdrop_Model3D\",\n";
					originalStr += "	};\n";
				}
				originalStr += "}\n";

				originalStr += "CNEdEditorBackdrop_Brush	$LOCAL$/_Backdrop_Brush\n";
				originalStr += "{\n";
				originalStr += "	EditorInfosPosition = int2(-253, -417);\n";
				originalStr += "	LayerName = \"Layer_Brush\";\n";
				// This relies on BACKGROUND_COLORTOP and BACKGROUND_COLORBOT being adjacent in the
				// enum. For example, "BackgroundColorTop = float3(0.1, 0.2, 0.3);" gives "0.1,
				// 0.2, 0.3", which becomes "BackgroundColorTop = float4(0.1, 0.2, 0.3, 1);".
				for (int i=(int)Field.BACKGROUND_COLORTOP; i<=(int)Field.BACKGROUND_COLORBOT; i+=1)
				{
					if (infoMatches[i].Success)
					{
						string str = infoMatches[i].Groups["field"].Value;
						if (!string.IsNullOrEmpty(str))
						{
							originalStr += "	" + m_Fields[i] + " = float4(" + str + ", 1);\n";
						}
					}
				}
				originalStr += "}\n";

				if (hasModel3D)
				{
					originalStr += "CNEdEditorBackdrop_Model3D	$LOCAL$/_Backdrop_Model3D\n";
					originalStr += "{\n";
					originalStr += "	EditorInfosPosition = int2(-252, -371);\n";
					originalStr += "	LayerName = \"Layer_Model\";\n";
					if (infoMatches[(int)Field.BACKDROP_PATH].Success)
					{
						originalStr += "	ResourceModel = " + infoMatches[(int)Field.BACKDROP_PATH].Groups["field"].Value + ";\n";
					}
					if (infoMatches[(int)Field.BACKDROP_OFFSET].Success)
					{
						// The whole matched line, indentation and newline included, is copied
						// unchanged into the model node.
						originalStr += infoMatches[(int)Field.BACKDROP_OFFSET].Value;
					}
					originalStr += "}\n";
				}

				if (hasSound)
				{
					originalStr += "CNEdEditorBackdrop_Audio2D	$LOCAL$/_Backdrop_Audio2D\n";
					originalStr += "{\n";
					originalStr += "	EditorInfosPosition = int2(-252, -460);\n";
					originalStr += "	LayerName = \"Layer_Audio2D\";\n";
					// Copies each sound field line that was found, from SOUND_PATH up to the last
					// entry before COUNT.
					for (int i = (int)Field.SOUND_PATH; i < (int)Field.COUNT; i += 1)
					{
						if (infoMatches[i].Success)
						{
							originalStr += infoMatches[i].Value;
						}
					}
					originalStr += "}\n";
				}

				WriteFile(file, originalStr, logger);
			}
		}
		catch (System.Exception e)
		{
			NotifyException(e, logger);
			return false;
		}
		return true;
	}
	enum Field
	{
		BACKDROP_PATH = 0,
		BACKDROP_OFFSET,
		BACKGROUND_COLORTOP,
		BACKGROUND_COLORBOT,

		SOUND_PATH,
		SOUND_VOLUME,
		SOUND_TIMEWINDOW_START,
		SOUND_TIMEWINDOW_DURATION,

		COUNT
	}
	/// <summary>
	/// The order must match the Field enum, because enum values index both this array and
	/// m_FieldRegexList.
	/// </summary>
	static string[]						m_Fields = new[] {"BackdropPath", "BackdropOffset", "BackgroundColorTop", "BackgroundColorBottom", "SoundPath", "SoundVolume", "SoundTimeWindow_Start", "SoundTimeWindow_Duration"};
	System.Text.RegularExpressions.Regex m_FileRegex;
	System.Text.RegularExpressions.Regex[] m_FieldRegexList;
}


}
