/*
 * Dock panel for the model editor, plus a morph-target list whose collection starts with five
 * zero-valued entries named Morph_0 to Morph_4. The panel binds to itself and hosts the editor's
 * animation tool. Adding a mesh creates a model-reference node in the edited file and appends a
 * link to it to the LOD list of the model's mesh tree.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using HHDock;
using HHTools.Resources;
using Ionic.Zip;
using HHTools.File;
using System.Collections.Generic;
using HHTools.Data;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Windows.Input;
namespace HHTools.Editors
{
    public class MorphsTargetsItem : DependencyObject
    {
        public MorphsTargetsItem(string name)
        {
            Name = name;
            Value = 0;
        }
        public string Name { get; set; }
        public double Value { get; set; }
    }
    public class MorphsTargetsItemCollection : ObservableCollection<MorphsTargetsItem>
    {
        public MorphsTargetsItemCollection()
            : base()
        {
            for (int i = 0; i < 5; i++)
                this.Add(new MorphsTargetsItem("Morph_" + i));
        }
    }

    public partial class ModelEditorTools : DockWindow
    {
        public ModelEditor Editor { get; set; }

        public ModelEditorTools(ModelEditor ed)
        {
            this.Editor = ed;
            DataContext = this;
            InitializeComponent();

            // Editor.ToolAnimation must already exist and must have no other visual parent,
            // because a WPF element can belong to only one panel.
            _ListTools.Children.Add(this.Editor.ToolAnimation);
        }
        private void OnExecFunction(object sender, RoutedEventArgs e)
        {
        }
        private void OnMeshImport(object sender, RoutedEventArgs e)
        {
        }
        private void OnRefreshMesh(object sender, RoutedEventArgs e)
        {
        }
        public void OnMeshKeyDown(Object o, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
                DeleteSelectedMesh();
        }
        void DeleteSelectedMesh()
        {

        }
        private void OnMeshDeleted(object sender, RoutedEventArgs e)
        {
            DeleteSelectedMesh();
        }
        private void OnMeshAdded(object sender, RoutedEventArgs e)
        {
            // Creates a CHmlMeshTreeNode_ModelRef object at (0,0) in the edited resource's file;
            // the LOD entry links to it by its FullName.
            HHBaseObject meshTreeNode = Editor.EditableResource.File.NewObject(Editor.EditableResource.File, "CHmlMeshTreeNode_ModelRef", new System.Windows.Point(0d, 0d));
            HHBaseObjectLink meshTree = Editor.EditableResource["MeshTree"].Value as HHBaseObjectLink;
            // Ajout dans les LODS de la root
            List<HHBaseObjectLink> LODs = meshTree.BaseObject["LODs"].Value as List<HHBaseObjectLink>;
            LODs.Add(new HHBaseObjectLink(meshTreeNode.FullName));
            // Writes the list back through the property so that the property's setter sees the
            // change.
            meshTree.BaseObject["LODs"].Value = LODs;
        }
        public void RefreshMeshList()
        {
        }
    }
}
