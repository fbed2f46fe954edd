/*
 * Rewrites the editor Position stored in .pkcf and .pkfx files so that it no longer depends on the
 * project's axis system. OnProcess reads the AxisSystem tag from the first project file found and
 * stores it in m_AxisSystem. It then builds both regexes and passes each matching file to
 * UpdateFile. UpdateFile checks the leading version statement and calls _Upgrade, which finds the
 * first editor data block and reorders or negates the three Position components for the stored
 * axis system, in place. OnProcess must run before UpdateFile, because UpdateFile depends on the
 * fields it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows;
using HHTools.Utils;
using HHTools.Resources;

namespace HHTools
{
    public class ConversionAction_27528 : ConversionAction
    {
        public ConversionAction_27528()
            : base(1, 9, 0, 27528, false)
        { }

        public override string Description()
        {
            return "    View coordinates are now Axis-System independent.";
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            if (basePath == null || basePath.Length == 0)
                return false;

            try
            {
                List<string> resultProjectFile = Tools.FindFile(basePath, "PopcornProject.xml");
                List<string> resultProjectUserFile = Tools.FindFile(basePath, "PopcornProject.pkproj");
                // The .xml results come before the .pkproj ones, so when both exist the first .xml
                // file is the one read.
                resultProjectFile.AddRange(resultProjectUserFile);
                if (resultProjectFile.Count > 1)
                {
                    logger.AddMessageLog(ELogSeverity.Warning, Revision.ToString(), "There are several PopcornProject.xml/pkproj files in your pack, \"" + resultProjectFile[0] + "\" will be used as reference project.");
                }
                else if (resultProjectFile.Count == 0)
                {
                    // A pack with no project file is skipped and counted as success, leaving its
                    // files untouched.
                    logger.AddMessageLog(ELogSeverity.Warning, Revision.ToString(), "There are no PopcornProject.xml/pkproj files in your pack, skipping.");
                    return true;
                }

                string fileData = System.IO.File.ReadAllText(resultProjectFile[0]);
                // An empty project file is raised as an exception, reported by the catch, and the
                // action returns false.
                if (String.IsNullOrEmpty(fileData))
                {
                    throw new Exception("Couldn't load project file. File=\"" + resultProjectFile[0] + "\"");
                }

                const string beginTag = "<AxisSystem>";
                const string endTag = "</AxisSystem>";
                // Takes the text between the first <AxisSystem> and the next </AxisSystem>, so
                // <AxisSystem>Axis_LeftHand_Z_Up</AxisSystem> gives "Axis_LeftHand_Z_Up". A
                // missing start or end tag leaves axisSystem null.
                int posBeginTag = fileData.IndexOf(beginTag);
                string axisSystem = null;
                if (posBeginTag >= 0)
                {
                    int posEndTag = fileData.IndexOf(endTag, posBeginTag);
                    if (posEndTag >= 0)
                    {
                        axisSystem = fileData.Substring(posBeginTag + beginTag.Length, posEndTag - (posBeginTag + beginTag.Length));
                    }
                }

                // The text is compared with the enum member names, so only an exact,
                // case-sensitive match counts. Anything else, and a missing tag, falls back to
                // Axis_RightHand_Y_Up, whose values _Upgrade leaves as they are.
                if (!String.IsNullOrEmpty(axisSystem))
                {
                    if (axisSystem == EAxisSystem.Axis_LeftHand_Y_Up.ToString())
                        m_AxisSystem = EAxisSystem.Axis_LeftHand_Y_Up;
                    else if (axisSystem == EAxisSystem.Axis_LeftHand_Z_Up.ToString())
                        m_AxisSystem = EAxisSystem.Axis_LeftHand_Z_Up;
                    else if (axisSystem == EAxisSystem.Axis_RightHand_Z_Up.ToString())
                        m_AxisSystem = EAxisSystem.Axis_RightHand_Z_Up;
                    else
                        m_AxisSystem = EAxisSystem.Axis_RightHand_Y_Up;
                }
                else
                {
                    m_AxisSystem = EAxisSystem.Axis_RightHand_Y_Up;
                }

                // Both regexes are rebuilt on every OnProcess call. The editor pattern needs a \n
                // right after "$LOCAL$/EDITOR" and captures everything up to the first '}' as
                // fields. The Position pattern captures the text inside float3( ... ).
                _RxEditorScope = new Regex(@"CNEdEditor.*_Data.*\$LOCAL\$\/EDITOR\n.*\{(?<fields>(\s|.)*?)\}",
                    RegexOptions.Multiline | RegexOptions.Compiled);
                _RxPosition = new Regex(@"Position\s*=\s*float3\((?<values>(\s|.)*?)\);",
                    RegexOptions.Multiline | RegexOptions.Compiled);

                bool bRet = true;
                foreach (string f in Directory.EnumerateFiles(basePath, "*.*", SearchOption.AllDirectories))
                {
                    string ext = Path.GetExtension(f);
                    if (ext == ".pkcf" || ext == ".pkfx")
                    {
                        bRet &= UpdateFile(f, logger);
                    }
                }
                return bRet;
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
            }

            return false;
        }

        public bool UpdateFile(string filePath, IOutputLogger logger)
        {
            try
            {
                // Execute a command line, useful for exemple with p4 to check out the file if it is not writable
                RunCommandLineBeforeUpgrading(filePath);

                string fileTxtOld = System.IO.File.ReadAllText(filePath);
                string fileTxt = fileTxtOld;

                // Retrieve version number
                string sKeywordVersion = "Version";
                string sVersion = "";
                string sLine = "";
                // Same header parsing as in ConversionAction_27524.UpdateFile: the first
                // statement, stripped of whitespace, must start with "Version", and the text after
                // '=' is the version.
                int iSC = fileTxt.IndexOf(';');
                if (iSC > 0)
                {
                    sLine = fileTxt.Substring(0, iSC);
                    sLine = Regex.Replace(sLine, @"\s+", "");
                    sVersion = sLine.Substring(0, sKeywordVersion.Length);
                    int iEqual = sLine.IndexOf('=');
                    sLine = sLine.Substring(iEqual + 1, sLine.Length - iEqual - 1);
                }

                if (sVersion.CompareTo(sKeywordVersion) != 0 || IsOlderVersion(sLine)) // the file is not up to date
                {
                    fileTxt = _Upgrade(fileTxt, filePath);

                    // A file whose text did not change keeps its old header and is not written.
                    if (fileTxt != fileTxtOld)
                    {
                        // Without a header, a new one and a new line are prepended to the full
                        // text. With a header, everything up to the original first ';' is
                        // replaced.
                        fileTxt = "Version = " + VersionString() + ";" + (sVersion.CompareTo(sKeywordVersion) != 0 ? "\n" : "") + fileTxt.Substring(sVersion.CompareTo(sKeywordVersion) != 0 ? 0 : iSC + 1);
                        WriteFile(filePath, fileTxt, logger);
                    }
                }
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set in OnProcess and read by _Upgrade for every file; until OnProcess has run they are
        /// null, or hold the enum's default value.
        /// </summary>
        Regex _RxPosition = null;
        Regex _RxEditorScope = null;
        PopcornProject m_Project;
        EAxisSystem m_AxisSystem;

        private String _Upgrade(string fileTxt, string filePath)
        {
            // Only the first editor block in the file is examined, and within it only the first
            // Position.
            Match editorMatch = _RxEditorScope.Match(fileTxt);
            if (!editorMatch.Success)
                return fileTxt;

            Match positionMatch = _RxPosition.Match(editorMatch.Groups["fields"].Value);
            if (positionMatch.Success)
            {
                // Splitting on commas and spaces, with empty entries removed, turns "1, 2,3" into
                // three strings. Any other count throws, and UpdateFile reports the exception and
                // returns false.
                string[] positionValues = positionMatch.Groups["values"].Value.Split(new char[]{',', ' '}, StringSplitOptions.RemoveEmptyEntries);
                if (positionValues.Length != 3)
                {
                    throw new Exception("Corrupt editor field \"Position\". File=\"" + filePath + "\"");
                }
                // Worked example with Position (1, 2, 3): LeftHand_Y_Up gives (1, 2, -3),
                // RightHand_Z_Up gives (1, 3, -2), LeftHand_Z_Up gives (1, 3, 2), and
                // RightHand_Y_Up keeps the values.
                switch(m_AxisSystem)
                {
                case EAxisSystem.Axis_LeftHand_Y_Up:
                    positionValues[2] = (-float.Parse(positionValues[2], CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
                    break;
                case EAxisSystem.Axis_RightHand_Z_Up:
                    {
                        // The negated Y is saved before Y is overwritten with Z, then stored as
                        // the new Z.
                        string oldZ = (-float.Parse(positionValues[1], CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
                        positionValues[1] = float.Parse(positionValues[2], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                        positionValues[2] = oldZ;
                        break;
                    }
                case EAxisSystem.Axis_LeftHand_Z_Up:
                    {
                        string oldZ = (float.Parse(positionValues[1], CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
                        positionValues[1] = float.Parse(positionValues[2], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                        positionValues[2] = oldZ;
                        break;
                    }
                case EAxisSystem.Axis_RightHand_Y_Up:
                    break;
                default:
                    throw new Exception("Unhandled axis system");
                }

                // The fields group's Index is absolute in fileTxt, while the values group's Index
                // is relative to the fields text, so their sum is the absolute start of the
                // numbers. Because the values are rejoined with ", ", even RightHand_Y_Up turns
                // "1,2,3" into "1, 2, 3", and the file then counts as changed.
                int positionAbsolutePosition = editorMatch.Groups["fields"].Index;
                fileTxt = fileTxt.Remove(positionAbsolutePosition + positionMatch.Groups["values"].Index, positionMatch.Groups["values"].Length);
                fileTxt = fileTxt.Insert(positionAbsolutePosition + positionMatch.Groups["values"].Index, positionValues[0] + ", " + positionValues[1] + ", " + positionValues[2]);
            }
            return fileTxt;
        }
    }
}
