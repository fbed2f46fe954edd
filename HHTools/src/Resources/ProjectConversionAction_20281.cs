/*
 * Removes the material, material proxy, model and level resource type entries from a project local
 * settings file, picking them by their xsi:type attribute, then saves the file. A missing file
 * returns true, and any error is shown in a message box but still returns true.
 */
using System;
using System.IO;
using HHTools.Utils;
using System.Xml;
using System.Windows;

namespace HHTools.Resources
{
    public class ProjectConversionAction_20281 : ConversionAction
    {
        public ProjectConversionAction_20281()
            : base(1, 5, 5, 20281, false)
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
                    // The manager maps the xsi prefix used in the queries below; without it,
                    // SelectSingleNode throws on the prefixed attribute.
                    XmlNamespaceManager xmlns = new XmlNamespaceManager(xmldoc.NameTable);
                    xmlns.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");
                    xmlns.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    // Malformed XML makes Load throw, which jumps to the catch before any removal
                    // or save.
                    xmldoc.Load(basePath);

                    // Each query finds only the first matching entry of its type, so duplicate
                    // entries stay in place.
                    XmlNode resTypesNode1 = xmldoc.SelectSingleNode("/ProjectLocalSettings/ResourcesTypes/AbstractResourceType[@xsi:type='ResourceType_Material']", xmlns);
                    // All paths start at the ProjectLocalSettings root, so in a file with any
                    // other root every query returns null and the save writes the tree unchanged.
                    XmlNode resTypesNode2 = xmldoc.SelectSingleNode("/ProjectLocalSettings/ResourcesTypes/AbstractResourceType[@xsi:type='ResourceType_MaterialProxy']", xmlns);
                    XmlNode resTypesNode3 = xmldoc.SelectSingleNode("/ProjectLocalSettings/ResourcesTypes/AbstractResourceType[@xsi:type='ResourceType_Model']", xmlns);
                    XmlNode resTypesNode4 = xmldoc.SelectSingleNode("/ProjectLocalSettings/ResourcesTypes/AbstractResourceType[@xsi:type='ResourceType_Level']", xmlns);

                    // All four nodes are found before any is removed, and each removal detaches
                    // only its own node, so the order of removals does not matter.
                    if (resTypesNode1 != null)
                    {
                        resTypesNode1.ParentNode.RemoveChild(resTypesNode1);
                    }
                    if (resTypesNode2 != null)
                    {
                        resTypesNode2.ParentNode.RemoveChild(resTypesNode2);
                    }
                    if (resTypesNode3 != null)
                    {
                        resTypesNode3.ParentNode.RemoveChild(resTypesNode3);
                    }
                    if (resTypesNode4 != null)
                    {
                        resTypesNode4.ParentNode.RemoveChild(resTypesNode4);
                    }

                    // Unlike the cubemap action, this saves every time, even when nothing was
                    // removed.
                    xmldoc.Save(basePath);
                }
            }
            catch (Exception ex)
            {
                NotifyException(ex, logger);
                string msg = "Project upgrade " + VersionRevision + " incomplete :\n" + ex.Message + "\n";
                MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // True is returned even after an exception; the message box is the only sign that this
            // file was not converted.
            return true;
        }
    }
}
