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
        private readonly TextArea m_TextArea;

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

            m_TextArea.Document.TextChanged += delegate
            {
                if (TextChanged != null)
                    TextChanged(this, EventArgs.Empty);
            };
        }

        /// <summary>Raised when Document is replaced, which never happens here: the editor keeps
        /// the document it starts with.</summary>
        public event EventHandler DocumentChanged
        {
            add { }
            remove { }
        }

        /// <summary>Raised after every change of the text.</summary>
        public event EventHandler TextChanged;

        public TextArea TextArea
        {
            get { return m_TextArea; }
        }

        public TextDocument Document
        {
            get { return m_TextArea.Document; }
        }

        /// <summary>The whole text. Setting it puts the caret at the start.</summary>
        public string Text
        {
            get { return Document.Text; }
            set
            {
                Document.Text = value ?? "";
                m_TextArea.Caret.Offset = 0;
            }
        }

        public int LineCount
        {
            get { return Document.LineCount; }
        }

        public int CaretOffset
        {
            get { return m_TextArea.Caret.Offset; }
        }

        /// <summary>The colouring of the text.</summary>
        public IHighlightingDefinition SyntaxHighlighting
        {
            set { m_TextArea.Highlighting = value; }
        }

        public bool IsReadOnly
        {
            get { return m_TextArea.Box.IsReadOnly; }
            set { m_TextArea.Box.IsReadOnly = value; }
        }

        public bool ShowLineNumbers
        {
            get { return m_TextArea.ShowLineNumbers; }
            set { m_TextArea.ShowLineNumbers = value; }
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return m_TextArea.Box.HorizontalScrollBarVisibility; }
            set { m_TextArea.Box.HorizontalScrollBarVisibility = value; }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return m_TextArea.Box.VerticalScrollBarVisibility; }
            set { m_TextArea.Box.VerticalScrollBarVisibility = value; }
        }

        public int SelectionStart
        {
            get { return m_TextArea.Box.SelectionStart; }
        }

        public int SelectionLength
        {
            get { return m_TextArea.Box.SelectionLength; }
        }

        public string SelectedText
        {
            get { return m_TextArea.Box.SelectedText; }
        }

        public void Select(int start, int length)
        {
            m_TextArea.Box.Select(start, length);
        }

        /// <summary>Adds text at the end of the document.</summary>
        public void AppendText(string textData)
        {
            Document.Insert(Document.TextLength, textData);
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
            m_TextArea.Box.ScrollToLine(line - 1);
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
