/*
 * A user control that shows the name and type of a node block placed by the nodal editor.
 */
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
	/// <summary>
	/// Interaction logic for UnknownBlock.xaml
	/// </summary>
	public partial class UnknownBlock : UserControl
	{
		public string m_Name { get; set; }
		public string m_Type { get; set; }

		private NodalEditor m_Editor { get; set; }

		public UnknownBlock()
		{
			this.InitializeComponent();
		}

		public UnknownBlock(string name, string type, NodalEditor editor)
		{
			m_Name = name;
			m_Type = type;
			m_Editor = editor;
			// The data context is set to the control itself before InitializeComponent, so XAML
			// bindings resolve against m_Name and m_Type.
			DataContext = this;
			this.InitializeComponent();
		}
	}
}
