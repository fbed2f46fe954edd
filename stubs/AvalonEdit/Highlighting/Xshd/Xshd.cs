// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), not served by the package registry.
// Reads .xshd highlighting files into an XshdSyntaxDefinition and turns that into a highlighting
// definition, in the 2008 format (SyntaxDefinition with Color, RuleSet, Span, Keywords, Rule,
// Import).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>Anything found in a syntax definition or rule set.</summary>
    public abstract class XshdElement
    {
        public int LineNumber { get; set; }
    }

    /// <summary>A colour: named at the top of the file, or written inline on the element that uses it.</summary>
    public class XshdColor : XshdElement
    {
        public string Name { get; set; }
        /// <summary>Colour text as in the file ("Blue", "#FF8000", "SystemColors.GrayText").</summary>
        public string Foreground { get; set; }
        public string Background { get; set; }
        public FontWeight? FontWeight { get; set; }
        public FontStyle? FontStyle { get; set; }
    }

    /// <summary>Either a named colour ("Name" or "Definition/Name") or an inline one.</summary>
    public class XshdColorReference
    {
        public string ReferencedName { get; set; }
        public XshdColor InlineColor { get; set; }
    }

    public class XshdRuleSet : XshdElement
    {
        public XshdRuleSet()
        {
            Elements = new List<XshdElement>();
        }

        /// <summary>Null for the main rule set.</summary>
        public string Name { get; set; }
        public bool? IgnoreCase { get; set; }
        public IList<XshdElement> Elements { get; private set; }
    }

    public class XshdSpan : XshdElement
    {
        public string BeginRegex { get; set; }
        /// <summary>Null: the span ends at the end of its line.</summary>
        public string EndRegex { get; set; }
        /// <summary>False: the span also ends at the end of its line.</summary>
        public bool Multiline { get; set; }
        public XshdColorReference SpanColor { get; set; }
        public XshdColorReference BeginColor { get; set; }
        public XshdColorReference EndColor { get; set; }
        /// <summary>A rule set named "Name" or "Definition/Name" for inside the span.</summary>
        public string RuleSetName { get; set; }
        /// <summary>A rule set written inside the span.</summary>
        public XshdRuleSet InlineRuleSet { get; set; }
    }

    public class XshdKeywords : XshdElement
    {
        public XshdKeywords()
        {
            Words = new List<string>();
        }

        public XshdColorReference Color { get; set; }
        public IList<string> Words { get; private set; }
    }

    public class XshdRule : XshdElement
    {
        public string Regex { get; set; }
        public XshdColorReference Color { get; set; }
    }

    /// <summary>Brings the spans and rules of another rule set into this one.</summary>
    public class XshdImport : XshdElement
    {
        public string RuleSetName { get; set; }
    }

    public class XshdSyntaxDefinition
    {
        public XshdSyntaxDefinition()
        {
            Elements = new List<XshdElement>();
        }

        public string Name { get; set; }
        /// <summary>Named colours and rule sets, in file order.</summary>
        public IList<XshdElement> Elements { get; private set; }
    }

    /// <summary>A highlighting file that cannot be read or turned into a definition.</summary>
    public class HighlightingDefinitionInvalidException : Exception
    {
        public HighlightingDefinitionInvalidException(string message)
            : base(message)
        {
        }
    }

    public static class HighlightingLoader
    {
        /// <summary>Reads a syntax definition from an .xshd document.</summary>
        public static XshdSyntaxDefinition LoadXshd(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            XElement root = XDocument.Load(reader, LoadOptions.SetLineInfo).Root;
            if (root == null || root.Name.LocalName != "SyntaxDefinition")
                throw new HighlightingDefinitionInvalidException("The root element must be SyntaxDefinition.");
            XshdSyntaxDefinition definition = new XshdSyntaxDefinition();
            definition.Name = Attr(root, "name");
            ReadFormat2008(root, definition);
            return definition;
        }

        /// <summary>Reads an .xshd document straight into a highlighting definition.</summary>
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            return Load(LoadXshd(reader), resolver);
        }

        /// <summary>Builds the highlighting definition: colours by name, rule sets with their spans,
        /// keywords and rules as regular expressions. References of the form "Definition/Name"
        /// are looked up through the resolver.</summary>
        public static IHighlightingDefinition Load(XshdSyntaxDefinition syntaxDefinition, IHighlightingDefinitionReferenceResolver resolver)
        {
            if (syntaxDefinition == null)
                throw new ArgumentNullException("syntaxDefinition");
            return new Builder(syntaxDefinition, resolver).Build();
        }

        // ---------------------------------------------------------------- 2008 format

        private static void ReadFormat2008(XElement root, XshdSyntaxDefinition definition)
        {
            foreach (XElement element in root.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "Color":
                        XshdColor color = ReadInlineColor(element) ?? new XshdColor();
                        color.Name = Attr(element, "name");
                        definition.Elements.Add(color);
                        break;
                    case "RuleSet":
                        definition.Elements.Add(ReadRuleSet(element));
                        break;
                }
            }
        }

        private static XshdRuleSet ReadRuleSet(XElement element)
        {
            XshdRuleSet ruleSet = Positioned(new XshdRuleSet(), element);
            ruleSet.Name = Attr(element, "name");
            ruleSet.IgnoreCase = Bool(Attr(element, "ignoreCase"));
            foreach (XElement child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "Span":
                        ruleSet.Elements.Add(ReadSpan(child));
                        break;
                    case "Keywords":
                        XshdKeywords keywords = Positioned(new XshdKeywords(), child);
                        keywords.Color = ReadColorReference(child);
                        foreach (XElement word in child.Elements().Where(e => e.Name.LocalName == "Word"))
                            keywords.Words.Add(word.Value);
                        ruleSet.Elements.Add(keywords);
                        break;
                    case "Rule":
                        XshdRule rule = Positioned(new XshdRule(), child);
                        rule.Regex = child.Value.Trim();
                        rule.Color = ReadColorReference(child);
                        ruleSet.Elements.Add(rule);
                        break;
                    case "Import":
                        ruleSet.Elements.Add(Positioned(new XshdImport { RuleSetName = Attr(child, "ruleSet") }, child));
                        break;
                }
            }
            return ruleSet;
        }

        private static XshdSpan ReadSpan(XElement element)
        {
            XshdSpan span = Positioned(new XshdSpan(), element);
            span.BeginRegex = Attr(element, "begin");
            span.EndRegex = Attr(element, "end");
            span.Multiline = Bool(Attr(element, "multiline")) ?? false;
            span.SpanColor = ReadColorReference(element);
            span.RuleSetName = Attr(element, "ruleSet");
            XElement begin = Child(element, "Begin");
            if (begin != null)
            {
                span.BeginRegex = begin.Value;
                span.BeginColor = ReadColorReference(begin);
            }
            XElement end = Child(element, "End");
            if (end != null)
            {
                span.EndRegex = end.Value;
                span.EndColor = ReadColorReference(end);
            }
            XElement inner = Child(element, "RuleSet");
            if (inner != null)
                span.InlineRuleSet = ReadRuleSet(inner);
            return span;
        }

        private static XshdColorReference ReadColorReference(XElement element)
        {
            string name = Attr(element, "color");
            if (name != null)
                return new XshdColorReference { ReferencedName = name };
            XshdColor inline = ReadInlineColor(element);
            return inline != null ? new XshdColorReference { InlineColor = inline } : null;
        }

        private static XshdColor ReadInlineColor(XElement element)
        {
            string foreground = Attr(element, "foreground");
            string background = Attr(element, "background");
            string weight = Attr(element, "fontWeight");
            string style = Attr(element, "fontStyle");
            if (foreground == null && background == null && weight == null && style == null)
                return null;
            XshdColor color = Positioned(new XshdColor(), element);
            color.Foreground = foreground;
            color.Background = background;
            if (weight != null)
                color.FontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(weight);
            if (style != null)
                color.FontStyle = (FontStyle)new FontStyleConverter().ConvertFromInvariantString(style);
            return color;
        }

        // ---------------------------------------------------------------- XML helpers

        private static string Attr(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? attribute.Value : null;
        }

        private static XElement Child(XElement element, string localName)
        {
            return element.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        private static bool? Bool(string text)
        {
            if (text == null)
                return null;
            return string.Equals(text.Trim(), "true", StringComparison.OrdinalIgnoreCase);
        }

        private static T Positioned<T>(T item, XElement element) where T : XshdElement
        {
            IXmlLineInfo info = element;
            if (info.HasLineInfo())
            {
                item.LineNumber = info.LineNumber;
            }
            return item;
        }

        // ---------------------------------------------------------------- definition builder

        private sealed class Builder
        {
            private readonly XshdSyntaxDefinition m_Xshd;
            private readonly IHighlightingDefinitionReferenceResolver m_Resolver;
            private readonly XmlHighlightingDefinition m_Definition;
            private readonly Dictionary<XshdRuleSet, HighlightingRuleSet> m_Converted = new Dictionary<XshdRuleSet, HighlightingRuleSet>();
            private readonly HashSet<XshdRuleSet> m_Filled = new HashSet<XshdRuleSet>();
            private readonly Dictionary<string, XshdRuleSet> m_NamedXshd = new Dictionary<string, XshdRuleSet>();

            public Builder(XshdSyntaxDefinition xshd, IHighlightingDefinitionReferenceResolver resolver)
            {
                m_Xshd = xshd;
                m_Resolver = resolver;
                m_Definition = new XmlHighlightingDefinition(xshd.Name);
            }

            public IHighlightingDefinition Build()
            {
                foreach (XshdColor color in m_Xshd.Elements.OfType<XshdColor>())
                {
                    if (color.Name != null)
                        m_Definition.Colors[color.Name] = Convert(color);
                }
                foreach (XshdRuleSet ruleSet in m_Xshd.Elements.OfType<XshdRuleSet>())
                {
                    HighlightingRuleSet converted = Declare(ruleSet);
                    if (ruleSet.Name == null)
                    {
                        if (m_Definition.MainRuleSet == null)
                            m_Definition.MainRuleSet = converted;
                    }
                    else
                    {
                        m_NamedXshd[ruleSet.Name] = ruleSet;
                        m_Definition.RuleSets[ruleSet.Name] = converted;
                    }
                }
                if (m_Definition.MainRuleSet == null)
                    throw new HighlightingDefinitionInvalidException("The definition has no main rule set (a RuleSet without a name).");
                foreach (XshdRuleSet ruleSet in m_Xshd.Elements.OfType<XshdRuleSet>())
                    Fill(ruleSet);
                return m_Definition;
            }

            private HighlightingRuleSet Declare(XshdRuleSet ruleSet)
            {
                HighlightingRuleSet converted;
                if (!m_Converted.TryGetValue(ruleSet, out converted))
                {
                    converted = new HighlightingRuleSet { Name = ruleSet.Name };
                    m_Converted.Add(ruleSet, converted);
                }
                return converted;
            }

            private HighlightingRuleSet Fill(XshdRuleSet ruleSet)
            {
                HighlightingRuleSet target = Declare(ruleSet);
                if (!m_Filled.Add(ruleSet))
                    return target;
                RegexOptions options = RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture;
                if (ruleSet.IgnoreCase == true)
                    options |= RegexOptions.IgnoreCase;
                foreach (XshdElement element in ruleSet.Elements)
                {
                    XshdSpan span = element as XshdSpan;
                    XshdKeywords keywords = element as XshdKeywords;
                    XshdRule rule = element as XshdRule;
                    XshdImport import = element as XshdImport;
                    if (span != null)
                    {
                        target.Spans.Add(ConvertSpan(span, options));
                    }
                    else if (keywords != null && keywords.Words.Count > 0)
                    {
                        target.Rules.Add(new HighlightingRule { Regex = KeywordsRegex(keywords.Words, options), Color = Resolve(keywords.Color, element) });
                    }
                    else if (rule != null)
                    {
                        target.Rules.Add(new HighlightingRule { Regex = MakeRegex(rule.Regex, options, element), Color = Resolve(rule.Color, element) });
                    }
                    else if (import != null)
                    {
                        HighlightingRuleSet imported = ResolveRuleSet(import.RuleSetName, element);
                        if (imported != null)
                        {
                            foreach (HighlightingSpan s in imported.Spans.ToList())
                                target.Spans.Add(s);
                            foreach (HighlightingRule r in imported.Rules.ToList())
                                target.Rules.Add(r);
                        }
                    }
                }
                return target;
            }

            private HighlightingSpan ConvertSpan(XshdSpan span, RegexOptions options)
            {
                if (string.IsNullOrEmpty(span.BeginRegex))
                    throw new HighlightingDefinitionInvalidException("Span without a begin expression" + Where(span));
                // A span ends at its end match, or, unless it is multi-line, at the end of its line.
                string end = span.EndRegex;
                if (!span.Multiline)
                    end = string.IsNullOrEmpty(end) ? "$" : "(?:" + end + ")|$";
                HighlightingRuleSet inner = null;
                if (span.InlineRuleSet != null)
                    inner = Fill(span.InlineRuleSet);
                else if (span.RuleSetName != null)
                    inner = ResolveRuleSet(span.RuleSetName, span);
                return new HighlightingSpan
                {
                    StartExpression = MakeRegex(span.BeginRegex, options, span),
                    EndExpression = string.IsNullOrEmpty(end) ? null : MakeRegex(end, options, span),
                    RuleSet = inner,
                    SpanColor = Resolve(span.SpanColor, span),
                    StartColor = Resolve(span.BeginColor, span),
                    EndColor = Resolve(span.EndColor, span)
                };
            }

            private HighlightingRuleSet ResolveRuleSet(string reference, XshdElement where)
            {
                if (string.IsNullOrEmpty(reference))
                    return null;
                int slash = reference.LastIndexOf('/');
                if (slash >= 0)
                {
                    IHighlightingDefinition other = m_Resolver != null ? m_Resolver.GetDefinition(reference.Substring(0, slash)) : null;
                    if (other == null)
                        throw new HighlightingDefinitionInvalidException("Unknown definition in \"" + reference + "\"" + Where(where));
                    return other.GetNamedRuleSet(reference.Substring(slash + 1));
                }
                XshdRuleSet local;
                if (!m_NamedXshd.TryGetValue(reference, out local))
                    throw new HighlightingDefinitionInvalidException("Unknown rule set \"" + reference + "\"" + Where(where));
                return Fill(local);
            }

            private HighlightingColor Resolve(XshdColorReference reference, XshdElement where)
            {
                if (reference == null)
                    return null;
                if (reference.InlineColor != null)
                    return Convert(reference.InlineColor);
                string name = reference.ReferencedName;
                int slash = name.LastIndexOf('/');
                if (slash >= 0)
                {
                    IHighlightingDefinition other = m_Resolver != null ? m_Resolver.GetDefinition(name.Substring(0, slash)) : null;
                    if (other == null)
                        throw new HighlightingDefinitionInvalidException("Unknown definition in \"" + name + "\"" + Where(where));
                    return other.GetNamedColor(name.Substring(slash + 1));
                }
                HighlightingColor color = m_Definition.GetNamedColor(name);
                if (color == null)
                    throw new HighlightingDefinitionInvalidException("Unknown colour \"" + name + "\"" + Where(where));
                return color;
            }

            private static HighlightingColor Convert(XshdColor color)
            {
                return new HighlightingColor
                {
                    Name = color.Name,
                    Foreground = ParseBrush(color.Foreground),
                    Background = ParseBrush(color.Background),
                    FontWeight = color.FontWeight,
                    FontStyle = color.FontStyle
                };
            }

            private static Brush ParseBrush(string text)
            {
                if (string.IsNullOrWhiteSpace(text))
                    return null;
                text = text.Trim();
                Brush brush = null;
                if (text.StartsWith("SystemColors.", StringComparison.Ordinal))
                {
                    // "SystemColors.GrayText" names the brush property SystemColors.GrayTextBrush.
                    System.Reflection.PropertyInfo property = typeof(SystemColors).GetProperty(text.Substring("SystemColors.".Length) + "Brush");
                    if (property != null)
                        brush = property.GetValue(null, null) as Brush;
                }
                else
                {
                    try
                    {
                        brush = new BrushConverter().ConvertFromInvariantString(text) as Brush;
                    }
                    catch (FormatException)
                    {
                    }
                    catch (NotSupportedException)
                    {
                    }
                }
                if (brush != null && brush.CanFreeze)
                    brush.Freeze();
                return brush;
            }

            private static Regex KeywordsRegex(IList<string> words, RegexOptions options)
            {
                // Longest first, so that "float3" is tried before "float"; a word edge is required
                // only on a side where the keyword itself starts or ends with a word character.
                StringBuilder pattern = new StringBuilder();
                foreach (string word in words.Where(w => !string.IsNullOrEmpty(w)).Distinct().OrderByDescending(w => w.Length))
                {
                    if (pattern.Length > 0)
                        pattern.Append('|');
                    if (IsWordChar(word[0]))
                        pattern.Append(@"\b");
                    pattern.Append(Regex.Escape(word));
                    if (IsWordChar(word[word.Length - 1]))
                        pattern.Append(@"\b");
                }
                return new Regex("(?:" + pattern + ")", options);
            }

            private static bool IsWordChar(char c)
            {
                return char.IsLetterOrDigit(c) || c == '_';
            }

            private static Regex MakeRegex(string pattern, RegexOptions options, XshdElement where)
            {
                try
                {
                    return new Regex(pattern, options);
                }
                catch (ArgumentException ex)
                {
                    throw new HighlightingDefinitionInvalidException("Invalid regular expression \"" + pattern + "\"" + Where(where) + ": " + ex.Message);
                }
            }

            private static string Where(XshdElement element)
            {
                return element != null && element.LineNumber > 0
                    ? " (line " + element.LineNumber.ToString(CultureInfo.InvariantCulture) + ")"
                    : "";
            }
        }
    }
}
