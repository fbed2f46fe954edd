/*
 * Shows a WPF dialog that asks for a new name and uses itself as its own data context for
 * bindings. The caller constructs it, shows it, then reads IsCanceled, NewName and ShouldOpen.
 * IsCanceled stays true unless Return with a non-empty name or the OK button closes the window.
 * The NewName setter enables the OK button only while the name is non-empty. The title-bar handler
 * drags the window, and the eight thumb handlers pass edge offsets to ControlsHelper.ResizeWindow.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace HHTools.Controls
{
    public partial class NewNameDialog : Window, INotifyPropertyChanged
    {
        #region Events

        // Handlers
        public event PropertyChangedEventHandler PropertyChanged;

        // Event Functions
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Events

        #region Constructor

        /// <summary>
        /// Seeded from the project setting AutoOpenAssetOnCreate; only OnOk writes the checkbox
        /// value back to that setting.
        /// </summary>
        public bool ShouldOpen { get; set; }

        /// <summary>
        /// Initializes the New Asset Dialogue Box without the Auto Open Checkbox
        /// </summary>
        public NewNameDialog(string title)
        {
            // Assigned before InitializeComponent so the XAML bindings resolve against this
            // dialog. HeaderTitle raises no change notification, so it must also be set before the
            // bindings first read it.
            DataContext = this;
            // Starts as canceled, so any close that does not pass through Return or OK reports a
            // cancellation.
            IsCanceled = true;
            IsOpenable = false;

            ShouldOpen = Editor.m_ProjectSettings.AutoOpenAssetOnCreate;

            HeaderTitle = title;
            InitializeComponent();

            // Hidden rather than Collapsed, so the checkbox keeps its layout space.
            _AutoOpen.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Initializes the New Asset Dialogue Box. Openable will make the engine render the new asset name Auto Open Checkbox
        /// </summary>
        public NewNameDialog(string title, bool openable)
        {
            DataContext = this;
            IsCanceled = true;
            IsOpenable = openable;

            ShouldOpen = Editor.m_ProjectSettings.AutoOpenAssetOnCreate;

            HeaderTitle = title;
            InitializeComponent();
            // The checkbox shows only when the caller passes openable as true.
            _AutoOpen.Visibility = openable ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Selecting all the text before focusing lets the first keystroke replace any prefilled
        /// name. OnLoaded calls this once the controls exist.
        /// </summary>
        public void FocusAndSelectAll()
        {
            _InputBox.SelectAll();
            _InputBox.Focus();
        }

        #endregion Constructor

        #region DataContexts

        public bool IsCanceled;

        public bool IsOpenable;

        public string HeaderTitle { get; set; }

        string _InfoText;

        public string InfoText
        {
            get { return _InfoText; }
            set
            {
                _InfoText = value;
                // Re-evaluates the OK button from the name, not from the info text, so setting a
                // message never enables OK for an empty name.
                _Ok.IsEnabled = !string.IsNullOrEmpty(_NewName);
                OnPropertyChanged("InfoText");
            }
        }

        string _NewName;

        public string NewName
        {
            get { return _NewName; }
            set
            {
                _NewName = value;
                // A null or empty name disables OK. For example, clearing the box to an empty
                // string greys the button out.
                _Ok.IsEnabled = !string.IsNullOrEmpty(_NewName);
                OnPropertyChanged("NewName");
            }
        }

        #endregion DataContexts

        #region Window Input Handling

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return with an empty name is ignored, which matches the disabled OK button. This
            // path closes without storing ShouldOpen in the project settings.
            if (e.Key == Key.Return && !string.IsNullOrEmpty(NewName))
            {
                IsCanceled = false;
                Close();
            }

            if (e.Key == Key.Escape)
            {
                IsCanceled = true;
                Close();
            }
        }

        /// <summary>
        /// IsCanceled keeps its initial true value, so the caller sees a cancel.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            IsCanceled = false;
            Editor.m_ProjectSettings.AutoOpenAssetOnCreate = ShouldOpen;
            Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            FocusAndSelectAll();
        }

        #endregion Window Input Handling

        private void m_BorderTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void m_ThumbSizeTopNWSE_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Top-left corner: the first point moves the left and top edges. The second point is
            // zero, so the right and bottom edges stay put.
            ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, e.VerticalChange), new Point(0, 0), this);
        }

        private void m_ThumbSizeTopNS_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(0, e.VerticalChange), new Point(0, 0), this);
        }

        private void m_ThumbSizeTopNESW_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(0, e.VerticalChange), new Point(e.HorizontalChange, 0), this);
        }

        private void m_ThumbSizeLeftWE_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, 0), new Point(0, 0), this);
        }

        private void m_ThumbSizeRightWE_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(0, 0), new Point(e.HorizontalChange, 0), this);
        }

        private void m_ThumbSizeBottomNESW_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Bottom-left corner: the horizontal change moves the left edge, and the vertical
            // change resizes from the bottom.
            ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, 0), new Point(0, e.VerticalChange), this);
        }

        private void m_ThumbSizeBottomNS_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(0, 0), new Point(0, e.VerticalChange), this);
        }

        private void m_ThumbSizeBottomNWSE_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(0, 0), new Point(e.HorizontalChange, e.VerticalChange), this);
        }
    }
}
