/*
 * Holds the settings used when importing a file. NodeSettings are per-node flags that default to
 * imported and not collidable. ImporterConfig pairs a file with a configuration object kept in a
 * .cfg file next to it. Its constructor creates that file empty when missing, looks up the
 * IMPORTER_CONFIG object inside it, and creates one of type COvenBakeConfig_Mesh when the lookup
 * returns nothing; Nodes starts empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Windows.Shell;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Windows.Interop;
using System.Security.Cryptography;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Ionic.Zip;
using HHTools.File;
using Ookii.Dialogs.Wpf;
using Forms = System.Windows.Forms;
using System.Windows.Automation;

namespace HHTools.Editors
{
    public class NodeSettings : DependencyObject
    {
        public NodeSettings(string name)
        {
            Name = name;
            IsCollidableObject = false;
            IsImported = true;
        }
        public string Name { get; set; }

        public bool IsCollidableObject { get; set; }
        public bool IsImported { get; set; }
    }

    public class ImporterConfig : DependencyObject
    {
        public ImporterConfig(HHTools.File.FileItem file)
        {
            FileItem = file;

            string absPath = System.IO.Path.GetFullPath(file.AbsolutePath);
            Nodes = new List<NodeSettings>();
            // Example: a source named mesh.fbx gets mesh.cfg in the same folder.
            string absCfgPath = System.IO.Path.ChangeExtension(absPath, ".cfg");

            // An existing .cfg is left untouched; only a missing one is created, with no content.
            if (!System.IO.File.Exists(absCfgPath))
            {
                System.IO.FileStream fs = System.IO.File.Create(absCfgPath);
                fs.Close();
            }
            
            string path = EditorBackend.VirtualizeAbsolutePath(absCfgPath);
            // When the path cannot be virtualized, Config stays null.
            if (!String.IsNullOrEmpty(path))
            {
                string path2 = path + "/IMPORTER_CONFIG";
                var res = new AsyncBaseObjectResult();
                HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(path2, res );
                Config = res.GetObject();
                // A null lookup result leads to loading or creating the file object and adding a
                // new config object to it at point 0,0.
                if (Config == null)
                {
                    HHBaseObjectFile ObjectFile = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(path, true);
                    Config = AsyncBaseObjectResult.WaitingNewBaseObject(ObjectFile, "COvenBakeConfig_Mesh", null, new Point(0, 0));

                    // The name matches the IMPORTER_CONFIG suffix of the lookup path above.
                    Config.Name = "IMPORTER_CONFIG";
                }
            }
        }

        public FileItem FileItem { get; set; }

        public HHBaseObject Config { get; set; }

        public List<NodeSettings> Nodes { get; set; }
    }
}
