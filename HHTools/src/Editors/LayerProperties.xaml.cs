/*
 * Dock window for layer properties, bound directly to the given nodal editor as its data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
	/// <summary>
	/// Interaction logic for LayerProperties.xaml
	/// </summary>
	public partial class LayerProperties : HHDock.DockWindow
	{
		public NodalEditor Editor { get; set; }
		public LayerProperties(NodalEditor ed)
		{
			this.Editor = ed;
			DataContext = Editor;
			InitializeComponent();
		}
	}
}
