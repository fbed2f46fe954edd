/*
 * Window that edits an importer's configuration: it uses itself as DataContext so the XAML can
 * bind to ImporterConfig, and after InitializeComponent it fills the property grid with items
 * built from the configuration object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Shell;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Windows.Interop;
using System.Security.Cryptography;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Ionic.Zip;
using HHTools.File;

namespace HHTools.Editors
{
    public partial class ImporterSettings : Window
    {
        public ImporterConfig ImporterConfig { get; set; }

        public ImporterSettings(ImporterConfig imp)
        {
            ImporterConfig = imp;
            DataContext = this;

            InitializeComponent();

            _Properties.SelectedObject = HBOProperties.BuildPropertyItems(imp.Config);
        }

        private void OnImport(object sender, EventArgs e)
        {
        }
    }
}
