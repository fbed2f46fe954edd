/*
 * Shows the undo/redo history of one editor in a dock window. The constructor wraps the editor's
 * action manager in an ActionHistory view and makes it the single child of the _Editor container.
 */
using System.Windows;
using System.Windows.Controls;

using HHDock;

namespace HHTools.Editors
{
    /// <summary>
    /// Logique d'interaction pour BaseEditor_History.xaml
    /// </summary>
    public partial class BaseEditor_History : DockWindow
    {
        public BaseEditor m_Editor;

        public BaseEditor_History( BaseEditor ed )
        {
            m_Editor = ed;

            HHActions.ActionHistory a = new HHActions.ActionHistory(ed.ActionManager);

            InitializeComponent();

            // Add History panel
            AttachCustomPanel( a );

            this.DataContext = this;
        }

        public void ClearEditor() { _Editor.Children.Clear(); }

        /// <summary>
        /// Clears first so the container holds at most one panel; passing null just empties it.
        /// </summary>
        public void AttachCustomPanel(UIElement el) {
            _Editor.Children.Clear( );
            if ( el != null ) {
                _Editor.Children.Add( el );
            }
        }
    }
}
