/*
 * Editor for a boolean property: it is its own data context for the XAML, and focusing the editor
 * puts keyboard focus on its check box rather than on the grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HHTools
{
	/// <summary>
	/// Interaction logic for BooleanEditor.xaml
	/// </summary>
	public partial class BooleanEditor : ValueEditorBase
	{
		#region Construction
		
		public BooleanEditor()
		{
			this.DataContext = this;
			this.InitializeComponent();
		}
		
		public BooleanEditor(PropertyItem property) : base(property)
		{
			this.DataContext = this;
			this.InitializeComponent();
		}
		
		#endregion
		
		#region Methods
		
		public override void FocusFirstElement()
		{
			Keyboard.Focus(this._CheckBox);
		}
		
		#endregion
	}
}
