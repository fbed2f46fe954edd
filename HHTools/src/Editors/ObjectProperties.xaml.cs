/*
 * Dock window exposing the selected base object as a dependency property. Bindings in its XAML,
 * with the window itself as data context, update when SelectedObject changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace HHTools.Editors
{
	/// <summary>
	/// Interaction logic for ObjectProperties.xaml
	/// </summary>
	public partial class ObjectProperties : HHDock.DockWindow
	{
		static public DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(HHBaseObject), typeof(HHDock.DockWindow));
		public HHBaseObject SelectedObject
		{
			get { return  (HHBaseObject)GetValue(SelectedObjectProperty); }
			set { SetValue(SelectedObjectProperty, value); }
		}

		NodalEditor Editor;

		public ObjectProperties(NodalEditor ed)
		{
			this.Editor = ed;
			DataContext = this;
			InitializeComponent();
		}
	}
}
