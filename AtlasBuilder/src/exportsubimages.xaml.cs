/*
 * A WPF dialog that binds to itself, lets the user browse for a folder, and on export maps the
 * chosen list index to a FreeImage format. It stores the folder and format in the shared settings,
 * passes both to ExportImagesHelper.SaveCuttedImages, then closes with a true result.
 */
using FreeImageAPI;
using System.ComponentModel;
using System.Windows;
using FI = FreeImageAPI.FreeImage;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using System.IO;

namespace AtlasBuilder
{
	public partial class ExportSubImages : Window, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public string ExportPath
		{
			get;set;
		}

		public ExportSubImages()
		{
			ExportPath = "";
			InitializeComponent();
			// Set after InitializeComponent so that bindings resolve against this window's
			// ExportPath.
			DataContext = this;
		}

		void OnBrowse(object sender,RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				ExportPath = dlg.SelectedPath;
				// ExportPath raises no notification on its own, so this call is what lets bindings
				// show the chosen folder.
				OnPropertyChanged("ExportPath");
			}
		}

		void OnExportImages(object sender, RoutedEventArgs e)
		{
			// The initial empty path fails this check, so a warning appears instead of an export.
			if(!Directory.Exists(ExportPath))
			{
				MessageBox.Show("Directory " + ExportPath + " does not exist", "Export error", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			FREE_IMAGE_FORMAT format;
			// Indexes 0 to 3 map to BMP, JPEG, PNG and TARGA. Any other index, including -1 when
			// nothing is selected, returns silently without saving settings or closing.
			if (_FormatsBox.SelectedIndex == 0)
				format = FREE_IMAGE_FORMAT.FIF_BMP;
			else if (_FormatsBox.SelectedIndex == 1)
				format = FREE_IMAGE_FORMAT.FIF_JPEG;
			else if (_FormatsBox.SelectedIndex == 2)
				format = FREE_IMAGE_FORMAT.FIF_PNG;
			else if (_FormatsBox.SelectedIndex == 3)
				format = FREE_IMAGE_FORMAT.FIF_TARGA;
			else
				return;

			SoftwareSettings.Instance.LastExportedFormat = format;
			SoftwareSettings.Instance.LastExportedPath = ExportPath;

			ExportImagesHelper.SaveCuttedImages(ExportPath, format);
			DialogResult = true;
			Close();
		}
	}
}
