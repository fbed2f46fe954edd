/*
 * Dock window hosting the specialized editor panel for the editor passed in, holding at most one
 * panel at a time.
 */
using System.Windows;
using System.Windows.Controls;
using HHDock;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaktionslogik für ParticleEditor_Docker.xaml
    /// </summary>
    public partial class ParticleEditor_Docker : DockWindow
    {
        public EntityEditor m_Backend;
        public ParticleEditor_Docker(EntityEditor backend)
        {
            this.m_Backend = backend;
            InitializeComponent();
            this.DataContext = this;
        }


        public void ClearEditor()
        {
            this._SpecializedEditor.Children.Clear();
        }

        /// <summary>
        /// Replaces whatever panel is shown; passing null leaves the host empty, the same as
        /// ClearEditor.
        /// </summary>
        public void AttachCustomPanel(UIElement el)
        {
            this._SpecializedEditor.Children.Clear();
            if (el != null)
            {
                this._SpecializedEditor.Children.Add(el);
            }
        }


    }
}
