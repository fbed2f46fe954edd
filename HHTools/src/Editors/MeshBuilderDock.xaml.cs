/*
 * Dock window that hosts a MeshBuilder for one mesh editor. The constructor creates the builder
 * from the editor and adds it as a child before InitializeComponent loads the XAML part.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using HHTools.Resources;
using HHTools.Utils;
using System.Security.Cryptography;
using HHTools.Data;
using System.Windows.Forms;
using HHDock;
using System.Xml.Serialization;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for MeshBuilderDock.xaml
    /// </summary>
    public partial class MeshBuilderDock : DockWindow
    {
        public MeshBuilder Builder;

        public MeshBuilderDock(MeshEditor ed)
        {
            Builder = new MeshBuilder(ed);
            AddChild(Builder);
            InitializeComponent();
        }
    }
}
