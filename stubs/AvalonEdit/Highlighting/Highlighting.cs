// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), not served by the package registry.
// A highlighting definition (named colours, rule sets of spans and regex rules), the registry of
// definitions, and the line highlighter that turns a definition into coloured sections.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>How text is shown: any of the parts may be unset.</summary>
    public class HighlightingColor
    {
        public string Name { get; set; }
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public FontWeight? FontWeight { get; set; }
        public FontStyle? FontStyle { get; set; }

        public override string ToString()
        {
            return "[HighlightingColor " + Name + "]";
        }
    }

    /// <summary>Colours every match of a regular expression.</summary>
    public class HighlightingRule
    {
        public Regex Regex { get; set; }
        public HighlightingColor Color { get; set; }
    }

    /// <summary>A stretch of text from a start match to an end match (which may be on a later line),
    /// coloured as a whole and highlighted inside by its own rule set (none when RuleSet is null).</summary>
    public class HighlightingSpan
    {
        public Regex StartExpression { get; set; }
        public Regex EndExpression { get; set; }
        public HighlightingRuleSet RuleSet { get; set; }
        public HighlightingColor StartColor { get; set; }
        public HighlightingColor SpanColor { get; set; }
        public HighlightingColor EndColor { get; set; }
    }

    public class HighlightingRuleSet
    {
        public HighlightingRuleSet()
        {
            Spans = new List<HighlightingSpan>();
            Rules = new List<HighlightingRule>();
        }

        public string Name { get; set; }
        public IList<HighlightingSpan> Spans { get; private set; }
        public IList<HighlightingRule> Rules { get; private set; }
    }

    public interface IHighlightingDefinition
    {
        string Name { get; }
        /// <summary>The rule set that applies outside any span.</summary>
        HighlightingRuleSet MainRuleSet { get; }
        HighlightingRuleSet GetNamedRuleSet(string name);
        HighlightingColor GetNamedColor(string name);
        IEnumerable<HighlightingColor> NamedHighlightingColors { get; }
    }

    /// <summary>Finds other definitions by name, for definitions that refer to another's colours or rule sets.</summary>
    public interface IHighlightingDefinitionReferenceResolver
    {
        IHighlightingDefinition GetDefinition(string name);
    }

    /// <summary>The registry of highlighting definitions, by name. The program registers none: it
    /// only hands the manager on as the resolver when it loads its .xshd files.</summary>
    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        private static readonly HighlightingManager s_Instance = new HighlightingManager();

        public static HighlightingManager Instance
        {
            get { return s_Instance; }
        }

        /// <summary>The definition registered under this name: none is.</summary>
        public IHighlightingDefinition GetDefinition(string name)
        {
            return null;
        }
    }

    /// <summary>The definition built from an .xshd file.</summary>
    internal sealed class XmlHighlightingDefinition : IHighlightingDefinition
    {
        internal readonly Dictionary<string, HighlightingColor> Colors = new Dictionary<string, HighlightingColor>();
        internal readonly Dictionary<string, HighlightingRuleSet> RuleSets = new Dictionary<string, HighlightingRuleSet>();

        public XmlHighlightingDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public HighlightingRuleSet MainRuleSet { get; internal set; }

        public HighlightingRuleSet GetNamedRuleSet(string name)
        {
            HighlightingRuleSet ruleSet;
            if (string.IsNullOrEmpty(name))
                return MainRuleSet;
            return RuleSets.TryGetValue(name, out ruleSet) ? ruleSet : null;
        }

        public HighlightingColor GetNamedColor(string name)
        {
            HighlightingColor color;
            return name != null && Colors.TryGetValue(name, out color) ? color : null;
        }

        public IEnumerable<HighlightingColor> NamedHighlightingColors
        {
            get { return Colors.Values; }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A coloured part of a line; the offset is from the line's start. A null colour is the
    /// editor's own text colour.</summary>
    internal sealed class HighlightedSection
    {
        public int Offset;
        public int Length;
        public HighlightingColor Color;
    }

    /// <summary>Highlights the lines of a document with a definition. Which spans are open at the
    /// start of each line is remembered, and forgotten from the changed line on when the
    /// document changes.</summary>
    internal sealed class LineHighlighter
    {
        private static readonly HighlightingSpan[] s_NoSpans = new HighlightingSpan[0];

        private readonly TextDocument m_Document;
        private readonly IHighlightingDefinition m_Definition;
        // m_StartStates[i]: the spans open at the start of line i + 1, innermost last.
        private readonly List<HighlightingSpan[]> m_StartStates = new List<HighlightingSpan[]> { s_NoSpans };

        public LineHighlighter(TextDocument document, IHighlightingDefinition definition)
        {
            m_Document = document;
            m_Definition = definition;
            m_Document.Changed += OnDocumentChanged;
        }

        public void Detach()
        {
            m_Document.Changed -= OnDocumentChanged;
        }

        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            int line = m_Document.GetLineByOffset(Math.Min(e.Offset, m_Document.TextLength)).LineNumber;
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

        /// <summary>Highlights one line, starting with the given open spans; fills sections (when not
        /// null) so that they cover the whole line, and returns the spans still open at its end.</summary>
        private HighlightingSpan[] Run(string text, HighlightingSpan[] startState, List<HighlightedSection> sections)
        {
            List<HighlightingSpan> stack = new List<HighlightingSpan>(startState);
            int position = 0;
            while (true)
            {
                HighlightingSpan top = stack.Count > 0 ? stack[stack.Count - 1] : null;
                HighlightingRuleSet ruleSet = top != null ? top.RuleSet : m_Definition.MainRuleSet;

                // The earliest match wins; on a tie the open span's end goes first, then span starts,
                // then rules, each in the order the definition lists them.
                Match best = null;
                HighlightingSpan endOf = null, startOf = null;
                HighlightingRule rule = null;
                if (top != null && top.EndExpression != null)
                {
                    Match m = top.EndExpression.Match(text, position);
                    if (m.Success)
                    {
                        best = m;
                        endOf = top;
                    }
                }
                if (ruleSet != null)
                {
                    foreach (HighlightingSpan span in ruleSet.Spans)
                    {
                        Match m = span.StartExpression.Match(text, position);
                        if (m.Success && m.Length > 0 && (best == null || m.Index < best.Index))
                        {
                            best = m;
                            startOf = span;
                            endOf = null;
                        }
                    }
                    foreach (HighlightingRule r in ruleSet.Rules)
                    {
                        Match m = r.Regex.Match(text, position);
                        if (m.Success && m.Length > 0 && (best == null || m.Index < best.Index))
                        {
                            best = m;
                            rule = r;
                            startOf = null;
                            endOf = null;
                        }
                    }
                }

                if (best == null)
                {
                    Add(sections, position, text.Length - position, CurrentColor(stack));
                    break;
                }
                Add(sections, position, best.Index - position, CurrentColor(stack));
                if (endOf != null)
                {
                    Add(sections, best.Index, best.Length, endOf.EndColor ?? CurrentColor(stack));
                    stack.RemoveAt(stack.Count - 1);
                }
                else if (startOf != null)
                {
                    stack.Add(startOf);
                    Add(sections, best.Index, best.Length, startOf.StartColor ?? CurrentColor(stack));
                }
                else
                {
                    Add(sections, best.Index, best.Length, rule.Color ?? CurrentColor(stack));
                }
                // Only a span's end can match empty (a span that ends at the line's end); it closes
                // the span, so the loop still moves on.
                position = best.Index + best.Length;
            }
            return stack.Count == 0 ? s_NoSpans : stack.ToArray();
        }

        private static HighlightingColor CurrentColor(List<HighlightingSpan> stack)
        {
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                if (stack[i].SpanColor != null)
                    return stack[i].SpanColor;
            }
            return null;
        }

        private static void Add(List<HighlightedSection> sections, int offset, int length, HighlightingColor color)
        {
            if (sections == null || length <= 0)
                return;
            sections.Add(new HighlightedSection { Offset = offset, Length = length, Color = color });
        }
    }
}
