/*
 * Upgrades a project settings file, whose path arrives as basePath, from Pack elements to a single
 * ProjectPath element. The text is checked for "<Pack>" before parsing. If it is found, every Pack
 * element is removed and a ProjectPath element is appended under the first one's parent, pointing
 * at PopcornProject.xml in the first Pack's folder. A missing file, or one without the tag, is
 * left untouched and counts as success. Any error is logged, shown in a message box and returns
 * false.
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
    /// Replaces the pack path in the project settings by the path of the project file
    /// </summary>
    public class ProjectConversionAction_20009 : ConversionAction
    {
        public ProjectConversionAction_20009()
            : base(1, 5, 5, 20009, false)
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
                    if (content.Contains("<Pack>"))
                    {
                        // Validate xml file
                        using (TextReader rdr = new StringReader(content))
                        {
                            XmlDocument xmldoc = new XmlDocument();
                            // External resources such as DTDs are not resolved while the document
                            // loads.
                            xmldoc.XmlResolver = null;
                            xmldoc.Load(rdr);

                            // Modify
                            string projectPath = null;
                            XmlNodeList packNodes = xmldoc.SelectNodes("//Pack");
                            XmlNode parentNode = null;
                            if (packNodes.Count > 0)
                            {
                                XmlNode packNode = packNodes[0];
                                parentNode = packNode.ParentNode;
                                // Only the first Pack's text is kept; the values of any further
                                // Pack elements are dropped.
                                projectPath = packNode.InnerText;
                            }
                            // Every Pack element anywhere in the document is removed, last to
                            // first.
                            for (int n = packNodes.Count - 1; n >= 0; --n)
                            {
                                packNodes[n].ParentNode.RemoveChild(packNodes[n]);
                            }

                            // parentNode stays null when the text contained "<Pack>" but no Pack
                            // element was selected; the document is then saved without a
                            // ProjectPath.
                            if (parentNode != null)
                            {
                                XmlNode projPathNode = xmldoc.CreateElement("ProjectPath");

                                // A relative path is resolved against the user's project data
                                // folder, so "MyPack" becomes ProjectDataFolder +
                                // "/MyPack/PopcornProject.xml" before normalizing; a rooted path
                                // is kept as it is.
                                if (!Path.IsPathRooted(projectPath))
                                    projectPath = Editor.UserInfos.ProjectDataFolder + "/" + projectPath;
                                
                                string projFile = UTPath.NormalizePath(projectPath + "/PopcornProject.xml", false);
                                projPathNode.InnerText = projFile;

                                parentNode.AppendChild(projPathNode);
                            }

                            // Save
                            xmldoc.Save(basePath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    NotifyException(ex, logger);
                    // The message names the failing revision and the file path.
                    string msg = "Project upgrade " + VersionRevision + " incomplete : '" + basePath + "'\n" + ex.Message + "\n";
                    MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            return true;
        }
    }
}
