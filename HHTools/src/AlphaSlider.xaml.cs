/*
 * A user control whose _Chooser element, created from markup by InitializeComponent, is exposed to
 * callers through a read-only property.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;
using System.Windows.Automation;



namespace HHTools
{
	public partial class AlphaSlider : UserControl
	{
		public AlphaSlider()
		{
			this.InitializeComponent();
		}

		public AlphaChooser AlphaChooser
		{
			get { return _Chooser; }
		}
	}
}
