/*
 * Upgrades a project settings XML file in two passes. Literal text replacements first rename the
 * root element, drop fixed axis and unit settings, turn the pack entry into a project file path
 * and add a revision tag. The result is then parsed, and every ResourceTypeItem element is removed
 * from the tree. The file is rewritten only if either pass changed something, and a missing file
 * counts as success.
 */
using System;
using System.IO;
using System.Linq;
using HHTools.Utils;
using System.Xml;
using System.Windows;

namespace HHTools.Resources
{
    /// <summary>
    /// Renames the project settings to project local settings, removes obsolete
    /// settings and resource type items
    /// </summary>
    public class ProjectConversionAction_20010 : ConversionAction
    {
        public ProjectConversionAction_20010()
            : base(1, 5, 5, 20010, false)
        {
        }

        public override string Description()
        {
            return "";
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            if (System.IO.File.Exists(basePath))
            {
                try
                {
                    string content = System.IO.File.ReadAllText(basePath);
                    // The untouched text is kept so the save step can tell whether the
                    // replacements changed anything.
                    string newContent = content;
                    // The revision tag goes just before <MaxRecentFiles>; when that tag is absent,
                    // no revision is added.
                    if (!newContent.Contains("<ProjectRevision>"))
                    {
                        newContent = newContent.Replace("<MaxRecentFiles>", "<ProjectRevision>1.5.5.20010</ProjectRevision>\r\n<MaxRecentFiles>");
                    }
                    // This opening-tag replacement has no closing bracket, so it also covers a
                    // <ProjectSettings> tag that carries attributes.
                    newContent = newContent.Replace("<ProjectSettings", "<ProjectLocalSettings");
                    newContent = newContent.Replace("</ProjectSettings>", "</ProjectLocalSettings>");
                    // Each of these removes only an exact element text; an AxisSystem or
                    // UnitSystem with another value, or with spaces inside the tags, stays in the
                    // file.
                    newContent = newContent.Replace("<AxisSystem>Axis_RightHand_Z_Up</AxisSystem>", "");
                    newContent = newContent.Replace("<AxisSystem>Axis_RightHand_Y_Up</AxisSystem>", "");
                    newContent = newContent.Replace("<AxisSystem>Axis_LeftHand_Z_Up</AxisSystem>", "");
                    newContent = newContent.Replace("<AxisSystem>Axis_LeftHand_Z_Up</AxisSystem>", "");
                    newContent = newContent.Replace("<AxisSystem>Axis_RightHand_Y_Up</AxisSystem>", "");
                    newContent = newContent.Replace("<AxisSystem>Axis_LeftHand_Y_Up</AxisSystem>", "");
                    newContent = newContent.Replace("<AxisSystem>Axis_RightHand_Y_Up</AxisSystem>", "");
                    newContent = newContent.Replace("<UnitSystem>Unit_Meter</UnitSystem>", "");
                    newContent = newContent.Replace("<Pack>", "<ProjectPath>");
                    // The closing tag gets the project file name, so <Pack>Dir</Pack> becomes
                    // <ProjectPath>Dir\PopcornProject.xml</ProjectPath>.
                    newContent = newContent.Replace("</Pack>", "\\PopcornProject.xml</ProjectPath>");

                    // Validate xml file
                    using (TextReader rdr = new StringReader(newContent))
                    {
                        // Parsing the replaced text checks that it is still well-formed; if it is
                        // not, Load throws and the catch runs before anything is saved, so the
                        // file keeps its old content.
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.XmlResolver = null;
                        xmldoc.Load(rdr);

                        // Modify
                        XmlNodeList resPropsNodes = xmldoc.SelectNodes("//ResourceTypeItem");
                        // Walking from the end removes each matched node without disturbing the
                        // entries still to be visited.
                        for (int n = resPropsNodes.Count - 1; n >= 0; --n)
                        {
                            resPropsNodes[n].ParentNode.RemoveChild(resPropsNodes[n]);
                        }

                        // Save
                        if (newContent != content || resPropsNodes.Count > 0)
                        {
                            // Save serializes the parsed tree, so it writes the text replacements
                            // as well as the removals; a file that is already converted and has no
                            // items is left untouched.
                            xmldoc.Save(basePath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    NotifyException(ex, logger);
                    string msg = "Project upgrade " + VersionRevision + " incomplete : '" + basePath + "'\n" + ex.Message + "\n";
                    MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    // The user has already seen the error, and false reports this upgrade as
                    // failed.
                    return false;
                }
            }
            return true;
        }
    }
}
