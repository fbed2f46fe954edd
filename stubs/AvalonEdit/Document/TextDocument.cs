// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), not served by the package registry.
// The document: one string, split into lines on demand, changed through Replace.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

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
            set { Length = value - StartOffset; }
        }

        int ISegment.Offset
        {
            get { return StartOffset; }
        }
    }

    /// <summary>How a replacement moves positions that lie in it. The stand-in keeps no anchors,
    /// so every kind behaves the same.</summary>
    public enum OffsetChangeMappingType
    {
        Normal,
        RemoveAndInsert,
        CharacterReplace,
        KeepAnchorBeforeInsertion
    }

    /// <summary>Where a word-wise caret move may stop.</summary>
    public enum CaretPositioningMode
    {
        /// <summary>Every character position.</summary>
        Normal,
        /// <summary>Both ends of a word.</summary>
        WordBorder,
        /// <summary>Only the start of a word.</summary>
        WordStart
    }

    /// <summary>One line of the document, as it was when the line list was last built.</summary>
    public sealed class DocumentLine : ISegment
    {
        internal DocumentLine(int lineNumber, int offset, int length, int delimiterLength)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
            DelimiterLength = delimiterLength;
        }

        /// <summary>1-based.</summary>
        public int LineNumber { get; private set; }
        public int Offset { get; private set; }
        /// <summary>Length without the line break.</summary>
        public int Length { get; private set; }
        /// <summary>0 for the last line, 1 for "\n" or "\r", 2 for "\r\n".</summary>
        public int DelimiterLength { get; private set; }

        public int EndOffset
        {
            get { return Offset + Length; }
        }

        public override string ToString()
        {
            return "[DocumentLine " + LineNumber + " Offset=" + Offset + " Length=" + Length + "]";
        }
    }

    /// <summary>Arguments of TextDocument.Changed.</summary>
    public class DocumentChangeEventArgs : EventArgs
    {
        public DocumentChangeEventArgs(int offset, string removedText, string insertedText)
        {
            Offset = offset;
            RemovedText = removedText ?? "";
            InsertedText = insertedText ?? "";
        }

        public int Offset { get; private set; }
        public string RemovedText { get; private set; }
        public string InsertedText { get; private set; }

        public int RemovalLength
        {
            get { return RemovedText.Length; }
        }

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

        public TextDocument()
        {
        }

        public TextDocument(string initialText)
        {
            m_Text = initialText ?? "";
        }

        /// <summary>Raised after every change, with where it happened.</summary>
        public event EventHandler<DocumentChangeEventArgs> Changed;

        /// <summary>Raised after every change.</summary>
        public event EventHandler TextChanged;

        public string Text
        {
            get { return m_Text; }
            set { Replace(0, m_Text.Length, value ?? ""); }
        }

        public int TextLength
        {
            get { return m_Text.Length; }
        }

        public int LineCount
        {
            get { return BuildLines().Count; }
        }

        public IList<DocumentLine> Lines
        {
            get { return new ReadOnlyCollection<DocumentLine>(BuildLines()); }
        }

        public string GetText(int offset, int length)
        {
            CheckRange(offset, length);
            return m_Text.Substring(offset, length);
        }

        public string GetText(ISegment segment)
        {
            if (segment == null)
                throw new ArgumentNullException("segment");
            return GetText(segment.Offset, segment.Length);
        }

        /// <summary>1-based line number.</summary>
        public DocumentLine GetLineByNumber(int number)
        {
            List<DocumentLine> lines = BuildLines();
            if (number < 1 || number > lines.Count)
                throw new ArgumentOutOfRangeException("number", number, "Value must be between 1 and " + lines.Count);
            return lines[number - 1];
        }

        /// <summary>The line holding the offset; an offset on a line break belongs to the line it ends.</summary>
        public DocumentLine GetLineByOffset(int offset)
        {
            if (offset < 0 || offset > m_Text.Length)
                throw new ArgumentOutOfRangeException("offset", offset, "Value must be between 0 and " + m_Text.Length);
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

        public void Remove(int offset, int length)
        {
            Replace(offset, length, "");
        }

        public void Replace(ISegment segment, string text)
        {
            if (segment == null)
                throw new ArgumentNullException("segment");
            Replace(segment.Offset, segment.Length, text);
        }

        public void Replace(int offset, int length, string text, OffsetChangeMappingType offsetChangeMappingType)
        {
            Replace(offset, length, text);
        }

        public void Replace(int offset, int length, string text)
        {
            CheckRange(offset, length);
            text = text ?? "";
            string removed = m_Text.Substring(offset, length);
            if (removed.Length == 0 && text.Length == 0)
                return;
            m_Text = m_Text.Substring(0, offset) + text + m_Text.Substring(offset + length);
            m_Lines = null;
            if (Changed != null)
                Changed(this, new DocumentChangeEventArgs(offset, removed, text));
            if (TextChanged != null)
                TextChanged(this, EventArgs.Empty);
        }

        private void CheckRange(int offset, int length)
        {
            if (offset < 0 || offset > m_Text.Length)
                throw new ArgumentOutOfRangeException("offset", offset, "Value must be between 0 and " + m_Text.Length);
            if (length < 0 || offset + length > m_Text.Length)
                throw new ArgumentOutOfRangeException("length", length, "Range goes past the end of the document");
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
                    lines.Add(new DocumentLine(lines.Count + 1, start, i - start, delimiter));
                    i += delimiter;
                    start = i;
                }
                else
                {
                    i++;
                }
            }
            lines.Add(new DocumentLine(lines.Count + 1, start, m_Text.Length - start, 0));
            m_Lines = lines;
            return lines;
        }
    }
}
