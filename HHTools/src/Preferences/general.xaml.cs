/*
 * Preferences page that shows the backend's current pack name and writes an edited name back when
 * Return is pressed.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace HHTools.Preferences
{
	public partial class General : UserControl
	{
		public General()
		{
			InitializeComponent();
			_Pack.Text = EditorBackend.GetCurrentPack();
		}

		private void OnPackChanged(object o, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				EditorBackend.SetCurrentPack(_Pack.Text);
			}
		}
	}
}
