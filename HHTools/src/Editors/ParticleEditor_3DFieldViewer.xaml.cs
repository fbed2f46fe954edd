/*
 * Renders a preview image of a sampled field from a source object, and lets the user pan with the
 * middle mouse button, zoom with the wheel, switch between two sample modes and choose between two
 * canvas sizes. The constructor subscribes to each source field's Notifiers, so a change to any of
 * those fields re-renders. Loaded sets the loaded flag, re-subscribes and sets the canvas to
 * 256x256, which triggers the first render. Unloaded and the finalizer detach the handlers. Every
 * render goes through OnRefreshField, which does nothing until Loaded has run. The image reaches
 * the XAML through the TextureSource dependency property.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using HHTools.Utils;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for ParticleEditor_3DFieldViewer.xaml
    /// </summary>
    public partial class ParticleEditor_3DFieldViewer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// When null, nothing is subscribed and nothing is ever rendered.
        /// </summary>
        public HHBaseObject FieldSourceObject;

        public DelegateCommand RefreshFieldCommand { get; set; }
        public DelegateCommand Preview256x256 { get; set; }
        public DelegateCommand Preview640x320 { get; set; }
        public DelegateCommand SetViewModePotential { get; set; }
        public DelegateCommand SetViewModeCurl { get; set; }
        public ToolBarTray Tray = null;
        /// <summary>
        /// Passed unchanged to the backend sampler. A value of 0 shows the potential icon, and any
        /// other value shows the curl icon.
        /// </summary>
        public int FieldToSample = 0;

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gates OnRefreshField, so state changes made before Loaded are only stored.
        /// </summary>
        private bool m_Loaded = false;

        private float ZoomFactorStorage = 1.0f;
        /// <summary>
        /// The setter re-renders at once. Each wheel notch adds Delta/100, so a delta of 120 adds
        /// 1.2. GetZoomScale turns this raw value into the sampler scale.
        /// </summary>
        public float ZoomFactor
        {
            get
            {
                return ZoomFactorStorage;
            }
            set
            {
                ZoomFactorStorage = value;
                OnRefreshField();
            }
        }
        /// <summary>
        /// Offsets passed to the sampler and changed by middle-button dragging.
        /// </summary>
        public float PanX = 0.0f;
        public float PanY = 0.0f;

        private System.Windows.Point m_LastCursorPos;


        public ParticleEditor_3DFieldViewer(HHBaseObject src)
        {
            FieldSourceObject = src;

            // Defaults to mode 1 unless the source object has a DefaultSampledField value.
            int viewMode = 1;

            if(FieldSourceObject != null)
            {
                foreach (HHBaseObjectField fld in FieldSourceObject.Fields)
                {
                    fld.Notifiers += OnSrcFieldChanged;
                }

                if (FieldSourceObject.ContainsField("DefaultSampledField"))
                {
                    viewMode = FieldSourceObject["DefaultSampledField"].Value;
                }
            }

            // Runs before InitializeComponent and before Loaded, so it only stores the mode and
            // the icon; no render happens yet.
            OnSetViewMode(viewMode);

            RefreshFieldCommand = new DelegateCommand(OnRefreshField);
            Preview256x256 = new DelegateCommand(OnPreview256x256);
            Preview640x320 = new DelegateCommand(OnPreview640x320);
            SetViewModePotential = new DelegateCommand(OnSetViewModePotential);
            SetViewModeCurl = new DelegateCommand(OnSetViewModeCurl);

            // Lets the XAML bind to the commands, TextureSource and ViewModeIcon on this control.
            this.DataContext = this;
            this.Unloaded += OnUnloaded;
            InitializeComponent();
        }

        /// <summary>
        /// These handlers are removed when the viewer is unloaded and by the finalizer. While they stay attached, the source
        /// object's fields keep this viewer reachable.
        /// </summary>
        ~ParticleEditor_3DFieldViewer()
        {
            if(FieldSourceObject != null)
            {
                foreach (HHBaseObjectField fld in FieldSourceObject.Fields)
                {
                    fld.Notifiers -= OnSrcFieldChanged;
                }
            }
        }

        /// <summary>
        /// Any change to a subscribed field triggers a full re-render.
        /// </summary>
        bool OnSrcFieldChanged(object o)
        {
            OnRefreshField();
            return true;
        }

        

        public static readonly DependencyProperty TextureSourceProperty =
           DependencyProperty.Register("TextureSource", typeof(System.Windows.Media.Imaging.BitmapSource), typeof(ParticleEditor_3DFieldViewer), new System.Windows.PropertyMetadata(null));

        /// <summary>
        /// OnRefreshField reads the canvas size, so the size must be set before the refresh.
        /// </summary>
        void OnPreview256x256()
        {
            _Canvas.Width = 256;
            _Canvas.Height = 256;
            OnRefreshField();
        }

        void OnPreview640x320()
        {
            _Canvas.Width = 640;
            _Canvas.Height = 320;
            OnRefreshField();
        }

        /// <summary>
        /// Negates and clamps the zoom value to [-1000, 1000], then returns exp(0.2 * zoom). For
        /// example, a ZoomFactor of 0 gives 1, 5 gives about 0.368 and -5 gives about 2.718, so a
        /// larger ZoomFactor gives a smaller scale.
        /// </summary>
        public float GetZoomScale()
        {
            float zoom = -ZoomFactorStorage;
            zoom = Math.Max(Math.Min(zoom, 1000), -1000);

            return (float)Math.Exp(0.2f * zoom);
        }

        void OnRefreshField()
        {
            if (FieldSourceObject != null && m_Loaded)
            {

                // The canvas sizes in double are truncated to whole pixels.
                int width = (int)_Canvas.Width;
                int height = (int)_Canvas.Height;

                float zoomScale = GetZoomScale();

                TextureSource = EditorBackend.GetImageFromTurbulenceSampler(FieldSourceObject, width, height, this.PanX, this.PanY, 0.0f, zoomScale, this.FieldToSample);
            }
        }

        public System.Windows.Media.Imaging.BitmapSource TextureSource
        {
            set
            {
                this.SetValue(TextureSourceProperty, value);
            }

            get
            {
                return (System.Windows.Media.Imaging.BitmapSource)GetValue(TextureSourceProperty);

            }
        }

        void OnFieldChanged(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The constructor has already subscribed, so removing before adding keeps a single
        /// subscription. After an unload and reload, this adds the subscription back.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.m_Loaded = true;

            if (FieldSourceObject != null)
            {
                foreach (HHBaseObjectField fld in FieldSourceObject.Fields)
                {
                    fld.Notifiers -= OnSrcFieldChanged;
                    fld.Notifiers += OnSrcFieldChanged;
                }
            }

            // Sets the default canvas size, and its refresh is the first render.
            OnPreview256x256();
        }

        /// <summary>
        /// Detaches the handlers that OnLoaded reattaches if the control loads again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (FieldSourceObject != null)
            {
                foreach (HHBaseObjectField fld in FieldSourceObject.Fields)
                {
                    fld.Notifiers -= OnSrcFieldChanged;
                }
            }
        }

        /// <summary>
        /// A plain property, so OnSetViewMode raises its change notice manually.
        /// </summary>
        public string ViewModeIcon { get; set; }


        public void OnSetViewModePotential()
        {
            OnSetViewMode(0);
        }

        public void OnSetViewModeCurl()
        {
            OnSetViewMode(1);
        }

        public void OnSetViewMode(int mode)
        {
            FieldToSample = mode;

            if (mode == 0)
            {
                ViewModeIcon = "3DFieldViewPotential";
            }
            else
            {
                ViewModeIcon = "3DFieldViewCurl";
            }

            // The refresh is skipped if the control has not loaded yet, but the icon notice is
            // still raised.
            OnRefreshField();

            OnPropertyChanged("ViewModeIcon");
        }

        /// <summary>
        /// Records the anchor point for a middle-button drag.
        /// </summary>
        void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                System.Windows.Point currentPos = e.GetPosition(this);

                m_LastCursorPos = currentPos;
            }
        }

        void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                System.Windows.Point currentPos = e.GetPosition(this);

                float zoomScale = GetZoomScale();

                // One pixel moves the view 1/64 unit times the zoom scale, so panning speed
                // follows the zoom. At scale 1, dragging 64 px right lowers PanX by 1, and
                // dragging 64 px down raises PanY by 1.
                float mousePosToUVInc = (1.0f / 64.0f) * zoomScale;

                PanX += mousePosToUVInc * (float)(m_LastCursorPos.X - currentPos.X);
                PanY += mousePosToUVInc * (float)(-(m_LastCursorPos.Y - currentPos.Y));

                // Moving the anchor makes each move event apply only its own delta.
                m_LastCursorPos = currentPos;

                OnRefreshField();
            }
        }

        void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.ZoomFactor += e.Delta / 100.0f;
        }
    }
}
