/*
 * Provides a content control with a header, a main panel and an extended panel, shown in one of
 * three states (normal, maximized, minimized). Clicking the control moves it to the next state,
 * following the toggle mode: a three-step cycle, or a flip between minimized and normal. Setting
 * CycleState is the single path for every change: it shows one of three arrow glyphs, shows or
 * hides the two panels, stores the state and raises ToggleChanged. The three content slots are
 * dependency properties whose change callbacks lead to empty virtual hooks, and hovering tints the
 * background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for HHExpander.xaml
    /// </summary>
    public partial class HHExpander : ContentControl
    {
        /// <summary>
        /// Selects how a click moves between states; Normal mode only flips between Minimized and
        /// Normal, while Cycle steps through all three.
        /// </summary>
        public enum EToggleMode
        {
            Normal,
            Cycle
        }

        /// <summary>
        /// The three display states; each one shows exactly one arrow glyph and a set of visible
        /// panels.
        /// </summary>
        public enum EToggleCycleState
        {
            Normal,
            Maximized,
            Minimized
        }

        /// <summary>
        /// Raised on every assignment to CycleState, even when the new value equals the old one,
        /// after the UI and the stored state are already updated.
        /// </summary>
        public event EventHandler ToggleChanged;

        /// <summary>
        /// Normal state shows the main panel only and hides the extended panel.
        /// </summary>
        private void _ChangeStateToNormal()
        {
            ArrowNormal.Visibility = Visibility.Visible;
            ArrowMaxi.Visibility = Visibility.Collapsed;
            ArrowMini.Visibility = Visibility.Collapsed;

            _CtPanel.Visibility = Visibility.Visible;
            _ExtCtPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Maximized state shows both the main panel and the extended panel.
        /// </summary>
        private void _ChangeStateToMaximized()
        {
            ArrowNormal.Visibility = Visibility.Collapsed;
            ArrowMaxi.Visibility = Visibility.Visible;
            ArrowMini.Visibility = Visibility.Collapsed;

            _CtPanel.Visibility = Visibility.Visible;
            _ExtCtPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Minimized state hides both panels, so only the border with its arrow stays visible.
        /// </summary>
        private void _ChangeStateToMinimized()
        {
            ArrowNormal.Visibility = Visibility.Collapsed;
            ArrowMaxi.Visibility = Visibility.Collapsed;
            ArrowMini.Visibility = Visibility.Visible;

            _CtPanel.Visibility = Visibility.Collapsed;
            _ExtCtPanel.Visibility = Visibility.Collapsed;
        }

        public EToggleMode ToggleMode { get; set; }

        /// <summary>
        /// Docks _Border to the left when true and to the right when false; reading it returns true
        /// only when the current dock is exactly Left.
        /// </summary>
        public bool ToggleDockLeft
        {
            get
            {
                return DockPanel.GetDock(_Border) == Dock.Left;
            }

            set
            {
                if (value)
                {
                    DockPanel.SetDock(_Border, Dock.Left);
                }
                else
                {
                    DockPanel.SetDock(_Border, Dock.Right);
                }
            }
        }

        /// <summary>
        /// Backing field for CycleState; as an enum field it starts at Normal without any of the
        /// state helpers having run.
        /// </summary>
        EToggleCycleState _CycleState;
        public EToggleCycleState CycleState
        {
            get
            {
                return _CycleState;
            }

            set
            {
                // Change UI
                if (value == EToggleCycleState.Normal)
                {
                    _ChangeStateToNormal();
                }
                else if (value == EToggleCycleState.Maximized)
                {
                    _ChangeStateToMaximized();
                }
                else
                {
                    _ChangeStateToMinimized();
                }

                // Stored after the UI update and before the event, so ToggleChanged handlers
                // reading CycleState see the new state.
                _CycleState = value;

                // Call change event
                if (ToggleChanged != null)
                {
                    ToggleChanged(this, EventArgs.Empty);
                }
            }
        }



        public HHExpander()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with a null default; changes go through a static callback that forwards to an
        /// overridable instance hook.
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty =
            DependencyProperty.Register("HeaderContent", typeof(object),
            typeof(HHExpander), new UIPropertyMetadata(null,
            OnHeaderContentChanged));

        public object HeaderContent
        {
            get
            {
                return GetValue(HeaderContentProperty);
            }
            set
            {
                SetValue(HeaderContentProperty, value);
            }
        }

        private static void OnHeaderContentChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback receives any DependencyObject, so it checks the type before forwarding;
            // for a non-HHExpander nothing happens.
            HHExpander sldr = o as HHExpander;
            if (sldr != null)
                sldr.OnHeaderContentChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Empty hook that subclasses can override to react to a new header; the base class does
        /// nothing here.
        /// </summary>
        protected virtual void OnHeaderContentChanged(object oldValue,
            object newValue)
        {
        }

        /// <summary>
        /// Same pattern as HeaderContent: null default, with changes forwarded to
        /// OnPanelContentChanged.
        /// </summary>
        public static readonly DependencyProperty PanelContentProperty =
            DependencyProperty.Register("PanelContent", typeof(object),
            typeof(HHExpander), new UIPropertyMetadata(null,
            OnPanelContentChanged));

        public object PanelContent
        {
            get
            {
                return GetValue(PanelContentProperty);
            }
            set
            {
                SetValue(PanelContentProperty, value);
            }
        }

        private static void OnPanelContentChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            HHExpander sldr = o as HHExpander;
            if (sldr != null)
                sldr.OnPanelContentChanged(e.OldValue, e.NewValue);
        }

        protected virtual void OnPanelContentChanged(object oldValue,
            object newValue)
        {
        }


        /// <summary>
        /// Same pattern again for the content of the extended panel, the one visible only in the
        /// Maximized state.
        /// </summary>
        public static readonly DependencyProperty ExtendedContentProperty =
            DependencyProperty.Register("ExtendedContent", typeof(object),
            typeof(HHExpander), new UIPropertyMetadata(null,
            OnExtendedContentChanged));

        public object ExtendedContent
        {
            get
            {
                return GetValue(ExtendedContentProperty);
            }
            set
            {
                SetValue(ExtendedContentProperty, value);
            }
        }

        private static void OnExtendedContentChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            HHExpander sldr = o as HHExpander;
            if (sldr != null)
                sldr.OnExtendedContentChanged(e.OldValue, e.NewValue);
        }

        protected virtual void OnExtendedContentChanged(object oldValue,
            object newValue)
        {
        }



        /// <summary>
        /// Mouse handler that picks the next state; in Cycle mode Normal goes to Maximized,
        /// Maximized to Minimized and Minimized back to Normal. In Normal mode only Minimized
        /// returns to Normal, so a click on a Maximized expander also minimizes it.
        /// </summary>
        private void OnCycleToggleMode(object sender, MouseButtonEventArgs e)
        {
            if (ToggleMode == EToggleMode.Cycle)
            {
                if (CycleState == EToggleCycleState.Normal)
                {
                    CycleState = EToggleCycleState.Maximized;
                }
                else if (CycleState == EToggleCycleState.Maximized)
                {
                    CycleState = EToggleCycleState.Minimized;
                }
                else
                {
                    CycleState = EToggleCycleState.Normal;
                }
            }
            else
            {
                if (CycleState == EToggleCycleState.Minimized)
                {
                    CycleState = EToggleCycleState.Normal;
                }
                else
                {
                    CycleState = EToggleCycleState.Minimized;
                }
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Alpha 15 of 255 over light gray gives a faint hover highlight.
            Border.Background = new SolidColorBrush(Color.FromArgb(15, 200, 200, 200));
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // A fully transparent brush clears the hover tint.
            Border.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
        }
    }
}
