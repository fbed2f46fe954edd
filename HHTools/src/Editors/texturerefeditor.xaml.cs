/*
 * Window that shows an image and exposes the image control's source as a read-write property.
 */
using System.Windows;
using System.Windows.Media;

namespace HHTools.Editors
{
	public partial class TextureRefEditor : Window
	{
		public TextureRefEditor()
		{
			this.InitializeComponent();
		}

		public ImageSource m_Image
		{
			get { return _image.Source; }
			set { _image.Source = value; }
		}
	}
}
