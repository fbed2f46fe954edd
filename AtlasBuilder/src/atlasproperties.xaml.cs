/*
 * Lets the user edit atlas properties and writes every change into the shared
 * ProjectInfos.Instance, while its own bindings read from SoftwareSettings.Instance. The combo
 * boxes set the texture size and the colour picker sets the background brush. A valid margin entry
 * stores the margin and repacks the textures at once.
 */
using HHTools.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AtlasBuilder
{
	/// <summary>
	/// Logique d'interaction pour AtlasProperties.xaml
	/// </summary>
	public partial class AtlasProperties : UserControl
	{
		public AtlasProperties()
		{
			// The context is set before InitializeComponent, so the bindings built during
			// initialisation already find the settings object.
			DataContext = SoftwareSettings.Instance;
			this.InitializeComponent();
			// Each time this control is constructed, the project background is reset to black.
			ProjectInfos.Instance.BackgroundColor = new SolidColorBrush(Colors.Black);
		}

		private void TextureHeightChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedValue must hold a boxed int, because the cast unboxes it directly.
			ProjectInfos.Instance.TextureHeight = (int)(sender as ComboBox).SelectedValue;
		}

		private void TextureWidthChanged(object sender, SelectionChangedEventArgs e)
		{
			ProjectInfos.Instance.TextureWidth = (int)(sender as ComboBox).SelectedValue;
		}

		private void OnSelectBackgroundColor(object sender, RoutedEventArgs e)
		{
			var dial = new ColorPickerDialog(false);
			dial._ColorPicker.Dimension = 4;
			// Reads RealBackgroundColor because BackgroundColor returns null while the transparent
			// background is on.
			var col = ProjectInfos.Instance.RealBackgroundColor.Color;
			// Scales byte channels to the 0–1 range, e.g. R = 255 gives 1.0f and R = 128 gives
			// about 0.502f.
			dial._ColorPicker.Value = new HHTools.FColor(col.R / 255.0f, col.G / 255.0f, col.B / 255.0f, col.A / 255.0f);
			if (dial.ShowDialog() == true)
				ProjectInfos.Instance.BackgroundColor = dial._ColorPicker.ColorBrush;
		}
		/// <summary>
		/// Same steps as the routed-event overload, for mouse-button events.
		/// </summary>
		private void OnSelectBackgroundColor(object sender, MouseButtonEventArgs e)
		{
			var dial = new ColorPickerDialog(false);
			dial._ColorPicker.Dimension = 4;
			var col = ProjectInfos.Instance.RealBackgroundColor.Color;
			dial._ColorPicker.Value = new HHTools.FColor(col.R / 255.0f, col.G / 255.0f, col.B / 255.0f, col.A / 255.0f);
			if (dial.ShowDialog() == true)
				ProjectInfos.Instance.BackgroundColor = dial._ColorPicker.ColorBrush;
		}

		private void OnChangeMargin(object sender, TextChangedEventArgs e)
		{
			var txt = sender as TextBox;
			int conv;
			// Text that is not a number, such as an empty box while typing, leaves the margin and
			// packing unchanged, and each parsable edit repacks.
			if (int.TryParse(txt.Text, out conv))
			{
				ProjectInfos.Instance.PackerMargin = conv;
				PackTextures.StandardAlgorithmPack();
			}
		}
	}
}
