/*
 * Gives a TextEditor a small tool window that searches its text by ordinal comparison. Each change
 * to the search box reruns HightLightAllOccurrences, which passes the offsets of every match to a
 * WordHighlightRenderer on the editor's text view. Find and FindPrevious derive a start offset
 * from the editor's current selection and wrap to the other end when nothing is found. They then
 * hand the offset to SelectMatch. The editor's selection is the only search position kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit;
using HHTools.Controls;

namespace HHTools.Editors
{
    /// <summary>
    /// Find window of a script editor: finds the text to search forward or backward from the
    /// caret (wrapping around), selects it and highlights every occurrence. Closing only hides it.
    /// </summary>
    public class SearchDialog : Window
    {
        private TextEditor m_Editor;
        private TextBox m_SearchBox = new TextBox { MinWidth = 200, Margin = new Thickness(4) };
        private WordHighlightRenderer m_Renderer;

        public SearchDialog(TextEditor editor)
        {
            m_Editor = editor;
            m_Renderer = new WordHighlightRenderer(editor.TextArea.TextView);
            Title = "Find";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            Button next = new Button { Content = "Find Next", Margin = new Thickness(4), IsDefault = true };
            Button prev = new Button { Content = "Find Previous", Margin = new Thickness(4) };
            next.Click += (s, e) => Find();
            prev.Click += (s, e) => FindPrevious();
            // Highlights are recomputed on every keystroke, so they follow the box even before any
            // Find.
            m_SearchBox.TextChanged += (s, e) => HightLightAllOccurrences();
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(m_SearchBox);
            panel.Children.Add(next);
            panel.Children.Add(prev);
            Content = panel;
            // Cancelling the close keeps the same window alive, so Show can be called on it again.
            Closing += (s, e) => { e.Cancel = true; Hide(); };
        }

        public string SearchWhat
        {
            get { return m_SearchBox.Text; }
            set { m_SearchBox.Text = value; }
        }

        /// <summary>
        /// Declared with new, so a call made through a Window reference reaches base Show and skips
        /// seeding the box from the selection.
        /// </summary>
        public new void Show()
        {
            if (m_Editor.SelectionLength > 0)
                SearchWhat = m_Editor.SelectedText;
            base.Show();
            Activate();
            m_SearchBox.SelectAll();
            m_SearchBox.Focus();
        }

        public void HightLightAllOccurrences()
        {
            List<WordHighlightDesc> words = new List<WordHighlightDesc>();
            string text = m_Editor.Text;
            // The next search starts after the whole match, so matches never overlap: "aa" in
            // "aaaa" yields offsets 0 and 2.
            if (!String.IsNullOrEmpty(SearchWhat))
                for (int i = text.IndexOf(SearchWhat, StringComparison.Ordinal); i >= 0; i = text.IndexOf(SearchWhat, i + SearchWhat.Length, StringComparison.Ordinal))
                    words.Add(new WordHighlightDesc(i, SearchWhat.Length));
            // Passes null rather than an empty list when nothing matches.
            m_Renderer.SetHighlight(words.Count > 0 ? words : null);
        }

        public void Find()
        {
            string text = m_Editor.Text;
            if (String.IsNullOrEmpty(SearchWhat))
                return;
            // Starts after the current selection so that repeated Find moves past the match just
            // selected: selection start 10, length 3 searches from 13.
            int from = Math.Min(m_Editor.SelectionStart + Math.Max(m_Editor.SelectionLength, 0), text.Length);
            int i = text.IndexOf(SearchWhat, from, StringComparison.Ordinal);
            if (i < 0)
                i = text.IndexOf(SearchWhat, StringComparison.Ordinal);
            SelectMatch(i);
        }

        public void FindPrevious()
        {
            string text = m_Editor.Text;
            if (String.IsNullOrEmpty(SearchWhat))
                return;
            // With the selection at offset 0, from is -1, so the search wraps straight to the last
            // occurrence.
            int from = m_Editor.SelectionStart - 1;
            int i = from >= 0 ? text.LastIndexOf(SearchWhat, from, StringComparison.Ordinal) : -1;
            if (i < 0)
                i = text.LastIndexOf(SearchWhat, StringComparison.Ordinal);
            SelectMatch(i);
        }

        private void SelectMatch(int offset)
        {
            HightLightAllOccurrences();
            // An offset of -1 means no match anywhere, and the selection is left unchanged.
            if (offset < 0)
                return;
            m_Editor.Select(offset, SearchWhat.Length);
            m_Editor.ScrollToLine(m_Editor.Document.GetLineByOffset(offset).LineNumber);
        }
    }
}
