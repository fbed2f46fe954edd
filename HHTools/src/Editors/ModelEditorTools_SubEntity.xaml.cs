/*
 * Dock window for the sub-entities of the model being edited, kept as a list of HHBaseObjectLink
 * in the "SubEntities" property of the editor's resource. Selecting a tree node shows the linked
 * object's properties. The add and remove handlers read that list, change it, and assign it back
 * to the property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using HHDock;
using HHTools.Resources;
using System.Security.Cryptography;
using System.Windows.Forms;
using HHTools.Data;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for ModelEditorTools_SubEntity.xaml
    /// </summary>
    public partial class ModelEditorTools_SubEntity : DockWindow
    {
        private ModelEditor Editor { get; set; }

        public ModelEditorTools_SubEntity(ModelEditor ed)
        {
            Editor = ed;
            DataContext = this;
            InitializeComponent();
        }

        public void OnSubEntityChanged(Object o, RoutedPropertyChangedEventArgs<Object> e)
        {
            HHBaseObjectLink link = _SubEntityTree.SelectedItem as HHBaseObjectLink;
            // Only HHBaseObjectLink nodes are shown; any other selection, or none, leaves the
            // property view unchanged.
            if (link != null)
            {
                List<PropertyItem> p = HBOProperties.BuildPropertyItems(link.BaseObject);
                _SubEntityProps.SelectedObject = p;
            }
        }

        private void OnRemove(object sender, RoutedEventArgs e)
        {
            // The selected link is removed from the list; if it is null or not in the list,
            // List.Remove returns false and nothing is removed, but the list is still reassigned.
            List<HHBaseObjectLink> linkList = Editor.EditableResource["SubEntities"].Value as List<HHBaseObjectLink>;
            linkList.Remove(_SubEntityTree.SelectedItem as HHBaseObjectLink);
            Editor.EditableResource["SubEntities"].Value = linkList;
        }

        private void OnAdd(object sender, RoutedEventArgs e)
        {
            // Creates a sub-entity reference object in the resource's own file at point (0,0),
            // then links it through its FullName.
            HHBaseObject newEnt = Editor.EditableResource.File.NewObject(Editor.EditableResource.File, "CEntityFactory_SubEntityReference", new System.Windows.Point(0,0));
            List<HHBaseObjectLink> linkList = Editor.EditableResource["SubEntities"].Value as List<HHBaseObjectLink>;
            linkList.Add(new HHBaseObjectLink(newEnt.FullName));
            Editor.EditableResource["SubEntities"].Value = linkList;
            // Count already includes the new link, so with two existing links the new object is
            // named SubEntity_3.
            newEnt.Name = "SubEntity_" + linkList.Count;
        }
    }
}
