using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using FreeImageAPI;

namespace AtlasBuilder
{
    /// <summary>
    /// One source image of the atlas: its pixels, its place in the atlas and its rectangles.
    /// Only the path, the place and the rectangles reach the project file; Fill reloads the rest.
    /// </summary>
    [Serializable]
    public class ImageInfos : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The project file being written or read; while it is set, ImagePath is stored relative
        /// to its folder.
        /// </summary>
        [XmlIgnore]
        public static string ProjectPath;

        [XmlIgnore]
        private string _ImagePath;
        [XmlIgnore]
        private byte[] _Pixels;
        [XmlIgnore]
        private Vector2f _Position = new Vector2f();

        public ImageInfos()
        {
            SonsRectangles = new ObservableCollection<EditableRect>();
        }

        public ImageInfos(string path) : this()
        {
            ImagePath = path;
            Fill();
        }

        public string ImagePath
        {
            get
            {
                if (ProjectPath != null)
                    return Path.GetRelativePath(Path.GetDirectoryName(Path.GetFullPath(ProjectPath)), _ImagePath);
                return _ImagePath;
            }
            set
            {
                _ImagePath = (ProjectPath != null && !Path.IsPathRooted(value)) ? Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ProjectPath)), value)) : value;
            }
        }

        [XmlIgnore]
        public string ImageName
        {
            get { return Path.GetFileNameWithoutExtension(_ImagePath); }
        }

        public Vector2f Position
        {
            get { return _Position; }
            set { _Position = value; OnPropertyChanged("Position"); }
        }

        public ObservableCollection<EditableRect> SonsRectangles { get; set; }

        [XmlIgnore]
        public ImageSource Source { get; private set; }
        [XmlIgnore]
        public FIBITMAP LoadedImage;
        [XmlIgnore]
        public float Width { get; private set; }
        [XmlIgnore]
        public float Height { get; private set; }
        [XmlIgnore]
        public float PixelNumber
        {
            get { return Width * Height; }
        }

        /// <summary>
        /// Loads the pixels from ImagePath through FreeImage (so every format that the atlas is
        /// saved in, TGA included), as 32-bit BGRA.
        /// </summary>
        public void Fill()
        {
            FIBITMAP loaded = FreeImage.LoadEx(Path.GetFullPath(_ImagePath));
            if (loaded.IsNull)
                throw new IOException("Can't read the image \"" + _ImagePath + "\"");
            int w = (int)FreeImage.GetWidth(loaded), h = (int)FreeImage.GetHeight(loaded);
            _Pixels = new byte[w * h * 4];
            FreeImage.ConvertToRawBits(_Pixels, loaded, w * 4, 32, 0, 0, 0, true);
            Width = w;
            Height = h;
            if (!LoadedImage.IsNull)
                FreeImage.UnloadEx(ref LoadedImage);
            LoadedImage = loaded;
            ChangeChannels();
        }

        /// <summary>
        /// Shows the channels that SoftwareSettings leaves on; a channel turned off reads 0, and
        /// alpha turned off reads opaque.
        /// </summary>
        public void ChangeChannels()
        {
            SoftwareSettings s = SoftwareSettings.Instance;
            byte[] shown = (byte[])_Pixels.Clone();
            for (int i = 0; i < shown.Length; i += 4)
            {
                if (!s.ShowB) shown[i] = 0;
                if (!s.ShowG) shown[i + 1] = 0;
                if (!s.ShowR) shown[i + 2] = 0;
                if (!s.ShowA) shown[i + 3] = 255;
            }
            SetSource(shown);
        }

        /// <summary>
        /// Shows the alpha channel alone, as grey levels.
        /// </summary>
        public void ShowAlphaMask()
        {
            byte[] shown = new byte[_Pixels.Length];
            for (int i = 0; i < shown.Length; i += 4)
            {
                shown[i] = shown[i + 1] = shown[i + 2] = _Pixels[i + 3];
                shown[i + 3] = 255;
            }
            SetSource(shown);
        }

        private void SetSource(byte[] pixels)
        {
            BitmapSource source = BitmapSource.Create((int)Width, (int)Height, 96, 96, PixelFormats.Bgra32, null, pixels, (int)Width * 4);
            source.Freeze();
            Source = source;
            OnPropertyChanged("Source");
            foreach (EditableRect rect in SonsRectangles)
            {
                if (rect.Thumbnail != null)
                    rect.Fill(this);
            }
        }
    }
}
