// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), not served by the package registry.
// The editing surface: a WPF TextBox kept in step with a TextDocument, a TextView layered under
// it for background renderers, a layer over it for highlighted text, and a line-number margin.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : Control
    {
        private readonly Grid m_Root;
        private readonly TextBox m_Box;
        private readonly TextView m_TextView;
        private readonly HighlightedTextLayer m_TextLayer;
        private readonly LineNumberMargin m_LineNumbers;
        private readonly TextDocument m_Document = new TextDocument();
        private LineHighlighter m_Highlighter;
        // Set while the document is copied into the box, and while the box's edits are copied
        // into the document, so that neither copy echoes back.
        private bool m_UpdatingBox;
        private bool m_UpdatingDocument;

        static TextArea()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextArea), new FrameworkPropertyMetadata(typeof(TextArea)));
            IsTabStopProperty.OverrideMetadata(typeof(TextArea), new FrameworkPropertyMetadata(false));
        }

        public TextArea()
        {
            m_Box = new TextBox();
            m_Box.AcceptsReturn = true;
            m_Box.AcceptsTab = true;
            m_Box.TextWrapping = TextWrapping.NoWrap;
            m_Box.Background = Brushes.Transparent;
            m_Box.BorderThickness = new Thickness(0);
            m_Box.Padding = new Thickness(0);
            m_Box.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_Box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_Box.SetBinding(System.Windows.Controls.Primitives.TextBoxBase.CaretBrushProperty, new Binding("Foreground") { Source = this });

            m_TextView = new TextView(this);
            m_TextLayer = new HighlightedTextLayer(this);
            m_LineNumbers = new LineNumberMargin(this);
            m_LineNumbers.Visibility = Visibility.Collapsed;

            m_Root = new Grid();
            m_Root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            m_Root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            m_Root.SetBinding(Panel.BackgroundProperty, new Binding("Background") { Source = this });
            Grid.SetColumn(m_LineNumbers, 0);
            Grid.SetColumn(m_TextView, 1);
            Grid.SetColumn(m_Box, 1);
            Grid.SetColumn(m_TextLayer, 1);
            m_Root.Children.Add(m_LineNumbers);
            m_Root.Children.Add(m_TextView);
            m_Root.Children.Add(m_Box);
            m_Root.Children.Add(m_TextLayer);
            AddVisualChild(m_Root);

            Caret = new Caret(this);

            m_Box.TextChanged += OnBoxTextChanged;
            m_Box.SelectionChanged += delegate { Caret.OnBoxSelectionChanged(); };
            m_Box.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(delegate { InvalidateLayers(); }));
            AddHandler(TextInputEvent, new TextCompositionEventHandler(OnTextInputDone), true);
            m_Document.Changed += OnDocumentChanged;
        }

        /// <summary>Raised before typed text goes into the document; handling it stops the text.</summary>
        public event TextCompositionEventHandler TextEntering;

        /// <summary>Raised after typed text went into the document.</summary>
        public event TextCompositionEventHandler TextEntered;

        public Caret Caret { get; private set; }

        public TextView TextView
        {
            get { return m_TextView; }
        }

        /// <summary>
        /// The document is fixed for the life of the area and cannot be swapped or set to null
        /// here, unlike AvalonEdit, where TextArea.Document is a settable dependency property.
        /// </summary>
        public TextDocument Document
        {
            get { return m_Document; }
        }

        internal TextBox Box
        {
            get { return m_Box; }
        }

        internal LineHighlighter Highlighter
        {
            get { return m_Highlighter; }
        }

        /// <summary>Set once by TextEditor.SyntaxHighlighting: the box's own text turns transparent
        /// and the text layer paints the text in the definition's colours.</summary>
        internal IHighlightingDefinition Highlighting
        {
            set
            {
                m_Highlighter = new LineHighlighter(m_Document, (XmlHighlightingDefinition)value);
                m_Box.Foreground = Brushes.Transparent;
                InvalidateLayers();
            }
        }

        internal bool ShowLineNumbers
        {
            get { return m_LineNumbers.Visibility == Visibility.Visible; }
            set { m_LineNumbers.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        internal void InvalidateLayers()
        {
            m_TextView.InvalidateVisual();
            m_TextLayer.InvalidateVisual();
            m_LineNumbers.InvalidateVisual();
        }

        private void OnBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!m_UpdatingBox)
            {
                // Copies the box's edit into the document as one replacement: the part between
                // the common start and the common end of the old and new text.
                string oldText = m_Document.Text;
                string newText = m_Box.Text;
                int max = Math.Min(oldText.Length, newText.Length);
                int prefix = 0;
                while (prefix < max && oldText[prefix] == newText[prefix])
                    prefix++;
                int suffix = 0;
                while (suffix < max - prefix && oldText[oldText.Length - 1 - suffix] == newText[newText.Length - 1 - suffix])
                    suffix++;
                m_UpdatingDocument = true;
                try
                {
                    m_Document.Replace(prefix, oldText.Length - prefix - suffix, newText.Substring(prefix, newText.Length - prefix - suffix));
                }
                finally
                {
                    m_UpdatingDocument = false;
                }
            }
            InvalidateLayers();
        }

        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            if (!m_UpdatingDocument)
            {
                m_UpdatingBox = true;
                try
                {
                    if (e.RemovalLength == 0 && e.Offset == m_Box.Text.Length)
                    {
                        // Appending (the output log) keeps caret, selection and scrolling.
                        m_Box.AppendText(e.InsertedText);
                    }
                    else
                    {
                        // The caret follows the text around it: after the change it moves by the
                        // change's length, inside the replaced part it goes to the end of the new text.
                        int caret = m_Box.CaretIndex;
                        if (caret > e.Offset + e.RemovalLength)
                            caret += e.InsertionLength - e.RemovalLength;
                        else if (caret >= e.Offset)
                            caret = e.Offset + e.InsertionLength;
                        double horizontal = m_Box.HorizontalOffset;
                        double vertical = m_Box.VerticalOffset;
                        m_Box.Text = m_Document.Text;
                        m_Box.CaretIndex = Math.Min(Math.Max(caret, 0), m_Box.Text.Length);
                        m_Box.ScrollToHorizontalOffset(horizontal);
                        m_Box.ScrollToVerticalOffset(vertical);
                    }
                }
                finally
                {
                    m_UpdatingBox = false;
                }
            }
            InvalidateLayers();
            m_LineNumbers.InvalidateMeasure();
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // Tab is reported from the key press instead (see OnPreviewKeyDown), since the box
            // turns Tab into a command and may never report it as text.
            if (!e.Handled && e.Text != "\t" && TextEntering != null)
                TextEntering(this, e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (!e.Handled && e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None && !m_Box.IsReadOnly && TextEntering != null)
            {
                TextCompositionEventArgs args = new TextCompositionEventArgs(Keyboard.PrimaryDevice, new TextComposition(InputManager.Current, m_Box, "\t"));
                args.RoutedEvent = PreviewTextInputEvent;
                TextEntering(this, args);
                if (args.Handled)
                    e.Handled = true;
            }
        }

        private void OnTextInputDone(object sender, TextCompositionEventArgs e)
        {
            if (TextEntered != null)
                TextEntered(this, e);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Keyboard focus that lands on the area is handed on to the inner box, so the focused
            // element is the box and not the area, unlike AvalonEdit, where the TextArea itself
            // keeps keyboard focus and handles keys.
            if (e.NewFocus == this)
                m_Box.Focus();
        }

        protected override int VisualChildrenCount
        {
            get { return m_Root == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0 || m_Root == null)
                throw new ArgumentOutOfRangeException("index");
            return m_Root;
        }
    }

    /// <summary>The caret of a TextArea: the box's caret index read as a document offset.</summary>
    public sealed class Caret
    {
        private readonly TextArea m_Area;
        private int m_LastOffset = -1;

        internal Caret(TextArea area)
        {
            m_Area = area;
        }

        public event EventHandler PositionChanged;

        public int Offset
        {
            get { return m_Area.Box.CaretIndex; }
            set { m_Area.Box.CaretIndex = value; }
        }

        internal void OnBoxSelectionChanged()
        {
            int offset = m_Area.Box.CaretIndex;
            if (offset != m_LastOffset)
            {
                m_LastOffset = offset;
                if (PositionChanged != null)
                    PositionChanged(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>Line numbers left of the text, one per visible line, at the line's height.</summary>
    internal sealed class LineNumberMargin : FrameworkElement
    {
        private readonly TextArea m_Area;

        public LineNumberMargin(TextArea area)
        {
            m_Area = area;
            ClipToBounds = true;
        }

        private FormattedText MakeText(string text)
        {
            TextBox box = m_Area.Box;
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(box.FontFamily, box.FontStyle, box.FontWeight, box.FontStretch),
                box.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            int lines = m_Area.Document.LineCount;
            int digits = Math.Max(2, lines.ToString(CultureInfo.InvariantCulture).Length);
            return new Size(MakeText(new string('9', digits)).WidthIncludingTrailingWhitespace + 8, 0);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            TextDocument document = m_Area.Document;
            TextBox box = m_Area.Box;
            int first = box.GetFirstVisibleLineIndex();
            int last = Math.Min(box.GetLastVisibleLineIndex(), document.LineCount - 1);
            if (first < 0)
                return;
            for (int i = first; i <= last; i++)
            {
                Rect rect = m_Area.TextView.GetCharRect(document.GetLineByNumber(i + 1).Offset);
                FormattedText number = MakeText((i + 1).ToString(CultureInfo.InvariantCulture));
                drawingContext.DrawText(number, new Point(ActualWidth - 4 - number.Width, rect.Top));
            }
        }
    }
}
