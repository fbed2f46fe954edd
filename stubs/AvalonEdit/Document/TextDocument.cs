// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), not served by the package registry.
// The document: one string, split into lines on demand, changed through Replace.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A range of the document: start offset and length.</summary>
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    /// <summary>A settable segment, as callers build them with an object initializer.</summary>
    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }
        public int Length { get; set; }

        public int EndOffset
        {
            get { return StartOffset + Length; }
        }

        int ISegment.Offset
        {
            get { return StartOffset; }
        }
    }

    /// <summary>How a replacement moves positions that lie in it. The stand-in keeps no anchors,
    /// so it changes nothing.</summary>
    public enum OffsetChangeMappingType
    {
        RemoveAndInsert
    }

    /// <summary>Where a word-wise caret move may stop.</summary>
    public enum CaretPositioningMode
    {
        /// <summary>Both ends of a word.</summary>
        WordBorder,
        /// <summary>Only the start of a word.</summary>
        WordStart
    }

    /// <summary>One line of the document, as it was when the line list was last built.</summary>
    public sealed class DocumentLine
    {
        internal DocumentLine(int lineNumber, int offset, int length)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
        }

        /// <summary>1-based.</summary>
        public int LineNumber { get; private set; }
        public int Offset { get; private set; }
        /// <summary>Length without the line break.</summary>
        public int Length { get; private set; }

        public int EndOffset
        {
            get { return Offset + Length; }
        }
    }

    /// <summary>Arguments of TextDocument.Changed.</summary>
    public class DocumentChangeEventArgs : EventArgs
    {
        internal DocumentChangeEventArgs(int offset, int removalLength, string insertedText)
        {
            Offset = offset;
            RemovalLength = removalLength;
            InsertedText = insertedText;
        }

        public int Offset { get; private set; }
        public int RemovalLength { get; private set; }
        public string InsertedText { get; private set; }

        public int InsertionLength
        {
            get { return InsertedText.Length; }
        }
    }

    /// <summary>The text of an editor, with line and offset look-ups.</summary>
    public sealed class TextDocument
    {
        private string m_Text = "";
        private List<DocumentLine> m_Lines;

        /// <summary>Raised after every change, with where it happened.</summary>
        public event EventHandler<DocumentChangeEventArgs> Changed;

        /// <summary>Raised after every change.</summary>
        public event EventHandler TextChanged;

        public string Text
        {
            get { return m_Text; }
            set { Replace(0, m_Text.Length, value); }
        }

        public int TextLength
        {
            get { return m_Text.Length; }
        }

        public int LineCount
        {
            get { return BuildLines().Count; }
        }

        public string GetText(int offset, int length)
        {
            return m_Text.Substring(offset, length);
        }

        /// <summary>1-based line number.</summary>
        public DocumentLine GetLineByNumber(int number)
        {
            return BuildLines()[number - 1];
        }

        /// <summary>The line holding the offset; an offset on a line break belongs to the line it ends.</summary>
        public DocumentLine GetLineByOffset(int offset)
        {
            List<DocumentLine> lines = BuildLines();
            int lo = 0, hi = lines.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (lines[mid].Offset <= offset)
                    lo = mid;
                else
                    hi = mid - 1;
            }
            return lines[lo];
        }

        public void Insert(int offset, string text)
        {
            Replace(offset, 0, text);
        }

        public void Replace(ISegment segment, string text)
        {
            Replace(segment.Offset, segment.Length, text);
        }

        public void Replace(int offset, int length, string text, OffsetChangeMappingType offsetChangeMappingType)
        {
            Replace(offset, length, text);
        }

        public void Replace(int offset, int length, string text)
        {
            if (length == 0 && text.Length == 0)
                return;
            m_Text = m_Text.Substring(0, offset) + text + m_Text.Substring(offset + length);
            m_Lines = null;
            if (Changed != null)
                Changed(this, new DocumentChangeEventArgs(offset, length, text));
            if (TextChanged != null)
                TextChanged(this, EventArgs.Empty);
        }

        private List<DocumentLine> BuildLines()
        {
            if (m_Lines != null)
                return m_Lines;
            List<DocumentLine> lines = new List<DocumentLine>();
            int start = 0;
            int i = 0;
            while (i < m_Text.Length)
            {
                char c = m_Text[i];
                if (c == '\r' || c == '\n')
                {
                    int delimiter = (c == '\r' && i + 1 < m_Text.Length && m_Text[i + 1] == '\n') ? 2 : 1;
                    lines.Add(new DocumentLine(lines.Count + 1, start, i - start));
                    i += delimiter;
                    start = i;
                }
                else
                {
                    i++;
                }
            }
            lines.Add(new DocumentLine(lines.Count + 1, start, m_Text.Length - start));
            m_Lines = lines;
            return lines;
        }
    }
}
