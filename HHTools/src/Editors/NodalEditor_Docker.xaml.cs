/*
 * Dock window holding a nodal editor backend and a panel area where one specialized editor element
 * at a time is placed.
 */
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
	/// <summary>
	/// Interaction logic for NodalEditor_Docker.xaml
	/// </summary>
	public partial class NodalEditor_Docker : HHDock.DockWindow
	{
		public NodalEditor m_Backend;

		public NodalEditor_Docker(NodalEditor backend)
		{
			m_Backend = backend;
			InitializeComponent();
			DataContext = this;
		}

        public void ClearEditor()
        {
            _SpecializedEditor.Children.Clear();
        }

        public void AttachCustomPanel(UIElement el)
        {
            // Clearing first keeps at most one panel, and passing null just empties the area.
            _SpecializedEditor.Children.Clear();
            
            if(el != null)
            { 
                _SpecializedEditor.Children.Add(el);
            }

        }
	}
}
