/*
 * A dock window that keeps a reference to its LevelEditor backend and hosts at most one
 * replaceable custom panel inside the _SpecializedEditor container.
 */
using System.Windows;
using HHDock;
using System.Windows.Controls;

namespace HHTools.Editors
{
    ///<summary>Interaction logic for LevelEditor_Docker.xaml</summary>
    public partial class LevelEditor_Docker : DockWindow
    {
        public LevelEditor m_Backend;

        public LevelEditor_Docker(LevelEditor backend)
        {
            m_Backend = backend;
            InitializeComponent();

            // The window is its own DataContext, so XAML bindings resolve against its public
            // members.
            this.DataContext = this;
        }
        
        public void ClearEditor()
        {
            _SpecializedEditor.Children.Clear();
        }

        public void AttachCustomPanel(UIElement el)
        {
            // Clearing first keeps at most one panel in the container, and passing null simply
            // empties it, as ClearEditor does.
            _SpecializedEditor.Children.Clear();

            if(el != null)
                _SpecializedEditor.Children.Add(el);
        }
    }
}
