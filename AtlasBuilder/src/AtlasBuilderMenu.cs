/*
 * Menu handlers show Windows Forms file dialogs and pass the chosen paths to the loading, packing
 * and export helpers. Loading images or a project repacks every loaded image through
 * PackTextures.StandardAlgorithmPack. The save handlers differ in their dialog filters, and in
 * whether coordinates are written along with the image. The menu keeps no state of its own; it
 * reads and changes the ProjectInfos and SoftwareSettings singletons.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace AtlasBuilder
{
	public partial class AtlasBuilderMenu : Menu
	{
		/// <summary>
		/// The window becomes the DataContext before InitializeComponent runs, so bindings declared
		/// in the markup resolve against it.
		/// </summary>
		public AtlasBuilderMenu(FloatingMainWindow other)
		{
			DataContext = other;
			InitializeComponent();
		}

		private void OnLoadImage(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			openFileDialog1.Filter = "Images Files (*.*)| *.*";
			openFileDialog1.Title = "Open images files";
			openFileDialog1.RestoreDirectory = true;
			// Multiselect allows several images to be picked in one dialog.
			openFileDialog1.Multiselect = true;

			if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				foreach (string file in openFileDialog1.FileNames)
				{
					ProjectInfos.Instance.LoadImageFromFile(file);
				}

				// Packing runs once, after every picked file is loaded, rather than once per file;
				// the change notification then tells bound views that the rectangles moved.
				PackTextures.StandardAlgorithmPack();
				ProjectInfos.Instance.OnPropertyChanged("GlobalRectangleList");
			}
		}

		private void OnSaveAtlas(object sender, RoutedEventArgs e)
		{
			// Passing true asks SaveImageInFile to write coordinates together with the image.
			SaveImage(true);
		}

		/// <summary>
		/// Limits the dialog to the atlas coordinate extension and writes only the coordinate file
		/// to the chosen path.
		/// </summary>
		private void SaveAtlasFile()
		{
			System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			saveFileDialog1.AddExtension = true;
			saveFileDialog1.FilterIndex = 1;
			saveFileDialog1.Filter =
				"PopcornFX Atlas File (*.pkat)|*.pkat";
			if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				ExportImagesHelper.SaveHHCoordinateFile(saveFileDialog1.FileName);
			}
		}

		private void SaveImage(bool saveCoordinate)
		{
			System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			saveFileDialog1.AddExtension = true;
			// FilterIndex is 1-based, so 3 preselects the PNG entry of the filter below.
			saveFileDialog1.FilterIndex = 3;
			saveFileDialog1.Filter =
				"JPG Files (*.jpg)|*.jpg|" +
				"BMP Files (*.bmp)|*.bmp|" +
				"PNG Files (*.png)|*.png|" +
				"TGA Files (*.tga)|*.tga|" +
                "Atlas Files (*.pkat)|*.pkat";
			if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string fileName = saveFileDialog1.FileName;
				string ext = System.IO.Path.GetExtension(fileName).ToLower();
				// Recognised extensions are stripped so the helper receives the directory plus
				// base name, e.g. C:\out\atlas.png becomes C:\out\atlas; an unrecognised one such
				// as atlas.v2 is kept whole.
				if (ext == ".pkat" || ext == ".atl" || ext == ".jpg" || ext == ".bmp" || ext == ".png" || ext == ".tga")
				{
					fileName = System.IO.Path.GetDirectoryName(fileName) +
						"\\" + System.IO.Path.GetFileNameWithoutExtension(fileName);
				}

				// The format comes from the filter the user picked, not from the typed extension.
				// Index 5, the atlas filter, saves the atlas coordinate file.
				if (saveFileDialog1.FilterIndex == 1)
				{
					ExportImagesHelper.SaveImageInFile(fileName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_JPEG, saveCoordinate);
				}
				else if (saveFileDialog1.FilterIndex == 2)
				{
					ExportImagesHelper.SaveImageInFile(fileName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_BMP, saveCoordinate);
				}
				else if (saveFileDialog1.FilterIndex == 3)
				{
					ExportImagesHelper.SaveImageInFile(fileName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_PNG, saveCoordinate);
				}
				else if (saveFileDialog1.FilterIndex == 4)
				{
					ExportImagesHelper.SaveImageInFile(fileName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_TARGA, saveCoordinate);
				}
				else if (saveFileDialog1.FilterIndex == 5)
				{
					// This branch uses the dialog's unstripped file name, so the coordinate file
					// keeps the extension the user typed.
					ExportImagesHelper.SaveHHCoordinateFile(saveFileDialog1.FileName);
				}
			}
		}

		private void OnSaveAtlasImage(object sender, RoutedEventArgs e)
		{
			// Passing false writes the image alone, without its coordinates.
			SaveImage(false);
		}

		private void OnSaveAtlasCoord(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			saveFileDialog1.Filter = "Atlas Files (*.pkat)|*.pkat";
			saveFileDialog1.Title = "Save atlas files";
			saveFileDialog1.RestoreDirectory = true;

			if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				ExportImagesHelper.SaveHHCoordinateFile(saveFileDialog1.FileName);
			}
		}
		private void OnSaveAtlasProjectAs(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			saveFileDialog1.Filter = "Atlas Project (*.atl)| *.atl";
			saveFileDialog1.Title = "Save atlas project";
			saveFileDialog1.RestoreDirectory = true;

			if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				ExportImagesHelper.ExportAtlasProject(saveFileDialog1.FileName);
			}
		}

		private void OnLoadAtlasProject(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			openFileDialog1.Filter = "Project Files (*.atl)| *.atl";
			openFileDialog1.Title = "Open project file";
			openFileDialog1.RestoreDirectory = true;

			if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Positions are recomputed by packing right after the project is loaded, and the
				// action manager is then cleared so it starts empty for that project.
				ImportHelper.LoadAtlasProject(openFileDialog1.FileName);

				PackTextures.StandardAlgorithmPack();
				SoftwareSettings.Instance.ActionManager.Clear();
			}
		}

		private void OnCreateNewProject(object sender, RoutedEventArgs e)
		{
			// The prompt appears only when ModifsSaved is false; answering No returns before
			// anything is reset, and any other case falls through to reset both singletons.
			if (!SoftwareSettings.Instance.ModifsSaved && MessageBox.Show(
					"You have some unsaved modifications to this project.\nAre you sure you want to create a new project?",
					"Modifications not saved", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
			{
				return;
			}

			ProjectInfos.Instance.ResetProject();
			SoftwareSettings.Instance.ResetProject();
		}
	}
}
