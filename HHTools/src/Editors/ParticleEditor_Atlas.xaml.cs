/*
 * Displays a texture atlas image, with colour channels masked on request, and overlays the atlas
 * sub-rectangles taken from a backing object so the user can hover and select them. The
 * constructor resolves the image field and the rectangle fields, subscribes to their change
 * notifiers and to content-browser resource registration, then calls OnRefreshAtlas. Every one of
 * those notifications leads back to OnRefreshAtlas, which reloads the image, sizes the canvas and
 * rebuilds SubRects in canvas pixels. Hovering a rectangle updates HoveredIndex, and selection
 * changes write the selected IDs back into SelectedRectTarget. Loaded and Unloaded re-attach and
 * detach the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Documents;
using HHTools.Utils;

namespace HHTools.Editors
{

    /// <summary>
    /// Logique d'interaction pour ParticleEditor_Atlas.xaml
    /// </summary>
    public partial class ParticleEditor_Atlas : UserControl, INotifyPropertyChanged
    {
        #region ViewProperties
        /// <summary>
        /// Raised by OnPropertyChanged for the plain CLR properties such as HoveredIndex, which are
        /// not dependency properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Holds the bitmap actually shown, either the masked image or the unmasked original.
        /// </summary>
        public static readonly DependencyProperty TextureSourceProperty = DependencyProperty.Register("TextureSource",
            typeof(BitmapSource), typeof(ParticleEditor_Atlas), new PropertyMetadata(null));

        /// <summary>
        /// Rectangles already scaled to canvas pixels by OnRefreshAtlas; null when there is no
        /// rectangle source.
        /// </summary>
        public static readonly DependencyProperty SubRectsProperty = DependencyProperty.Register("SubRects",
            typeof(List<AtlasSubRect>), typeof(ParticleEditor_Atlas), new PropertyMetadata(null));

        public DelegateCommand RefreshAtlasCommand { get; set; }
        /// <summary>
        /// Channel flags passed to EditorBackend.MaskImage; changing one does not redraw until
        /// OnCheckedChanged or OnRefreshAtlas runs.
        /// </summary>
        public bool ShowR { get; set; }
        public bool ShowG { get; set; }
        public bool ShowB { get; set; }
        public bool ShowA { get; set; }

        private int _HoveredIndex;
        /// <summary>
        /// HooveredText is derived from the index, so both names are notified on every set.
        /// </summary>
        public int HoveredIndex { get { return _HoveredIndex; } set { _HoveredIndex = value; OnPropertyChanged("HoveredIndex"); OnPropertyChanged("HooveredText"); } }
        /// <summary>
        /// Empty when there are no rectangles, a hint when the index is -1, otherwise for example
        /// "ID: 7".
        /// </summary>
        public string HooveredText { get { return this.SubRects == null ? "" : _HoveredIndex == -1 ? "Move your mouse over a rectangle to get its ID." : "ID: " + _HoveredIndex; } }

        #endregion

        #region Commands
        public Dictionary<string, HHCommand> RegisteredCommands { get { return m_RegisteredCommands; } }
        /// <summary>
        /// One HHCommand per name; RegisterCommand reuses an existing entry instead of adding a
        /// duplicate key.
        /// </summary>
        private Dictionary<string, HHCommand> m_RegisteredCommands = new Dictionary<string, HHCommand>();
        public void OnCanExecuteCommand(object o, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Creates the named command on first use, attaches the Executed handler only when one is
        /// given, and adds the command's binding to the element f.
        /// </summary>
        public void RegisterCommand(string commandName, FrameworkElement f, ExecutedRoutedEventHandler h)
        {
            HHCommand l_Duplic = FindCommandIFP(commandName);
            if (l_Duplic == null)
            {
                m_RegisteredCommands.Add(commandName, new HHCommand(commandName, typeof(DockableEditor)));
                l_Duplic = FindCommandIFP(commandName);
            }

            if (l_Duplic == null)
                return;

            if (h != null)
                l_Duplic.CommandBinding.Executed += h;

            l_Duplic.CommandBinding.CanExecute += new CanExecuteRoutedEventHandler(OnCanExecuteCommand);
            f.CommandBindings.Add(l_Duplic.CommandBinding);
        }

        /// <summary>
        /// Returns null for names that were never registered.
        /// </summary>
        public HHCommand FindCommandIFP(string commandName)
        {
            if (m_RegisteredCommands.ContainsKey(commandName))
                return m_RegisteredCommands[commandName];
            return null;
        }
        public void RegisterCommands(FrameworkElement ctrl)
        {
            RegisterCommand("CenterView", ctrl, OnCenterView);
        }

        public void OnCenterView(object s, ExecutedRoutedEventArgs e)
        {
            zoomViewer.Reset();
        }

       /// <summary>
       /// Runs in two passes: first InputBindings whose gesture is an EditorKeyGesture run their
       /// command with parameter 0, then each RoutedCommand in CommandBindings is executed on this
       /// control when one of its EditorKeyGestures matches the key.
       /// </summary>
       public void _PreviewKeyDown(object sender, KeyEventArgs e)
       {
           foreach (InputBinding current in this.InputBindings)
           {
               EditorKeyGesture l_Gesture = current.Gesture as EditorKeyGesture;
               if (l_Gesture != null)
               {
                   if (l_Gesture.MatchesF(this, e))
                   {
                       if (current.Command != null)
                       {
                           current.Command.Execute(0);
                       }
                   }
               }
           }

           foreach (CommandBinding cur in this.CommandBindings)
           {
               RoutedCommand l_RoutCom = cur.Command as RoutedCommand;
               if (l_RoutCom == null)
                   continue;

               foreach (InputGesture gesture in l_RoutCom.InputGestures)
               {
                   EditorKeyGesture l_Gesture = gesture as EditorKeyGesture;
                   if (l_Gesture == null)
                       continue;

                   if (l_Gesture.MatchesF(this, e))
                   {
                       l_RoutCom.Execute(0, this);
                   }
               }
           }
       }

        #endregion

        /// <summary>
        /// Stored from the constructor argument.
        /// </summary>
        public ParticleEditor m_Backend;

        public HHBaseObject RectSourceObject;
        public HHBaseObjectField RectSource;
        public HHBaseObjectField SelectedRectTarget;

        public HHBaseObjectField ImageSource;

        /// <summary>
        /// Order matters: DataContext is set before InitializeComponent so XAML bindings resolve to
        /// this control, and zoomViewer is used only after InitializeComponent has created it.
        /// imgSrc must not be null, since its Notifiers are used without a check.
        /// </summary>
        public ParticleEditor_Atlas(ParticleEditor b, HHBaseObjectField imgSrc, HHBaseObject rectSrc)
        {
            RegisterCommands(this);
            this.PreviewKeyDown += _PreviewKeyDown;

            ShowR = true;
            ShowG = true;
            ShowB = true;
            ShowA = false;

            // Sets the backing field directly so no change notification is raised before the XAML
            // exists.
            _HoveredIndex = -1;
            m_Backend = b;

            ImageSource = imgSrc;
            RectSourceObject = rectSrc;

            // Fields missing from the source object leave RectSource or SelectedRectTarget null;
            // later code checks for that.
            if (RectSourceObject != null)
            {
                if (RectSourceObject.ContainsField("AtlasDefinition"))
                    RectSource = RectSourceObject["AtlasDefinition"];

                if (RectSourceObject.ContainsField("SelectedTextureIds"))
                    SelectedRectTarget = RectSourceObject["SelectedTextureIds"];
            }

            RefreshAtlasCommand = new DelegateCommand(OnRefreshAtlas);

            DataContext = this;

            InitializeComponent();
            ImageSource.Notifiers += OnDiffuseChanged;
            if (RectSource != null)
                RectSource.Notifiers += OnRectsChanged;


            zoomViewer.SetControl(this);

            ContentBrowser.Instance.RegisterResourceNotifier += OnRegisterResourceNotfier;

            this.Loaded += OnEditorLoaded;
            this.Unloaded += OnEditorUnloaded;

            OnRefreshAtlas();
        }

        /// <summary>
        /// Removing before adding keeps a single subscription, both after the constructor's
        /// subscription and after Unloaded has removed it.
        /// </summary>
        private void OnEditorLoaded(object sender, RoutedEventArgs e)
        {
            ImageSource.Notifiers -= OnDiffuseChanged;
            ImageSource.Notifiers += OnDiffuseChanged;
            if (RectSource != null)
            {
                RectSource.Notifiers -= OnRectsChanged;
                RectSource.Notifiers += OnRectsChanged;
            }

            ContentBrowser.Instance.RegisterResourceNotifier -= OnRegisterResourceNotfier;
            ContentBrowser.Instance.RegisterResourceNotifier += OnRegisterResourceNotfier;
        }

        private void OnEditorUnloaded(object sender, RoutedEventArgs e)
        {
            ImageSource.Notifiers -= OnDiffuseChanged;
            if (RectSource != null)
                RectSource.Notifiers -= OnRectsChanged;

            ContentBrowser.Instance.RegisterResourceNotifier -= OnRegisterResourceNotfier;
        }
        ~ParticleEditor_Atlas()
        {
            ImageSource.Notifiers -= OnDiffuseChanged;
            if (RectSource != null)
                RectSource.Notifiers -= OnRectsChanged;

            ContentBrowser.Instance.RegisterResourceNotifier -= OnRegisterResourceNotfier;
        }

        /// <summary>
        /// Refreshes only when the registered item's key equals the lower-cased physical path of
        /// the shown image; always returns true.
        /// </summary>
        bool OnRegisterResourceNotfier(ContentBrowserItem it)
        {
            string l_CurContent = EditorBackend.VirtualToPhysical(ImageSource.Value).ToLower();
            if (it.FullKey == l_CurContent)
                OnRefreshAtlas();

            return true;
        }

        bool OnDiffuseChanged(Object o)
        {
            OnRefreshAtlas();

            return true;
        }

        bool OnRectsChanged(Object o)
        {
            OnRefreshAtlas();

            return true;
        }

        /// <summary>
        /// The canvas falls back to 256 by 256 when no image can be loaded. Otherwise it takes the
        /// size of the masked image, or of the original when masking returns null.
        /// </summary>
        void OnRefreshAtlas()
        {
            _Canvas.Width = 256;
            _Canvas.Height = 256;
            
            System.GC.WaitForPendingFinalizers();

            OriginalSource = EditorBackend.GetNativeImageFromPath(ImageSource.Value, false);
            var texBase = EditorBackend.MaskImage(OriginalSource, ShowR, ShowG, ShowB, ShowA);

            TextureSource = texBase != null ? texBase : OriginalSource;

            if (texBase != null)
            {
                _Canvas.Width = texBase.Width;
                _Canvas.Height = texBase.Height;
            }
            else if (OriginalSource != null)
            {
                _Canvas.Width = OriginalSource.Width;
                _Canvas.Height = OriginalSource.Height;
            }

            // Cleared first so no old rectangles remain when RectSource is null.
            SubRects = null;

            if (RectSource != null)
            {
                // Built from the whole source object rather than the AtlasDefinition field alone.
                SubRects = EditorBackend.FillAtlasSubRect(RectSourceObject);

                if (SubRects != null)
                {
                    for (int i = 0; i < SubRects.Count; ++i)
                    {
                        // Source values act as fractions of the canvas: on a 1024 by 512 canvas, X
                        // = 0.5 and Height = 0.25 become X = 512 and Height = 128. A new Rect is
                        // assigned because Rect is a struct returned by copy.
                        SubRects[i].Rect = new Rect
                        {
                            X = SubRects[i].Rect.X * _Canvas.Width,
                            Y = SubRects[i].Rect.Y * _Canvas.Height,
                            Width = SubRects[i].Rect.Width * _Canvas.Width,
                            Height = SubRects[i].Rect.Height * _Canvas.Height
                        };
                    }
                }
            }
            // Notified because the hover text depends on whether SubRects is null.
            OnPropertyChanged("HooveredText");
        }

        public BitmapSource TextureSource
        {
            get { return (BitmapSource)GetValue(TextureSourceProperty); }
            set { SetValue(TextureSourceProperty, value); }
        }

        public List<AtlasSubRect> SubRects
        {
            get { return (List<AtlasSubRect>)GetValue(SubRectsProperty); }
            set { SetValue(SubRectsProperty, value); }
        }

        /// <summary>
        /// Replaces the target value with a new list of the IDs of every selected rectangle, so the
        /// field sees a new value on each change.
        /// </summary>
        void OnAtlasChanged(object sender, RoutedEventArgs e)
        {
            if (SelectedRectTarget != null)
            {
                var l_NewSelection = new List<uint>();
                foreach (AtlasSubRect i in SubRects)
                    if (i.Selected)
                        l_NewSelection.Add(i.ID);
                
                SelectedRectTarget.Value = l_NewSelection;
            }
        }

        /// <summary>
        /// The unmasked image is kept so toggling channels always masks from the original, not from
        /// an already masked copy.
        /// </summary>
        BitmapSource OriginalSource;
        /// <summary>
        /// When masking returns null the previous texture stays. The canvas size is not changed
        /// here.
        /// </summary>
        void OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (OriginalSource != null)
            {
                BitmapSource NewTex = EditorBackend.MaskImage(OriginalSource, ShowR, ShowG, ShowB, ShowA);
                if (NewTex != null)
                    TextureSource = NewTex;
            }
        }

        /// <summary>
        /// Expects the sender to be a Rectangle whose Tag is its AtlasSubRect. The uint ID is cast
        /// to int for HoveredIndex.
        /// </summary>
        void OnMouseOver(object sender, MouseEventArgs e)
        {
            AtlasSubRect l_Rect = (sender as Rectangle).Tag as AtlasSubRect;
            HoveredIndex = (int)l_Rect.ID;
        }

        void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // -1 restores the hint text.
            HoveredIndex = -1;
        }
    }

    /// <summary>
    /// One overlay rectangle: Rect is a dependency property so bound shapes update when
    /// OnRefreshAtlas rescales it, while Selected and ID are plain properties read by
    /// OnAtlasChanged and OnMouseOver.
    /// </summary>
    public class AtlasSubRect : DependencyObject
    {
        public Rect Rect
        {
            get { return (Rect)GetValue(RectProperty); }
            set { SetValue(RectProperty, value); }
        }

        public static readonly DependencyProperty RectProperty = DependencyProperty.Register("Rect", typeof(Rect),
            typeof(AtlasSubRect), new PropertyMetadata(default(Rect)));

        public bool Selected { get; set; }
        public uint ID { get; set; }
    }
}
