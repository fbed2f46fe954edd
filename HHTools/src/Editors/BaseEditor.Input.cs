#pragma warning disable 0067

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;

using HHTools.Data;
using HHTools.Helper;
using HHTools.Utils;
using HHTools;

namespace HHTools.Editors
{
    public partial class BaseEditor : DockableEditor, IResourceEditor, System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        #region Commands
        /// <summary>
        /// Steps forward through the entries of "GTTValues" and wraps with the modulo, so with a
        /// Count of 3 the value 2 becomes (2 + 1) % 3 = 0.
        /// </summary>
        public void OnChangeModePlayback(object s, ExecutedRoutedEventArgs e) { dynamic playbackMode = NativeEditor["PlaybackMode"]; playbackMode.Value = (playbackMode.Value + 1) % playbackMode["GTTValues"].Count; }
        /// <summary>
        /// Steps back and wraps 0 to the last index instead of going negative, so with a Count of 3
        /// the value 0 becomes 2, then 1.
        /// </summary>
        public void OnChangeModePlaybackReverse(object s, ExecutedRoutedEventArgs e) { dynamic playbackMode = NativeEditor["PlaybackMode"]; playbackMode.Value = playbackMode.Value != 0 ? playbackMode.Value - 1 : playbackMode["GTTValues"].Count - 1; }

        public void SetMoveSpeedCoeff(float v) { NativeEditor["MoveSpeedCoeff"].Value = v; }
        public void SetMaxHistoryFrames(int v) { NativeEditor["MaxHistoryFramesLimit"].Value = v; }
        /// <summary>
        /// Each invocation moves the coefficient by a fixed 0.15 step with no bound applied here,
        /// and the command is marked handled so it stops routing.
        /// </summary>
        public void OnIncreaseMoveSpeedCoeff(object s, ExecutedRoutedEventArgs e) { NativeEditor["MoveSpeedCoeff"].Value += 0.15f; e.Handled = true; }
        public void OnDecreaseMoveSpeedCoeff(object s, ExecutedRoutedEventArgs e) { NativeEditor["MoveSpeedCoeff"].Value -= 0.15f; e.Handled = true; }

        /// <summary>
        /// The four selection-mode handlers write 0 to 3 in this order and leave Handled false, so
        /// the command keeps routing to other handlers.
        /// </summary>
        public void OnChangeModeNone(object s, ExecutedRoutedEventArgs e) { NativeEditor["SelectionMode"].Value = 0; e.Handled = false; }
        public void OnChangeModeTranslate(object s, ExecutedRoutedEventArgs e) { NativeEditor["SelectionMode"].Value = 1; e.Handled = false; }
        public void OnChangeModeRotate(object s, ExecutedRoutedEventArgs e) { NativeEditor["SelectionMode"].Value = 2; e.Handled = false; }
        public void OnChangeModeScale(object s, ExecutedRoutedEventArgs e) { NativeEditor["SelectionMode"].Value = 3; e.Handled = false; }
        
        /// <summary>
        /// The shared resolution window is given this editor, while the capture window below is
        /// given the native editor itself.
        /// </summary>
        public void OnResolutionChanged(object s, ExecutedRoutedEventArgs e) { ResolutionSettings.Instance.m_Editor = this; ResolutionSettings.Instance.Show(); }
        public void OnShowCaptureSettings(object s, ExecutedRoutedEventArgs e) { CaptureSettings.Instance.SetEditor(NativeEditor); CaptureSettings.Instance.Show(); }
        public void OnShowPreferences(object s, ExecutedRoutedEventArgs e) { ContentBrowser.Instance.ShowPreferencesCommand.Execute(null); }
        #endregion

        #region InputStates
        /// <summary>
        /// MouseButtonState has Released = 0 and Pressed = 1, so the mask-and-compare is true
        /// exactly when the button is down.
        /// </summary>
        private bool ButtonLeftPressed() { return (System.Windows.Input.Mouse.LeftButton & System.Windows.Input.MouseButtonState.Pressed) == System.Windows.Input.MouseButtonState.Pressed; }
        private bool ButtonRightPressed() { return (System.Windows.Input.Mouse.RightButton & System.Windows.Input.MouseButtonState.Pressed) == System.Windows.Input.MouseButtonState.Pressed; }
        /// <summary>
        /// Modifiers is a flag set, so this is still true when other modifiers are held too;
        /// Ctrl+Shift, for example, counts as Control pressed.
        /// </summary>
        private bool ControlKeyPressed() { return (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control; }
        private bool AltKeyPressed() { return (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Alt) == System.Windows.Input.ModifierKeys.Alt; }
        private bool ShiftKeyPressed() { return (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift; }
        private bool ButtonMiddlePressed() { return (System.Windows.Input.Mouse.MiddleButton & System.Windows.Input.MouseButtonState.Pressed) == System.Windows.Input.MouseButtonState.Pressed; }
        #endregion

        #region Focus
        /// <summary>
        /// The objects are compared by reference, and the focus visual switches on only when focus
        /// lands on Container or _Context itself, not on some other child.
        /// </summary>
        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if ((object)e.NewFocus == (object)this.Container || (object)e.NewFocus == (object)this._Context)
            {
                this.SetFocusVisual(true);
            }
        }
        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Unlike OnLostFocus, this sends EventUnfocus and clears the visual whatever element
            // gains focus next.
            NativeEditor.AsyncInvokeDelegate("EventUnfocus");
            this.SetFocusVisual(false);
        }
        #endregion

        #region Events
        private void OnGotFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Input can arrive before the native editor exists, so each handler returns early when
            // it is null.
            if (NativeEditor == null) { return; }
            if ((object)e.NewFocus == (object)this.Container || (object)e.NewFocus == (object)this._Context)
            {
                NativeEditor.AsyncInvokeDelegate("EventFocus", true);
                NativeEditor.AsyncInvokeDelegate("EventKeyboardFocus");
            }
        }

        private void OnLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (NativeEditor == null) { return; }
            // OldFocus is tested here, because this reacts to Container or _Context losing focus.
            if ((object)e.OldFocus == (object)this.Container || (object)e.OldFocus == (object)this._Context)
            {
                NativeEditor.AsyncInvokeDelegate("EventKeyboardUnfocus");
                NativeEditor.AsyncInvokeDelegate("EventUnfocus");
            }
        }

        /// <summary>
        /// While Container holds keyboard focus, every key is swallowed so it does not reach other
        /// WPF handlers. In fullscreen mode the key is first handed to the floating editor's
        /// preview handler.
        /// </summary>
        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (this.Container.IsKeyboardFocused)
            {
                if (NativeEditor["IsInFullscreenMode"].Value)
                {
                    this.m_FloatingEditor.Window_PreviewKeyDown(this.m_FloatingEditor, e);
                }
                e.Handled = true;
            }
        }

        private void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (this.Container.IsKeyboardFocused)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Focus and the focus events go first, then capture, then the button event, so the native
        /// side is already focused and capturing when the press arrives. The cursor is hidden only
        /// when the left button is not down, so left clicks keep a visible cursor while right and
        /// middle presses hide it.
        /// </summary>
        private void OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (NativeEditor == null) { return; }
            Keyboard.Focus(this.Container);
            NativeEditor.AsyncInvokeDelegate("EventFocus", true);
            NativeEditor.AsyncInvokeDelegate("EventKeyboardFocus");
            this.SetFocusVisual(true);
            
            NativeEditor.AsyncInvokeDelegate("EventCaptureMouse", true);
            this.Container.CaptureMouse();
            if (!ButtonLeftPressed())
                this.Container.Cursor = Cursors.None;
            

            if (e.ChangedButton == MouseButton.Left)
                NativeEditor.AsyncInvokeDelegate("EventMouseL", true);
            if (e.ChangedButton == MouseButton.Right)
                NativeEditor.AsyncInvokeDelegate("EventMouseR", true);
            if (e.ChangedButton == MouseButton.Middle)
                NativeEditor.AsyncInvokeDelegate("EventMouseM", true);

            // Stores the press time in DateTime ticks of 100 nanoseconds.
            this.LastTicks = System.DateTime.Now.Ticks;
        }

        private void OnPreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (NativeEditor == null) { return; }
            // Capture is released on any button release, even when another button is still held.
            this.Container.ReleaseMouseCapture();
            NativeEditor.AsyncInvokeDelegate("EventCaptureMouse", false);
            this.Container.Cursor = Cursors.Arrow;

            if (e.ChangedButton == MouseButton.Left)
                NativeEditor.AsyncInvokeDelegate("EventMouseL", false);
            if (e.ChangedButton == MouseButton.Right)
                NativeEditor.AsyncInvokeDelegate("EventMouseR", false);
            if (e.ChangedButton == MouseButton.Middle)
                NativeEditor.AsyncInvokeDelegate("EventMouseM", false);
        }

        private void OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (NativeEditor == null) { return; }
            if (Container.IsKeyboardFocused)
            {
                // Delta is sent as a float. WPF reports 120 per wheel notch, so one notch toward
                // the user arrives as -120.0.
                float currentDelta = e.Delta;
                NativeEditor.AsyncInvokeDelegate("EventMouseWheel", currentDelta);
                NativeEditor.AsyncInvokeDelegate("EventCaptureMouse", true);
            }
        }

        private void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (NativeEditor == null) { return; }
            // Focus is signalled with false only when the mouse enters with no button held, so a
            // drag that enters from outside sends nothing.
            if (e.LeftButton == MouseButtonState.Released && e.MiddleButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released)
            {
                NativeEditor.AsyncInvokeDelegate("EventFocus", false);
            }
        }

        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (NativeEditor == null) { return; }
            // While a drag holds capture, leaving the area does not end native capture;
            // OnPreviewMouseUp ends it instead.
            if (!this.Container.IsMouseCaptured)
            {
                NativeEditor.AsyncInvokeDelegate("EventCaptureMouse", false);
            }
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
        }

        #endregion
    }
}
