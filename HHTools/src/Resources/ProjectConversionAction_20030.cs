/*
 * Removes the cubemap resource type from a project's local settings file, whose path arrives as
 * basePath. The file is loaded only when it exists, and it is rewritten only when it holds a
 * matching AbstractResourceType entry; otherwise it is left untouched.
 */
using System;
using System.IO;
using HHTools.Utils;
using System.Xml;
using System.Windows;

namespace HHTools.Resources
{
    public class ProjectConversionAction_20030 : ConversionAction
    {
        public ProjectConversionAction_20030()
            : base(1, 5, 5, 20030, false)
        {
        }

        public override string Description()
        {
            return "";
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            try
            {
                if (System.IO.File.Exists(basePath))
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.XmlResolver = null;
                    // The xsi prefix must be mapped here for the @xsi:type test in the query to
                    // resolve.
                    XmlNamespaceManager xmlns = new XmlNamespaceManager(xmldoc.NameTable);
                    xmlns.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");
                    xmlns.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    xmldoc.Load(basePath);

                    // Only the first matching entry is removed.
                    XmlNode resTypesNode = xmldoc.SelectSingleNode("/ProjectLocalSettings/ResourcesTypes/AbstractResourceType[@xsi:type='ResourceType_Cubemap']", xmlns);

                    if (resTypesNode != null)
                    {
                        resTypesNode.ParentNode.RemoveChild(resTypesNode);
                        xmldoc.Save(basePath);
                    }
                }

            }
            catch (Exception ex)
            {
                NotifyException(ex, logger);
                string msg = "Project upgrade " + VersionRevision + " incomplete :\n" + ex.Message + "\n";
                MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // True is returned in every case; a failure is reported only through the logger and
            // the message box.
            return true;
        }
    }
}
