// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), not served by the package registry.
// The editor control: a TextArea (a WPF TextBox kept in step with a TextDocument) plus the
// properties the XAML sets and the calls the code makes.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextEditor),
                new FrameworkPropertyMetadata(false, (d, e) => ((TextEditor)d).m_TextArea.Box.IsReadOnly = (bool)e.NewValue));

        public static readonly DependencyProperty ShowLineNumbersProperty =
            DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextEditor),
                new FrameworkPropertyMetadata(false, (d, e) => ((TextEditor)d).m_TextArea.ShowLineNumbers = (bool)e.NewValue));

        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            ScrollViewer.HorizontalScrollBarVisibilityProperty.AddOwner(typeof(TextEditor),
                new FrameworkPropertyMetadata(ScrollBarVisibility.Auto, (d, e) => ((TextEditor)d).m_TextArea.Box.HorizontalScrollBarVisibility = (ScrollBarVisibility)e.NewValue));

        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            ScrollViewer.VerticalScrollBarVisibilityProperty.AddOwner(typeof(TextEditor),
                new FrameworkPropertyMetadata(ScrollBarVisibility.Auto, (d, e) => ((TextEditor)d).m_TextArea.Box.VerticalScrollBarVisibility = (ScrollBarVisibility)e.NewValue));

        private readonly TextArea m_TextArea;
        private IHighlightingDefinition m_SyntaxHighlighting;
        private TextDocument m_HookedDocument;

        static TextEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(typeof(TextEditor)));
            IsTabStopProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(false));
        }

        public TextEditor()
        {
            m_TextArea = new TextArea();
            m_TextArea.SetBinding(BackgroundProperty, new Binding("Background") { Source = this });
            m_TextArea.Box.SetBinding(ContextMenuProperty, new Binding("ContextMenu") { Source = this });
            SetCurrentValue(BackgroundProperty, SystemColors.WindowBrush);
            AddVisualChild(m_TextArea);

            m_TextArea.DocumentChanged += OnTextAreaDocumentChanged;
            m_HookedDocument = m_TextArea.Document;
            m_HookedDocument.TextChanged += OnDocumentTextChanged;
        }

        /// <summary>Raised when Document is replaced.</summary>
        public event EventHandler DocumentChanged;

        /// <summary>Raised after every change of the text.</summary>
        public event EventHandler TextChanged;

        public TextArea TextArea
        {
            get { return m_TextArea; }
        }

        public TextDocument Document
        {
            get { return m_TextArea.Document; }
            set { m_TextArea.Document = value; }
        }

        /// <summary>The whole text. Setting it puts the caret at the start.</summary>
        public string Text
        {
            get { return Document != null ? Document.Text : ""; }
            set
            {
                if (Document == null)
                    Document = new TextDocument();
                Document.Text = value ?? "";
                CaretOffset = 0;
            }
        }

        public int LineCount
        {
            get { return Document != null ? Document.LineCount : 1; }
        }

        public int CaretOffset
        {
            get { return m_TextArea.Caret.Offset; }
            set { m_TextArea.Caret.Offset = value; }
        }

        /// <summary>The colouring of the text; null shows plain text.</summary>
        public IHighlightingDefinition SyntaxHighlighting
        {
            get { return m_SyntaxHighlighting; }
            set
            {
                m_SyntaxHighlighting = value;
                m_TextArea.Highlighting = value;
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public int SelectionStart
        {
            get { return m_TextArea.Box.SelectionStart; }
            set { Select(value, SelectionLength); }
        }

        public int SelectionLength
        {
            get { return m_TextArea.Box.SelectionLength; }
            set { Select(SelectionStart, value); }
        }

        /// <summary>The selected text; setting it replaces the selection and selects the new text.</summary>
        public string SelectedText
        {
            get { return m_TextArea.Box.SelectedText; }
            set
            {
                int start = SelectionStart;
                Document.Replace(start, SelectionLength, value ?? "");
                Select(start, (value ?? "").Length);
            }
        }

        public void Select(int start, int length)
        {
            int textLength = m_TextArea.Box.Text.Length;
            start = Math.Min(Math.Max(start, 0), textLength);
            length = Math.Min(Math.Max(length, 0), textLength - start);
            m_TextArea.Box.Select(start, length);
        }

        /// <summary>Adds text at the end of the document.</summary>
        public void AppendText(string textData)
        {
            if (Document == null)
                Document = new TextDocument();
            Document.Insert(Document.TextLength, textData ?? "");
        }

        /// <summary>Empties the document.</summary>
        public void Clear()
        {
            Text = "";
        }

        public void ScrollToEnd()
        {
            m_TextArea.Box.ScrollToEnd();
        }

        /// <summary>Scrolls so that the 1-based line is in view.</summary>
        public void ScrollToLine(int line)
        {
            int count = m_TextArea.Box.LineCount;
            if (count > 0)
                m_TextArea.Box.ScrollToLine(Math.Min(Math.Max(line - 1, 0), count - 1));
        }

        private void OnTextAreaDocumentChanged(object sender, EventArgs e)
        {
            // TextChanged follows the document now shown.
            if (m_HookedDocument != null)
                m_HookedDocument.TextChanged -= OnDocumentTextChanged;
            m_HookedDocument = m_TextArea.Document;
            if (m_HookedDocument != null)
                m_HookedDocument.TextChanged += OnDocumentTextChanged;
            if (DocumentChanged != null)
                DocumentChanged(this, EventArgs.Empty);
        }

        private void OnDocumentTextChanged(object sender, EventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, EventArgs.Empty);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
                m_TextArea.Box.Focus();
        }

        protected override int VisualChildrenCount
        {
            get { return m_TextArea == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0 || m_TextArea == null)
                throw new ArgumentOutOfRangeException("index");
            return m_TextArea;
        }
    }
}
