// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), not served by the package registry.
// Code completion: a borderless window under the caret holding a list of ICompletionData.
// The editor keeps the keyboard: Up/Down/PageUp/PageDown move in the list, Enter or Tab (or a
// double click) calls the chosen item's Complete on the typed range, Escape closes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>One entry of a completion list.</summary>
    public interface ICompletionData
    {
        ImageSource Image { get; }
        /// <summary>The text the typed part is matched against.</summary>
        string Text { get; }
        /// <summary>What the list shows.</summary>
        object Content { get; }
        /// <summary>Shown as the entry's tooltip.</summary>
        object Description { get; }
        double Priority { get; }
        /// <summary>Called when the entry is chosen, with the range typed since the window opened.</summary>
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    /// <summary>The list part of a completion window.</summary>
    public class CompletionList : Control
    {
        private readonly ListBox m_ListBox;
        private readonly ObservableCollection<ICompletionData> m_CompletionData = new ObservableCollection<ICompletionData>();

        static CompletionList()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CompletionList), new FrameworkPropertyMetadata(typeof(CompletionList)));
        }

        public CompletionList()
        {
            m_ListBox = new ListBox();
            m_ListBox.ItemsSource = m_CompletionData;
            m_ListBox.ItemTemplate = MakeItemTemplate();
            m_ListBox.MouseDoubleClick += delegate(object sender, MouseButtonEventArgs e)
            {
                if (SelectedItem != null)
                    RequestInsertion(e);
            };
            m_CompletionData.CollectionChanged += delegate
            {
                if (m_ListBox.SelectedIndex < 0 && m_CompletionData.Count > 0)
                    m_ListBox.SelectedIndex = 0;
            };
            AddVisualChild(m_ListBox);
        }

        /// <summary>Raised by RequestInsertion; the completion window completes the selected entry.</summary>
        public event EventHandler InsertionRequested;

        public ListBox ListBox
        {
            get { return m_ListBox; }
        }

        public IList<ICompletionData> CompletionData
        {
            get { return m_CompletionData; }
        }

        public ICompletionData SelectedItem
        {
            get { return m_ListBox.SelectedItem as ICompletionData; }
        }

        /// <summary>Asks for the selected entry to be inserted.</summary>
        public void RequestInsertion(EventArgs e)
        {
            if (InsertionRequested != null)
                InsertionRequested(this, e);
        }

        /// <summary>Selects the first entry whose Text starts with the typed text (any case).</summary>
        internal void SelectByPrefix(string typed)
        {
            if (string.IsNullOrEmpty(typed))
                return;
            // Unlike AvalonEdit, whose list by default hides entries that do not match the typed
            // text and weighs Priority when several match, this stub keeps every entry and selects
            // the first one in list order whose Text starts with the typed text. When nothing
            // matches, or the typed text is empty, the selection stays where it was.
            foreach (ICompletionData item in m_CompletionData)
            {
                if (item.Text.StartsWith(typed, StringComparison.OrdinalIgnoreCase))
                {
                    m_ListBox.SelectedItem = item;
                    m_ListBox.ScrollIntoView(item);
                    return;
                }
            }
        }

        internal void MoveSelection(int delta)
        {
            if (m_CompletionData.Count == 0)
                return;
            int index = Math.Min(Math.Max(m_ListBox.SelectedIndex + delta, 0), m_CompletionData.Count - 1);
            m_ListBox.SelectedIndex = index;
            m_ListBox.ScrollIntoView(m_ListBox.SelectedItem);
        }

        private static DataTemplate MakeItemTemplate()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.SetBinding(ToolTipProperty, new Binding("Description"));
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding("Image"));
            image.SetValue(WidthProperty, 16.0);
            image.SetValue(HeightProperty, 16.0);
            image.SetValue(MarginProperty, new Thickness(0, 0, 2, 0));
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new Binding("Content"));
            panel.AppendChild(image);
            panel.AppendChild(content);
            return new DataTemplate { VisualTree = panel };
        }

        protected override int VisualChildrenCount
        {
            get { return m_ListBox == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0 || m_ListBox == null)
                throw new ArgumentOutOfRangeException("index");
            return m_ListBox;
        }
    }

    /// <summary>The completion popup of a text area. It opens under the caret; the range from
    /// StartOffset to EndOffset (the caret when it opened) grows with what is typed there.</summary>
    public class CompletionWindow : Window
    {
        private readonly TextArea m_TextArea;
        private readonly TextDocument m_Document;
        private bool m_Closing;

        public CompletionWindow(TextArea textArea)
        {
            m_TextArea = textArea;
            m_Document = textArea.Document;

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            SizeToContent = SizeToContent.Height;
            Width = 175;
            MaxHeight = 300;
            WindowStartupLocation = WindowStartupLocation.Manual;

            CloseAutomatically = true;
            StartOffset = EndOffset = textArea.Caret.Offset;

            CompletionList = new CompletionList();
            CompletionList.InsertionRequested += OnInsertionRequested;
            CompletionList.ListBox.PreviewMouseLeftButtonUp += delegate { Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(ReturnFocusToEditor)); };
            Content = CompletionList;

            Window owner = GetWindow(textArea);
            if (owner != null && owner.IsLoaded)
                Owner = owner;
            PlaceUnderCaret();

            m_TextArea.PreviewKeyDown += OnEditorPreviewKeyDown;
            m_TextArea.LostKeyboardFocus += OnEditorLostKeyboardFocus;
            m_TextArea.Caret.PositionChanged += OnCaretPositionChanged;
            m_Document.Changed += OnDocumentChanged;
        }

        public CompletionList CompletionList { get; private set; }

        /// <summary>Close when the caret leaves the range or the editor loses the keyboard (default true).</summary>
        public bool CloseAutomatically { get; set; }

        public int StartOffset { get; set; }

        public int EndOffset { get; set; }

        private void PlaceUnderCaret()
        {
            PresentationSource source = PresentationSource.FromVisual(m_TextArea.TextView);
            if (source == null || source.CompositionTarget == null)
                return;
            Point screen = m_TextArea.TextView.PointToScreen(m_TextArea.TextView.GetCaretBottom());
            Point position = source.CompositionTarget.TransformFromDevice.Transform(screen);
            Left = position.X;
            Top = position.Y;
        }

        private void CloseOnce()
        {
            if (!m_Closing)
                Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
                m_Closing = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            m_Closing = true;
            m_TextArea.PreviewKeyDown -= OnEditorPreviewKeyDown;
            m_TextArea.LostKeyboardFocus -= OnEditorLostKeyboardFocus;
            m_TextArea.Caret.PositionChanged -= OnCaretPositionChanged;
            m_Document.Changed -= OnDocumentChanged;
            base.OnClosed(e);
        }

        private void OnInsertionRequested(object sender, EventArgs e)
        {
            ICompletionData item = CompletionList.SelectedItem;
            if (item == null)
                return;
            RoutedEventArgs routed = e as RoutedEventArgs;
            if (routed != null && routed.RoutedEvent != null)
                routed.Handled = true;
            CloseOnce();
            item.Complete(m_TextArea, new TextSegment { StartOffset = StartOffset, Length = EndOffset - StartOffset }, e);
        }

        private void OnEditorPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Home and End are not handled here, so they go on to the editor, whereas AvalonEdit's
            // list takes them to jump to its first and last entry.
            switch (e.Key)
            {
                case Key.Escape:
                    e.Handled = true;
                    CloseOnce();
                    break;
                case Key.Down:
                    e.Handled = true;
                    CompletionList.MoveSelection(1);
                    break;
                case Key.Up:
                    e.Handled = true;
                    CompletionList.MoveSelection(-1);
                    break;
                case Key.PageDown:
                    e.Handled = true;
                    // In this stub PageDown and PageUp move by a fixed eight entries, whereas
                    // AvalonEdit moves by the number of entries the list shows at once.
                    CompletionList.MoveSelection(8);
                    break;
                case Key.PageUp:
                    e.Handled = true;
                    CompletionList.MoveSelection(-8);
                    break;
                case Key.Enter:
                case Key.Tab:
                    CompletionList.RequestInsertion(e);
                    break;
            }
        }

        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            int delta = e.InsertionLength - e.RemovalLength;
            if (e.Offset < StartOffset)
            {
                StartOffset += delta;
                EndOffset += delta;
            }
            else if (e.Offset <= EndOffset)
            {
                EndOffset += delta;
            }
            if (EndOffset < StartOffset)
            {
                if (CloseAutomatically)
                    CloseOnce();
                return;
            }
            CompletionList.SelectByPrefix(m_Document.GetText(StartOffset, EndOffset - StartOffset));
        }

        private void OnCaretPositionChanged(object sender, EventArgs e)
        {
            // Checked once the edit that moved the caret has reached the document.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                int caret = m_TextArea.Caret.Offset;
                if (CloseAutomatically && !m_Closing && (caret < StartOffset || caret > EndOffset))
                    CloseOnce();
            }));
        }

        private void OnEditorLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DependencyObject newFocus = e.NewFocus as DependencyObject;
            if (newFocus != null && GetWindow(newFocus) == this)
                return;
            if (CloseAutomatically)
                CloseOnce();
        }

        private void ReturnFocusToEditor()
        {
            if (m_Closing)
                return;
            if (Owner != null)
                Owner.Activate();
            m_TextArea.Focus();
        }

        /// <summary>Text typed while the window itself has the keyboard goes into the editor at the caret.</summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (!e.Handled && !string.IsNullOrEmpty(e.Text))
            {
                int caret = m_TextArea.Caret.Offset;
                m_Document.Insert(caret, e.Text);
                m_TextArea.Caret.Offset = caret + e.Text.Length;
                e.Handled = true;
            }
        }
    }
}
