/*
 * Extends TextBox with word, double-click and triple-click selection, select-all on focus, and a
 * commit step that pushes the Text binding to its source on Return or on loss of focus, then
 * raises ValidateEvent. Mouse presses are timed by hand: a press within 400 ms of the previous one
 * marks a double click and starts a 150 ms dispatcher timer, and a further quick press marks a
 * triple click. When the timer fires, EventSelection selects the word around the caret, or
 * everything after a triple click. A saved caret index is kept across commits so that a text
 * refresh that resets the caret to 0 can put it back. The numeric modes change word selection,
 * mouse-up focus handling and double-click behavior.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for HHTextBox.xaml
    /// </summary>
    public partial class HHTextBox : TextBox
    {
        bool _IsNumeric;

        /// <summary>
        /// Only this setter refreshes AutoWordSelection; setting IsNumeric alone leaves it
        /// unchanged.
        /// </summary>
        public bool IsMultiNumeric
        {
            get
            {
                return _IsMultiNumeric;
            }

            set
            {
                _IsMultiNumeric = value;
                OnModeChanged();
            }
        }

        public bool IsNumeric
        {
            get
            {
                return _IsNumeric;
            }

            set
            {
                _IsNumeric = value;
            }
        }

        bool _IsMultiNumeric;

        bool IsModeNumeric
        {
            get
            {
                return IsMultiNumeric || IsNumeric;
            }
        }

        /// <summary>
        /// Word auto-selection is turned off in either numeric mode and on otherwise.
        /// </summary>
        void OnModeChanged()
        {
            if (IsMultiNumeric || IsNumeric)
            {
                AutoWordSelection = false;
            }
            else
            {
                AutoWordSelection = true;
            }
        }

        /// <summary>
        /// Caret position to restore after a commit; -1 means no restore is pending.
        /// </summary>
        int _SavedCaretIndex = -1;

        /// <summary>
        /// Set on every left press so focus gained by that click skips the deferred select-all.
        /// </summary>
        bool _IgnoreFocus;

        bool JumpToCaretIndex;

        long _LastTick;

        /// <summary>
        /// 400 ms as DateTime ticks of 100 ns, i.e. 4,000,000 ticks.
        /// </summary>
        long _DoubleClickCheckInterval = TimeSpan.FromMilliseconds(400).Ticks;

        public HHTextBox()
        {
            // Subscribed before the timer is built because the timer constructor receives the
            // delegate as it is at that moment; a later subscription would not reach the timer.
            SelectionHandler += EventSelection;
            _Timer = new DispatcherTimer(TimeSpan.FromMilliseconds(150), System.Windows.Threading.DispatcherPriority.Input, SelectionHandler, DispatcherHelper.UIThread.GetDispatcher());
            // This constructor overload starts the timer at once, so it is stopped until a double
            // click starts it.
            _Timer.Stop();

            GotFocus += HHTextBox_GotFocus;

            InitializeComponent();

            IsNumeric = false;
            // Set last, so OnModeChanged runs with both flags false and word auto-selection on.
            IsMultiNumeric = false;

        }

        string _StopChars = "!\"\\ '(),-/:;?=";
        bool _DoubleClicked;
        bool _TrippleClicked;
        DispatcherTimer _Timer;

        /// <summary>
        /// Timer tick: runs once per double click after 150 ms, selecting all after a triple click,
        /// otherwise the run of non-stop characters around the caret. Example: in "ab,cd" with the
        /// caret at 3, the scan back stops at the comma at 2 and the scan forward stops at the end,
        /// selecting "cd".
        /// </summary>
        private void EventSelection(Object sender, EventArgs e)
        {
            _Timer.Stop();
            _DoubleClicked = false;
            if (_TrippleClicked)
            {
                SelectAll();
                _TrippleClicked = false;
                return;
            }

            // if we're not over a word, let the click pass through
            int caret = SelectionStart;
            if (SelectionStart < 0 || caret >= Text.Length || _StopChars.IndexOf(Text[caret]) > -1)
            {
                // A caret on a stop character or at the end selects one character.
                SelectionLength = 1;
                return;
            }

            // rewind to first stop character
            int wordStart = caret - 1;
            for (; wordStart > -1; wordStart--)
            {
                if (_StopChars.IndexOf(Text[wordStart]) >= 0)
                    break;
            }
            int start = wordStart + 1;

            // forward to first stop character
            int wordEnd = caret + 1;
            int len = Text.Length;
            for (; wordEnd < len; wordEnd++)
            {
                if (_StopChars.IndexOf(Text[wordEnd]) >= 0)
                    break;
            }
            int end = wordEnd - 1;


            SelectionStart = start;
            SelectionLength = (end - start) + 1;
        }

        /// <summary>
        /// SelectAll is queued on the dispatcher so it runs after the current focus handling
        /// finishes.
        /// </summary>
        private void HHTextBox_GotFocus(object o, EventArgs e)
        {
            if (!_IgnoreFocus)
            {
                DispatcherHelper.UIThread.BeginInvoke(new System.Action(()=>{
                    SelectAll();
                }));
            }
        }

        public event EventHandler SelectionHandler;

        public event EventHandler ValidateEvent;

        /// <summary>
        /// When a commit armed a restore and the caret has jumped to 0, the caret goes back to the
        /// saved index; the saved index is cleared first, and the jump flag is reset after any
        /// selection change.
        /// </summary>
        private void _OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (_SavedCaretIndex >= 0 && JumpToCaretIndex && CaretIndex == 0)
            {
                int tmpSavedCaretIndex = _SavedCaretIndex;
                _SavedCaretIndex = -1;
                CaretIndex = tmpSavedCaretIndex;
            }

            JumpToCaretIndex = false;
        }

        /// <summary>
        /// Only while a restore is pending, records the caret after the text change and arms the
        /// jump for the next selection change.
        /// </summary>
        protected void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_SavedCaretIndex >= 0)
            {
                _SavedCaretIndex = CaretIndex;
                JumpToCaretIndex = true;
            }
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits instead of reaching other handlers: it saves the caret, pushes the
            // text to its binding source and raises ValidateEvent.
            if (e.Key == Key.Return)
            {
                _SavedCaretIndex = CaretIndex;
                e.Handled = true;

                FrameworkElement textBox = sender as FrameworkElement;
                BindingExpression textBinding = textBox.GetBindingExpression(TextBox.TextProperty);
                textBinding.UpdateSource();

                if (ValidateEvent != null)
                {
                    ValidateEvent(this, EventArgs.Empty);
                }
            }
        }

        void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Console.WriteLine("OnLostKeyboardFocus");
            // No new focus target means focus went nowhere inside the window, so nothing is
            // committed.
            if (e.NewFocus == null)
            {
                return;
            }

            e.Handled = true;

            _SavedCaretIndex = CaretIndex;

            FrameworkElement textBox = sender as FrameworkElement;
            BindingExpression textBinding = textBox.GetBindingExpression(TextBox.TextProperty);
            textBinding.UpdateSource();

            if (ValidateEvent != null)
            {
                ValidateEvent(this, EventArgs.Empty);
            }
        }

        void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Counts quick presses; _LastTick starts at 0, so the first press always counts as a slow
        /// one. The second quick press starts the selection timer and a third quick press marks a
        /// triple click.
        /// </summary>
        void _OnPreviewMouseLeftButtonDown()
        {
            long currentTick = DateTime.Now.Ticks;

            if ((currentTick - _LastTick) > _DoubleClickCheckInterval)
            {
                Console.WriteLine("Current Tick " + currentTick + "\nLastTick" + _LastTick);
                Console.WriteLine("DT Tick " + (currentTick - _LastTick));
                _LastTick = DateTime.Now.Ticks;
            }
            else
            {
                _LastTick = DateTime.Now.Ticks;
                if (_DoubleClicked == false)
                {
                    _DoubleClicked = true;
                    _Timer.Start();
                }
                else
                {
                    _TrippleClicked = true;
                }
            }

            _IgnoreFocus = true;
        }

        void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _OnPreviewMouseLeftButtonDown();
        }

        /// <summary>
        /// Only numeric modes clear _IgnoreFocus; in text mode it stays set after the first click.
        /// </summary>
        void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsModeNumeric)
            {
                return;
            }

            _IgnoreFocus = false;
        }

        void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Counted as one more press, so the double-click event moves the click counter forward
            // as well.
            _OnPreviewMouseLeftButtonDown();

            e.Handled = true;

            if (!IsModeNumeric)
            {
                return;
            }
            if (!IsMultiNumeric)
            {
                DispatcherHelper.UIThread.BeginInvoke(new System.Action(()=>
                    {
                        SelectAll();
                    }));
            }
            else if (SelectionStart == Text.Length)
            {
                _TrippleClicked = true;
            }
        }

    }
}
