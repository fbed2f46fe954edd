/*
 * WPF toolbar whose click handlers act on the shared SoftwareSettings and ProjectInfos singletons:
 * they save the atlas project, import images and switch the displayed colour channels. Importing
 * loads every chosen file, then repacks the atlas once and raises a change notification so that
 * views showing the rectangles refresh.
 */
using System.Windows;
using System.Windows.Controls;

namespace AtlasBuilder
{
    /// <summary>
    /// Logique d'interaction pour AtlasBuilderToolBar.xaml
    /// </summary>
    public partial class AtlasBuilderToolBar : ToolBar
    {
        
        public AtlasBuilderToolBar()
        {
            InitializeComponent();
        }

        private void OnSaveAtlasProject(object sender, RoutedEventArgs e)
        {
            // With no stored project path, the user picks a target file; cancelling the dialog
            // saves nothing.
            if (SoftwareSettings.Instance.ProjectPath == null)
            {
                System.Windows.Forms.SaveFileDialog f = new System.Windows.Forms.SaveFileDialog();
                f.Filter = "Atlas Project (*.atl)| *.atl";
                f.Title = "Save atlas project";
                f.RestoreDirectory = true;

                if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ExportImagesHelper.ExportAtlasProject(f.FileName);
                }
            }
            else
            {
                ExportImagesHelper.ExportAtlasProject(SoftwareSettings.Instance.ProjectPath);
            }
        }

        private void OnLoadImage(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog f = new System.Windows.Forms.OpenFileDialog();
            f.Filter = "Images Files (*.*)| *.*";
            f.Title = "Open images files";
            f.RestoreDirectory = true;
            f.Multiselect = true;

            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string filename in f.FileNames)
                    ProjectInfos.Instance.LoadImageFromFile(filename);
                // Packing runs once after all selected files are loaded, not once per image; the
                // notification then tells listeners of GlobalRectangleList to re-read the new
                // layout.
                PackTextures.StandardAlgorithmPack();
                ProjectInfos.Instance.OnPropertyChanged("GlobalRectangleList");
            }
        }

        private void OnChannelChange(object sender, RoutedEventArgs e)
        {
            // When alpha is the only channel shown (R, G and B all off), every loaded image
            // switches to its alpha mask; any other combination goes through ChangeChannels.
            if(SoftwareSettings.Instance.ShowA && !SoftwareSettings.Instance.ShowR && !SoftwareSettings.Instance.ShowG && !SoftwareSettings.Instance.ShowB)
            {
                foreach (var image in ProjectInfos.Instance.LoadedImages)
                {
                    image.ShowAlphaMask();
                }
            }
            else
            {
                foreach (var image in ProjectInfos.Instance.LoadedImages)
                {
                    image.ChangeChannels();
                }
            }                       
        }
    }
}
