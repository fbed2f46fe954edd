/*
 * Holds the atlas project state as a lazily created singleton and notifies bindings through
 * PropertyChanged. Rectangles live in two places: each image's SonsRectangles and the flat
 * GlobalRectangleList, which the Add, Insert, Remove and Clear helpers update together. Selection
 * ids index into LoadedImages and the selected image's rectangles, and their setters push the
 * index into the attached ListBoxes and ask the SoftwareSettings panels to refresh. Fill moves the
 * images and settings of another instance into this one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;

namespace AtlasBuilder
{
	[Serializable]
	public class ProjectInfos : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		[XmlIgnore]
		private static ProjectInfos					_UniqueInstance = null;
		[XmlIgnore]
		public static ProjectInfos					Instance
		{
			get
			{
				// Initialize runs only for the singleton; an instance built with just the
				// constructor keeps field defaults, such as a rectangle id of 0 and
				// AllowTransparency false.
				if (_UniqueInstance == null)
				{
					_UniqueInstance = new ProjectInfos();
					_UniqueInstance.Initialize();
				}
				return (_UniqueInstance);
			}
		}

		[XmlIgnore]
		private int									_SelectedImageId = -1;
		[XmlIgnore]
		private int									_TextureWidth;
		[XmlIgnore]
		private int									_TextureHeight;

		public ProjectInfos()
		{
			// The collections and the brush exist from construction, so the getters and
			// SerializableBackgroundColor work before anything is loaded.
			LoadedImages = new ObservableCollection<ImageInfos>();
			GlobalRectangleList = new ObservableCollection<EditableRect>();
			_BackgroundColor = new SolidColorBrush(Colors.Black);
		}

		public void Initialize()
		{
			SelectedImageId = -1;
			SelectedRectangleId = -1;
			PackerMargin = 0;
			TransparentBackground = false;
			AllowTransparency = true;
			PremultiplyAlpha = false;
		}

		public int TextureWidth
		{
			get { return _TextureWidth; }
			set
			{
				_TextureWidth = value;
				OnPropertyChanged("TextureWidth");
			}
		}
		public int TextureHeight
		{
			get { return _TextureHeight; }
			set
			{
				_TextureHeight = value;
				OnPropertyChanged("TextureHeight");
			}
		}
		
		public ObservableCollection<ImageInfos>		LoadedImages
		{
			get;
			set;
		}
		[XmlIgnore]
		public ObservableCollection<EditableRect>	GlobalRectangleList
		{
			get;
			set;
		}
		[XmlIgnore]
		public List<EditableRect>					OrderedGlobalRectangleList
		{
			// Built afresh on each read, in image order and then each image's own order, unlike
			// GlobalRectangleList, whose order follows insertion.
			get
			{
				List<EditableRect>	list = new List<EditableRect>();
				foreach (var i in LoadedImages)
				{
					list.AddRange(i.SonsRectangles);
				}
				return (list);
			}
		}

		[XmlIgnore]
		public ObservableCollection<EditableRect>	SelectedImageRectangles
		{
			get
			{
				// Returns null when no image is selected, so bound views show no rectangles.
				if (SelectedImageId != -1)
					return (LoadedImages[_SelectedImageId].SonsRectangles);
				return (null);
			}
		}
		[XmlIgnore]
		public ListBox								ImageListBox;
		[XmlIgnore]
		public ListBox								RectangleListBox;
		[XmlIgnore]
		private  int								_SelectedRectangleId;
		[XmlIgnore]
		public int									SelectedImageId
		{
			get { return (_SelectedImageId); }
			set
			{
				// The rectangle selection is cleared first, because rectangle ids index into the
				// previous image's list.
				SelectedRectangleId = -1;
				// Out-of-range values collapse to -1, e.g. 5 with three images loaded.
				if (value >= 0 && value < LoadedImages.Count)
					_SelectedImageId = value;
				else
					_SelectedImageId = -1;
				if (ImageListBox != null)
					ImageListBox.SelectedIndex = _SelectedImageId;
				OnPropertyChanged("SelectedImageRectangles");
				OnPropertyChanged("SelectedRectangleId");
				OnPropertyChanged("IsRectangleSelected");
			}
		}
		[XmlIgnore]
		public int									SelectedRectangleId
		{
			get { return (_SelectedRectangleId); }
			set
			{
				// Unlike SelectedImageId, this setter stores the value without a range check.
				_SelectedRectangleId = value;
				if (RectangleListBox != null)
					RectangleListBox.SelectedIndex = _SelectedRectangleId;
				// VisualizerPannel is used without a null check, so it must exist whenever a real
				// rectangle id is set.
				if (_SelectedRectangleId != -1)
					SoftwareSettings.Instance.VisualizerPannel.RefreshControls();
				OnPropertyChanged("IsRectangleSelected");
				OnPropertyChanged("SelectedRectangleId");
				if (SoftwareSettings.Instance.InfosPanel != null)
				{
					SoftwareSettings.Instance.InfosPanel.OnPropertyChanged("RectangleTopLeftX");
					SoftwareSettings.Instance.InfosPanel.OnPropertyChanged("RectangleTopLeftY");
					SoftwareSettings.Instance.InfosPanel.OnPropertyChanged("RectangleBottomRightX");
					SoftwareSettings.Instance.InfosPanel.OnPropertyChanged("RectangleBottomRightY");
				}
			}
		}
		[XmlIgnore]
		public bool									IsRectangleSelected
		{
			get
			{
				// True only when a rectangle is selected and the overlay is shown; id 2 with
				// ShowOverlay false gives false.
				if (SelectedRectangleId != -1 && SoftwareSettings.Instance.ShowOverlay == true)
					return (true);
				return (false);
			}
		}

		public void				AddRectangle(ImageInfos father, EditableRect rect)
		{
			GlobalRectangleList.Add(rect);
			father.SonsRectangles.Add(rect);
		}
		public void				InsertRectangle(ImageInfos father, int index, EditableRect rect)
		{
			// The rectangle goes at the end of the global list but at the given index in the
			// image's list, so the two orders can differ.
			GlobalRectangleList.Add(rect);
			father.SonsRectangles.Insert(index, rect);
		}
		public void				AddRectangleRange(ImageInfos father, IEnumerable<EditableRect> range)
		{
			// ToList takes a snapshot, so the range may be the same collection these calls change
			// without breaking the enumeration.
			foreach (var rect in range.ToList())
				AddRectangle(father, rect);
		}

		public void				ClearRectangles(ImageInfos father)
		{
			foreach (var rect in father.SonsRectangles)
				GlobalRectangleList.Remove(rect);
			father.SonsRectangles.Clear();
		}
		public void				RemoveRectangle(ImageInfos father, EditableRect rect)
		{
			GlobalRectangleList.Remove(rect);
			father.SonsRectangles.Remove(rect);
		}
		public void				RemoveRectangleAt(ImageInfos father, int index)
		{
			// The index must be valid for SonsRectangles, otherwise the lookup throws before
			// either list changes.
			EditableRect rect = father.SonsRectangles[index];
			GlobalRectangleList.Remove(rect);
			father.SonsRectangles.RemoveAt(index);
		}
		public void				RemoveRectangleRange(ImageInfos father, IEnumerable<EditableRect> range)
		{
			foreach (var rect in range.ToList())
				RemoveRectangle(father, rect);
		}

		public void				AddImage(ImageInfos image)
		{
			LoadedImages.Add(image);
			// Registers the rectangles the image already carries, such as those from a coordinate
			// file.
			foreach (EditableRect rect in image.SonsRectangles)
				GlobalRectangleList.Add(rect);
		}
		public void				InsertImage(int index, ImageInfos image)
		{
			LoadedImages.Insert(index, image);
			foreach (EditableRect rect in image.SonsRectangles)
				GlobalRectangleList.Add(rect);
		}
		public void				AddImageRange(IEnumerable<ImageInfos> range)
		{
			foreach (var image in range)
				AddImage(image);
		}
		public void				RemoveImage(ImageInfos image)
		{
			foreach (EditableRect rect in image.SonsRectangles)
				GlobalRectangleList.Remove(rect);
			LoadedImages.Remove(image);
		}
		public void				ClearImages()
		{
			LoadedImages.Clear();
			GlobalRectangleList.Clear();
		}

		[XmlIgnore]
		public SolidColorBrush		RealBackgroundColor
		{
			get
			{
				// Returns the stored brush even when the transparent background is on.
				return (_BackgroundColor);
			}
			set
			{
				_BackgroundColor = value;
				OnPropertyChanged("RealBackgroundColor");
				OnPropertyChanged("BackgroundColor");
			}
		}

		[XmlIgnore]
		private SolidColorBrush	_BackgroundColor;
		[XmlIgnore]
		public SolidColorBrush		BackgroundColor
		{
			get
			{
				// While transparency is on, this returns null so bound backgrounds draw no fill;
				// the brush itself stays stored.
				if (!TransparentBackground)
					return (_BackgroundColor);
				return (null);
			}
			set
			{
				_BackgroundColor = value;
				OnPropertyChanged("RealBackgroundColor");
				OnPropertyChanged("BackgroundColor");
			}
		}

		public Color				SerializableBackgroundColor
		{
			// Edits the existing brush's colour in place and raises no PropertyChanged, so
			// bindings keep the same brush instance.
			get { return (_BackgroundColor.Color); }
			set { _BackgroundColor.Color = value; }
		}

		public int					PackerMargin
		{
			get;
			set;
		}
		[XmlIgnore]
		private bool _TransparentBackground;
		public bool					TransparentBackground
		{
			get
			{
				return _TransparentBackground;
			}
			set
			{
				_TransparentBackground = value;
				// BackgroundColor is notified because its getter depends on this flag.
				OnPropertyChanged("BackgroundColor");
				OnPropertyChanged("TransparentBackground");
			}
		}
		// These two tell of their changes too, so the Settings dock's check boxes follow a loaded
		// or new project.
		[XmlIgnore]
		private bool _AllowTransparency, _PremultiplyAlpha;
		public bool					AllowTransparency
		{
			get { return _AllowTransparency; }
			set { _AllowTransparency = value; OnPropertyChanged("AllowTransparency"); }
		}
		public bool					PremultiplyAlpha
		{
			get { return _PremultiplyAlpha; }
			set { _PremultiplyAlpha = value; OnPropertyChanged("PremultiplyAlpha"); }
		}

		[XmlIgnore]
		public bool					CreateRectangleOnClick = false;

		public void		LoadImageFromFile(string path)
		{
			foreach (ImageInfos image in LoadedImages)
			{
				// Paths are compared as exact strings, so the same file written with different
				// casing is loaded again.
				if (image.ImagePath == path)
				{
					Console.WriteLine("Fail");
					return;
				}
			}
			try
			{
				var imageInfos = new ImageInfos(path);
				string	pathPack = path;
				// The extension is swapped for "pkat" and the dots are put back, e.g.
				// "a.b/img.png" splits into three parts and becomes "a.b/img.pkat".
				var		tmp = pathPack.Split('.');
				tmp[tmp.Length - 1] = "pkat";
				for (int i = 1; i < tmp.Length; ++i)
				{
					tmp[i] = "." + tmp[i];
				}
				pathPack = String.Concat(tmp);
				if (File.Exists(pathPack))
					ImportHelper.ImportHHCoordinateFile(imageInfos, pathPack);
				else
				{
					// Without a coordinate file, one rectangle spans the whole image, e.g. (0,0)
					// to (256,128) for a source 256 wide and 128 high.
					var wholeRect = new EditableRect(imageInfos, new Vector2f(0, 0), new Vector2f(imageInfos.Source.Width, imageInfos.Source.Height));
					imageInfos.SonsRectangles.Add(wholeRect);
				}
				// AddImage comes last, so an exception while loading or importing leaves the
				// project unchanged apart from the message box.
				AddImage(imageInfos);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Load error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}
		
		public void		Fill(ProjectInfos oth)
		{
			// The current images are cleared first; an image whose loading throws is reported and
			// skipped, and the loop goes on.
			ClearImages();
			foreach (ImageInfos oimage in oth.LoadedImages)
			{
				try
				{
					oimage.Fill();
					// The other project's image and rectangle objects are moved into this one, not
					// copied.
					LoadedImages.Add(oimage);
					foreach (EditableRect oneRect in oimage.SonsRectangles)
					{
						// Each rectangle is linked back to its parent image before it is
						// registered globally.
						oneRect.Fill(oimage);
						GlobalRectangleList.Add(oneRect);
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Load error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
			}
			// The scalar settings are copied after the images; the background colour is set in
			// place on this instance's brush.
			SerializableBackgroundColor = oth.SerializableBackgroundColor;
			PackerMargin = oth.PackerMargin;
			TransparentBackground = oth.TransparentBackground;
			AllowTransparency = oth.AllowTransparency;
			PremultiplyAlpha = oth.PremultiplyAlpha;
			TextureWidth = oth.TextureWidth;
			TextureHeight = oth.TextureHeight;
		}

		public void ResetProject()
		{
			// The texture size and packer margin are not reset here.
			_BackgroundColor.Color = Colors.Black;
			TransparentBackground = false;
			AllowTransparency = true;
			PremultiplyAlpha = false;
			ClearImages();
		}
	}
}
