// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), not served by the package registry.
// A highlighting definition (named colours, one rule set of spans and regex rules), the registry
// the program hands on when it loads one, and the line highlighter that turns a definition into
// coloured sections.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>A highlighting definition, as HighlightingLoader builds it from an .xshd file.</summary>
    public interface IHighlightingDefinition
    {
    }

    /// <summary>Finds other definitions by name; the program's .xshd files refer to none.</summary>
    public interface IHighlightingDefinitionReferenceResolver
    {
    }

    /// <summary>The registry of highlighting definitions. The program registers none: it only hands
    /// the manager on as the resolver when it loads its .xshd files.</summary>
    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        private static readonly HighlightingManager s_Instance = new HighlightingManager();

        public static HighlightingManager Instance
        {
            get { return s_Instance; }
        }
    }

    /// <summary>How text is shown: its brush, and its weight when the colour sets one.</summary>
    internal sealed class HighlightingColor
    {
        public Brush Foreground;
        public FontWeight? FontWeight;
    }

    /// <summary>Colours every match of a regular expression.</summary>
    internal sealed class HighlightingRule
    {
        public Regex Regex;
        public HighlightingColor Color;
    }

    /// <summary>A stretch of text from a start match to an end match (which may be on a later line),
    /// coloured as a whole; nothing inside it is highlighted apart.</summary>
    internal sealed class HighlightingSpan
    {
        public Regex StartExpression;
        public Regex EndExpression;
        public HighlightingColor Color;
    }

    /// <summary>The definition built from an .xshd file: the spans and rules of its rule set.</summary>
    internal sealed class XmlHighlightingDefinition : IHighlightingDefinition
    {
        public readonly List<HighlightingSpan> Spans = new List<HighlightingSpan>();
        public readonly List<HighlightingRule> Rules = new List<HighlightingRule>();
    }

    /// <summary>A coloured part of a line; the offset is from the line's start. A null colour is the
    /// editor's own text colour.</summary>
    internal sealed class HighlightedSection
    {
        public int Offset;
        public int Length;
        public HighlightingColor Color;
    }

    /// <summary>Highlights the lines of a document with a definition. Which span is open at the
    /// start of each line is remembered, and forgotten from the changed line on when the
    /// document changes.</summary>
    internal sealed class LineHighlighter
    {
        private readonly TextDocument m_Document;
        private readonly XmlHighlightingDefinition m_Definition;
        // m_StartStates[i]: the span open at the start of line i + 1, or null.
        private readonly List<HighlightingSpan> m_StartStates = new List<HighlightingSpan> { null };

        public LineHighlighter(TextDocument document, XmlHighlightingDefinition definition)
        {
            m_Document = document;
            m_Definition = definition;
            m_Document.Changed += OnDocumentChanged;
        }

        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            int line = m_Document.GetLineByOffset(e.Offset).LineNumber;
            if (m_StartStates.Count > line)
                m_StartStates.RemoveRange(line, m_StartStates.Count - line);
        }

        public List<HighlightedSection> HighlightLine(int lineNumber)
        {
            while (m_StartStates.Count < lineNumber)
            {
                DocumentLine previous = m_Document.GetLineByNumber(m_StartStates.Count);
                m_StartStates.Add(Run(m_Document.GetText(previous.Offset, previous.Length), m_StartStates[m_StartStates.Count - 1], null));
            }
            DocumentLine line = m_Document.GetLineByNumber(lineNumber);
            List<HighlightedSection> sections = new List<HighlightedSection>();
            Run(m_Document.GetText(line.Offset, line.Length), m_StartStates[lineNumber - 1], sections);
            return sections;
        }

        /// <summary>Highlights one line, starting inside the given span (or outside any); fills
        /// sections (when not null) so that they cover the whole line, and returns the span still
        /// open at its end.</summary>
        private HighlightingSpan Run(string text, HighlightingSpan open, List<HighlightedSection> sections)
        {
            int position = 0;
            while (true)
            {
                if (open != null)
                {
                    // Inside a span only its end is looked for; it may match empty at the line's end.
                    Match end = open.EndExpression.Match(text, position);
                    if (!end.Success)
                    {
                        Add(sections, position, text.Length - position, open.Color);
                        return open;
                    }
                    Add(sections, position, end.Index + end.Length - position, open.Color);
                    position = end.Index + end.Length;
                    open = null;
                }

                // The earliest match wins; on a tie spans go before rules, each in the order the
                // definition lists them.
                Match best = null;
                HighlightingSpan startOf = null;
                HighlightingColor color = null;
                foreach (HighlightingSpan span in m_Definition.Spans)
                {
                    Match m = span.StartExpression.Match(text, position);
                    if (m.Success && m.Length > 0 && (best == null || m.Index < best.Index))
                    {
                        best = m;
                        startOf = span;
                        color = span.Color;
                    }
                }
                foreach (HighlightingRule rule in m_Definition.Rules)
                {
                    Match m = rule.Regex.Match(text, position);
                    if (m.Success && m.Length > 0 && (best == null || m.Index < best.Index))
                    {
                        best = m;
                        startOf = null;
                        color = rule.Color;
                    }
                }

                if (best == null)
                {
                    Add(sections, position, text.Length - position, null);
                    return null;
                }
                Add(sections, position, best.Index - position, null);
                Add(sections, best.Index, best.Length, color);
                position = best.Index + best.Length;
                open = startOf;
            }
        }

        private static void Add(List<HighlightedSection> sections, int offset, int length, HighlightingColor color)
        {
            if (sections == null || length <= 0)
                return;
            sections.Add(new HighlightedSection { Offset = offset, Length = length, Color = color });
        }
    }
}
