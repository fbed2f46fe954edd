/*
 * Dock panel that lets the user pick a primitive mesh and a material proxy, and writes each choice
 * into the native editor object through its MeshPath and SelectedMaterialProxy properties. The
 * constructor scans Meshes/Primitives for .hmm files to fill MeshList before InitializeComponent,
 * so bindings see the list. It then preselects the entry that matches the current MeshPath. The
 * selection handlers push the user's choice back through the editor's indexer.
 */
using HHDock;
using HHTools.File;
using HHTools.Resources;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
    public partial class MaterialProxyEditorTools_Materials : DockWindow
    {
        public HHBaseObject NativeEditor { get; set; }
        public HHBaseObject MaterialProxyList { get; set; }

        public MaterialProxyEditorTools_Materials(dynamic ed, HHBaseObject materialProxyList)
        {
            NativeEditor = ed;
            DataContext = this;
            MaterialProxyList = materialProxyList;
            MeshList = new List<string>();
            List<FileItem> fileList = new List<FileItem>();
            EditorBackend.PopulateFiles("Meshes/Primitives", fileList);
            // index stays 0 when nothing matches, so the first mesh is selected. idxCounter counts
            // only .hmm files, so it matches ComboBox positions; for example, files a.txt, b.hmm
            // and c.hmm with MeshPath c.hmm give index 1.
            int index = 0;
            int idxCounter = 0;
            foreach (FileItem item in fileList)
            {
                if (item.Extension == ".hmm")
                {
                    MeshList.Add(item.FullPath);
                    if (NativeEditor["MeshPath"].Value == item.FullPath)
                        index = idxCounter;
                    idxCounter++;
                }
            }
            InitializeComponent();
            // Must come after InitializeComponent, because the setter uses the _ComboBoxMesh
            // control created there.
            SelectedIndex = index;
        }
        public int SelectedIndex
        {
            get
            {
                return _ComboBoxMesh.SelectedIndex;
            }
            set
            {
                _ComboBoxMesh.SelectedIndex = value;
            }
        }
        void OnMaterialClick(object sender, EventArgs e)
        {

            new MaterialList(NativeEditor["SelectedMaterialProxy"].Value.BaseObject).Show();
        }
        public void OnSelectionChanged(Object o, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                NativeEditor["MeshPath"].Value = e.AddedItems[0].ToString();
            }
        }
        public List<string> MeshList { get; set; }
        public HHBaseObjectLink CurrentMaterialProxy { get; set; }
        void OnMaterialProxySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NativeEditor["SelectedMaterialProxy"].Value = CurrentMaterialProxy;
        }
    }
}
