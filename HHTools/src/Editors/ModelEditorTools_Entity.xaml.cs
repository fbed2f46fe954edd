/*
 * Dock window that shows the model editor's edited object in a property control. The constructor
 * stores the editor and sets DataContext before InitializeComponent, so XAML bindings resolve
 * against this window. It then fills the control once through SetEntity, which builds property
 * items with HBOProperties.
 */
using System.Collections.Generic;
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

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for ModelEditorTools_Entity.xaml
    /// </summary>
    public partial class ModelEditorTools_Entity : DockWindow
    {
        public ModelEditor Editor { get; set; }

        public ModelEditorTools_Entity(ModelEditor ed)
        {
            Editor = ed;
            DataContext = this;
            InitializeComponent();
            SetEntity(ed.EditableResource);
        }

        public void SetEntity(HHBaseObject ob)
        {
            // A null object leaves _EntityProperties showing whatever it showed before.
            if (ob != null)
            {
                List<PropertyItem> p = HBOProperties.BuildPropertyItems(ob);
                _EntityProperties.SelectedObject = p;
            }
        }
    }
}
