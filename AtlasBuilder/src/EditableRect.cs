/*
 * A rectangle region inside one atlas image, with change notices for data binding. It keeps two
 * raw corners in any order and derives a normalized top-left and bottom-right from them. Every
 * corner setter writes into whichever raw corner holds that edge and then normalizes again. Other
 * members turn these coordinates into a size, atlas-absolute positions, values divided by image or
 * texture size, and a scaled thumbnail brush. Only Corner1, Corner2 and RectangleName lack
 * XmlIgnore, so after loading, Fill must reattach the father image and thumbnail.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Xml.Serialization;
using HHActions;

namespace AtlasBuilder {
    /// <summary>Classe définissant un rectangle monté en ObservableCollection dans ImageInfos.</summary>
    [Serializable]
    public class EditableRect : System.ComponentModel.INotifyPropertyChanged {
        // Events
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public so that commands can announce derived values such as Size. With no subscriber it
        /// does nothing.
        /// </summary>
        public void OnPropertyChanged(String propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        // Constructors
        public EditableRect(ImageInfos father) {
            FatherImage = father;
            Thumbnail   = new ImageBrush(FatherImage.Source);
            RefreshThumbnail();
        }
        public EditableRect(ImageInfos father, Vector2f top_left, Vector2f bottom_right) {
            FatherImage = father;
            // Assigning through Corner1 and Corner2 normalizes TopLeft and BottomRight before the
            // thumbnail brush is built from them.
            Corner1     = top_left;
            Corner2     = bottom_right;
            Thumbnail   = new ImageBrush(FatherImage.Source);
            RefreshThumbnail();
        }
        /// <summary>
        /// Uniquement pour l'exportation binaire des données en Xml.
        /// </summary>
        public EditableRect() {

        }

        // Methodes
        /// <summary>
        /// Récupère les valeurs de ses coordonnées d'origines et réassigne les valeurs de TopLeft et BottomRight.
        /// </summary>
        void ReorganiseCoordinates() {
            // Example: Corner1 (30,5) and Corner2 (10,20) give TopLeft (10,5) and BottomRight
            // (30,20), so TopLeft never exceeds BottomRight on either axis.
            _TopLeft.X	  = Math.Min(_Corner1.X, _Corner2.X);
            _TopLeft.Y	 = Math.Min(_Corner1.Y, _Corner2.Y);
            _BottomRight.X = Math.Max(_Corner1.X, _Corner2.X);
            _BottomRight.Y = Math.Max(_Corner1.Y, _Corner2.Y);
        }
        /// <summary>Détermine si le Vector2f donné est situé au niveau du TopLeft de cette instance.</summary>
        /// <param name="x">Position en x à vérifier.</param>
        /// <param name="y">Position en y à vérifier.</param>
        public bool IsTopLeft(float x, float y) {
            // True only when the point is strictly left of and above BottomRight, so it could
            // become the top-left corner without crossing the opposite corner. Points on that edge
            // return false. The other corner and side tests make the same strict comparison
            // against the opposite corner or edge.
            return (x < BottomRight.X && y < BottomRight.Y) ? (true) : (false);
        }
        public bool IsTopRight(float x, float y) {
            return (x > TopLeft.X && y < BottomRight.Y) ? (true) : (false);
        }
        public bool IsBottomLeft(float x, float y) {
            return (x < BottomRight.X && y > TopLeft.Y) ? (true) : (false);
        }
        public bool IsBottomRight(float x, float y) {
            return (x > TopLeft.X && y > TopLeft.Y) ? (true) : (false);
        }
        public bool IsTop(float y) {
            return (y < BottomRight.Y) ? (true) : (false);
        }
        public bool IsBottom(float y) {
            return (y > TopLeft.Y) ? (true) : (false);
        }
        public bool IsLeft(float x) {
            return (x < BottomRight.X) ? (true) : (false);
        }
        public bool IsRight(float x) {
            return (x > TopLeft.X) ? (true) : (false);
        }

        // Coordinates
        /// <summary>Obtient ou définit la position initiale.</summary>
        public Vector2f Corner1 {
            get { return _Corner1; }
            // Raises TopLeft, BottomRight and Size but not TopRight or BottomLeft, and does not
            // refresh the thumbnail.
            set { _Corner1 = value; ReorganiseCoordinates(); OnPropertyChanged("TopLeft"); OnPropertyChanged("BottomRight"); OnPropertyChanged("Size"); }
        }
        /// <summary>Obtient ou définit la position finale.</summary>
        public Vector2f Corner2 {
            get { return _Corner2; }
            set { _Corner2 = value; ReorganiseCoordinates(); OnPropertyChanged("TopLeft"); OnPropertyChanged("BottomRight"); OnPropertyChanged("Size"); }
        }
        /// <summary>Obtient ou définit la position en haut à gauche du rectangle en fonction de l'image parente.</summary>
        [XmlIgnore]
        public Vector2f TopLeft {
            get { return _TopLeft; }
            set {
                // X goes to whichever raw corner holds the left edge and Y to whichever holds the
                // top edge. For example, with Corner1 (30,5) and Corner2 (10,20), X goes to
                // Corner2 and Y to Corner1. On a tie, the else branch writes Corner2. If the new
                // value passes the opposite edge, normalization swaps the two roles.
                if (_Corner1.X < _Corner2.X) _Corner1.X = value.X;
                else _Corner2.X = value.X;
                if (_Corner1.Y < _Corner2.Y) _Corner1.Y = value.Y;
                else _Corner2.Y = value.Y;
                ReorganiseCoordinates();
                OnPropertyChanged("TopLeft");
                OnPropertyChanged("Size");
            }
        }
        [XmlIgnore]
        public Vector2f TopRight {
            get { return new Vector2f { X = _BottomRight.X, Y = _TopLeft.Y }; }
            set {
                // X goes to the corner holding the right edge and Y to the one holding the top
                // edge.
                if (_Corner1.X > _Corner2.X) _Corner1.X = value.X;
                else _Corner2.X = value.X;
                if (_Corner1.Y < _Corner2.Y) _Corner1.Y = value.Y;
                else _Corner2.Y = value.Y;
                ReorganiseCoordinates();
                OnPropertyChanged("TopRight");
                OnPropertyChanged("Size");
            }
        }
        /// <summary>Obtient ou définit la position en bas à droite du rectangle en fonction de l'image parente.</summary>
        [XmlIgnore]
        public Vector2f BottomRight {
            get { return _BottomRight; }
            set {
                if (_Corner1.X > _Corner2.X) _Corner1.X = value.X;
                else _Corner2.X = value.X;
                if (_Corner1.Y > _Corner2.Y) _Corner1.Y = value.Y;
                else _Corner2.Y = value.Y;
                ReorganiseCoordinates();
                OnPropertyChanged("BottomRight");
                OnPropertyChanged("Size");
            }
        }
        [XmlIgnore]
        public Vector2f BottomLeft {
            get { return new Vector2f { X = _TopLeft.X, Y = _BottomRight.Y}; }
            set {
                // Same pattern: X goes to the corner holding the left edge and Y to the one
                // holding the bottom edge.
                if (_Corner1.X < _Corner2.X) _Corner1.X = value.X;
                else _Corner2.X = value.X;
                if (_Corner1.Y > _Corner2.Y) _Corner1.Y = value.Y;
                else _Corner2.Y = value.Y;
                ReorganiseCoordinates();
                OnPropertyChanged("BottomLeft");
                OnPropertyChanged("Size");
            }
        }
        /// <summary>Longueur et profondeur du rectangle.</summary>
        [XmlIgnore]
        public Vector2f Size {
            // Never negative because of the normalization. For example, TopLeft (10,5) and
            // BottomRight (30,20) give (20,15).
            get { return new Vector2f( _BottomRight.X - _TopLeft.X, _BottomRight.Y - _TopLeft.Y); }
        }

        // Appearance
        [XmlIgnore]
        public ImageBrush Thumbnail { get; set; }
        public void RefreshThumbnail() {
            // Thumbnail stays null for an instance made with the parameterless constructor until
            // Fill runs, so the call does nothing before then.
            if (Thumbnail != null) {
                // Rect is a value type, so scaling tmpRect below leaves the Viewbox just assigned
                // unchanged. The Viewbox is given as fractions of the source image.
                Rect tmpRect = SubCoordinates;
                Thumbnail.Viewbox = tmpRect;
                tmpRect.Height *= FatherImage.Source.Height;
                tmpRect.Width *= FatherImage.Source.Width;
                // The longer side becomes 40 and the other keeps the aspect ratio, truncated by
                // the int cast. For example, a 200x50 region gives 40x10, and a square region
                // takes the else branch and gives 40x40.
                if (tmpRect.Width > tmpRect.Height) {
                    ThumbnailHeight = (int)(40 * (tmpRect.Height / tmpRect.Width));
                    ThumbnailWidth   = 40;
                }
                else {
                    ThumbnailWidth   = (int)(40 * (tmpRect.Width / tmpRect.Height));
                    ThumbnailHeight = 40;
                }
                Thumbnail.Stretch = System.Windows.Media.Stretch.Fill;
                OnPropertyChanged("Thumbnail");
                OnPropertyChanged("ThumbnailWidth");
                OnPropertyChanged("ThumbnailHeight");
            }
        }
        [XmlIgnore]
        public int ThumbnailWidth { get; set; }
        [XmlIgnore]
        public int ThumbnailHeight { get; set; }
        [XmlIgnore]
        Vector2f         _Corner1 = new Vector2f();
        [XmlIgnore]
        Vector2f         _Corner2 = new Vector2f();
        [XmlIgnore]
        Vector2f         _TopLeft = new Vector2f();
        [XmlIgnore]
        Vector2f         _BottomRight = new Vector2f();

        // Names
        [XmlIgnore]
        string            _RectangleName;
        public string RectangleName {
            // The name is built once and cached as the image name plus the rectangle's 1-based
            // position in SonsRectangles; for example, the third rectangle of "tiles" becomes
            // "tiles 3". Later reordering does not change it, and a rectangle not in the list gets
            // 0.
            get { if (_RectangleName == null) { _RectangleName = FatherImage.ImageName + " " + (FatherImage.SonsRectangles.IndexOf(this) + 1).ToString(); } return _RectangleName; }
            set { _RectangleName = value; OnPropertyChanged("RectangleName"); }
        }

        // OtherCoordinates
        [XmlIgnore]
        public Vector2f AbsoluteTopRight {
            get {
                Vector2f vec = TopRight;
                // The absolute values add the father image's position in the atlas to the
                // image-relative corner.
                vec.X += FatherImage.Position.X;
                vec.Y += FatherImage.Position.Y;
                return vec;
            }
        }
        [XmlIgnore]
        public Vector2f AbsoluteBottomLeft {
            get {
                Vector2f vec = BottomLeft;
                vec.X += FatherImage.Position.X;
                vec.Y += FatherImage.Position.Y;
                return vec;
            }
        }
        [XmlIgnore]
        public Vector2f AbsoluteTopLeft {
            get {
                Vector2f vec = new Vector2f(TopLeft);
                vec.X += FatherImage.Position.X;
                vec.Y += FatherImage.Position.Y;
                return vec;
            }
        }
        [XmlIgnore]
        public Vector2f ClampedAbsoluteTopLeft {
            get {
                Vector2f vec = new Vector2f(TopLeft);
                vec.X += FatherImage.Position.X;
                vec.Y += FatherImage.Position.Y;
                // Dividing by the atlas texture size gives texture-relative values. For example,
                // TopLeft (16,8) in an image at (64,0) on a 256x128 texture gives (80,8), then
                // (0.3125,0.0625).
                vec.X /= ProjectInfos.Instance.TextureWidth;
                vec.Y /= ProjectInfos.Instance.TextureHeight;
                return vec;
            }
        }
        [XmlIgnore]
        public Vector2f AbsoluteBottomRight {
            get {
                Vector2f vec = new Vector2f(BottomRight);
                vec.X += FatherImage.Position.X;
                vec.Y += FatherImage.Position.Y;
                return vec;
            }
        }
        [XmlIgnore]
        public Vector2f ClampedAbsoluteBottomRight {
            get {
                Vector2f vec = new Vector2f(BottomRight);
                vec.X += FatherImage.Position.X;
                vec.Y += FatherImage.Position.Y;
                vec.X /= ProjectInfos.Instance.TextureWidth;
                vec.Y /= ProjectInfos.Instance.TextureHeight;
                return vec;
            }
        }
        [XmlIgnore]
        public Vector2f ClampedTopLeft {
            get {
                Vector2f vec = new Vector2f(TopLeft);
                // Relative to the father image rather than the atlas: divided by the image's own
                // width and height.
                vec.X /= FatherImage.Width;
                vec.Y /= FatherImage.Height;
                return vec;
            }
        }
        [XmlIgnore]
        public Vector2f ClampedBottomRight {
            get {
                Vector2f vec = new Vector2f(BottomRight);
                vec.X /= FatherImage.Width;
                vec.Y /= FatherImage.Height;
                return vec;
            }
        }
        [XmlIgnore]
        public Rect SubCoordinates {
            get {
                // Same fractions as ClampedTopLeft, plus the size. For example, TopLeft (10,5) and
                // Size (20,15) in a 100x50 image give (0.1, 0.1, 0.2, 0.3).
                return new Rect(TopLeft.X / FatherImage.Width, TopLeft.Y / FatherImage.Height,
                                      Size.X / FatherImage.Width, Size.Y / FatherImage.Height);
            }
        }
        [XmlIgnore]
        public ImageInfos FatherImage { get; set; }
        public void Fill(ImageInfos father) {
            // Restores the father image and thumbnail, which XML loading skips, for an instance
            // built by the parameterless constructor. The father image must have a Source.
            FatherImage = father;
            Thumbnail   = new ImageBrush(FatherImage.Source);
            RefreshThumbnail();
        }
    }
}
