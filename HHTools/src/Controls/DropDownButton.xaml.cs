/*
 * A ComboBox that can close its own drop-down after a mouse release. When the list is open and
 * AutoClosable is true, OnMouseUp arms a 50 ms background-priority timer. The timer's tick disarms
 * it and sets IsDropDownOpen to false, so the close runs later on the dispatcher instead of inside
 * the mouse handling. ButtonContent is a dependency property whose change callback passes the old
 * and new values to an overridable instance method.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace HHTools.Controls
{
    /// <summary>
    /// Interaction logic for DropDownButton.xaml
    /// </summary>
    public partial class DropDownButton : ComboBox
    {
        /// <summary>
        /// Shared by the constructor, OnMouseUp and OnClosePopup; while it is enabled, a close is
        /// pending.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_Timer;

        public DropDownButton()
        {
            AutoClosable = true;
            InitializeComponent();
            m_Timer = new System.Windows.Threading.DispatcherTimer(
                TimeSpan.FromMilliseconds(50),
                System.Windows.Threading.DispatcherPriority.Background,
                OnClosePopup,
                DispatcherHelper.UIThread.GetDispatcher());
            // The timer constructor that takes a callback starts the timer, so it is stopped here
            // until a mouse-up arms it.
            m_Timer.IsEnabled = false;
            IconSize = 16;
        }

        private void _Button_Click(object sender, RoutedEventArgs e)
        {
        }

        public bool AutoClosable
        {
            get;
            set;
        }

        public float IconSize
        {
            get;
            set;
        }

        public object ButtonContent
        {
            get { return GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }
        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register("ButtonContent", typeof(object), typeof(DropDownButton), new UIPropertyMetadata(null, OnButtonContentChanged));

        private static void OnButtonContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DropDownButton uc = o as DropDownButton;
            if (uc != null)
            {
                uc.OnButtonContentChanged(e.OldValue, e.NewValue);
            }
        }

        protected virtual void OnButtonContentChanged(object oldValue, object newValue)
        {
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsDropDownOpen && AutoClosable)
            {
                m_Timer.IsEnabled = true;
            }
        }

        private void OnClosePopup(object sender, EventArgs e)
        {
            // Disabled before closing so that one armed mouse-up produces exactly one close.
            m_Timer.IsEnabled = false;
            IsDropDownOpen = false;
        }
    }
}
