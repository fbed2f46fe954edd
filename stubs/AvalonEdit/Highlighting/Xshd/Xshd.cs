// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), not served by the package registry.
// Reads the editor's .xshd highlighting files (2008 format: SyntaxDefinition with named Color
// elements and one RuleSet of Span, Keywords and Rule elements) and turns them into a
// highlighting definition.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>A syntax definition as read from an .xshd file.</summary>
    public class XshdSyntaxDefinition
    {
        internal XElement Root;
    }

    public static class HighlightingLoader
    {
        /// <summary>Reads a syntax definition from an .xshd document.</summary>
        public static XshdSyntaxDefinition LoadXshd(XmlReader reader)
        {
            return new XshdSyntaxDefinition { Root = XDocument.Load(reader).Root };
        }

        /// <summary>
        /// Builds the highlighting definition. Each Color is a colour by name (foreground and
        /// fontWeight). In the RuleSet, each element colours what it matches with the colour its
        /// color attribute names: a Span from its begin expression to its end expression (also to
        /// the line's end unless multiline is true), Keywords any of its whole words, a Rule its
        /// regular expression. The files refer to no other definition, so the resolver is not asked.
        /// </summary>
        public static IHighlightingDefinition Load(XshdSyntaxDefinition syntaxDefinition, IHighlightingDefinitionReferenceResolver resolver)
        {
            XElement root = syntaxDefinition.Root;
            XNamespace ns = root.Name.Namespace;
            Dictionary<string, HighlightingColor> colors = new Dictionary<string, HighlightingColor>();
            foreach (XElement color in root.Elements(ns + "Color"))
            {
                string weight = (string)color.Attribute("fontWeight");
                colors[(string)color.Attribute("name")] = new HighlightingColor
                {
                    Foreground = (Brush)new BrushConverter().ConvertFromInvariantString((string)color.Attribute("foreground")),
                    FontWeight = weight == null ? (FontWeight?)null : (FontWeight)new FontWeightConverter().ConvertFromInvariantString(weight)
                };
            }

            XmlHighlightingDefinition definition = new XmlHighlightingDefinition();
            foreach (XElement element in root.Element(ns + "RuleSet").Elements())
            {
                HighlightingColor color = colors[(string)element.Attribute("color")];
                switch (element.Name.LocalName)
                {
                    case "Span":
                        string end = (string)element.Attribute("end");
                        if ((string)element.Attribute("multiline") != "true")
                            end = end == null ? "$" : "(?:" + end + ")|$";
                        definition.Spans.Add(new HighlightingSpan
                        {
                            StartExpression = new Regex((string)element.Attribute("begin")),
                            EndExpression = new Regex(end),
                            Color = color
                        });
                        break;
                    case "Keywords":
                        IEnumerable<string> words = element.Elements(ns + "Word").Select(w => Regex.Escape(w.Value));
                        definition.Rules.Add(new HighlightingRule { Regex = new Regex(@"\b(?:" + string.Join("|", words) + @")\b"), Color = color });
                        break;
                    case "Rule":
                        definition.Rules.Add(new HighlightingRule { Regex = new Regex(element.Value.Trim()), Color = color });
                        break;
                }
            }
            return definition;
        }
    }
}
