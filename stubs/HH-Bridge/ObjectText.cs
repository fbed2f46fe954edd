// Stand-in for the native engine bridge: reads and writes the text of object files, a header
// "Version = a.b.c.d;" then blocks "Type Name { Field = value; }". Values are kept as their text;
// ObjectStore turns them into field values.
using System.Collections.Generic;
using System.Text;

namespace HHBridge
{
    public class ObjectText
    {
        public class Block
        {
            public string Type;
            public string Name;
            public List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
        }

        public string Version;
        public List<Block> Blocks = new List<Block>();

        public static ObjectText Parse(string text)
        {
            ObjectText t = new ObjectText();
            int i = 0;
            while (true)
            {
                string word = Word(text, ref i);
                if (word == null)
                    return t;
                if (word == "Version" && Skip(text, ref i) && text[i] == '=')
                {
                    i++;
                    t.Version = Value(text, ref i);
                    continue;
                }
                Block b = new Block { Type = word, Name = Word(text, ref i) };
                if (b.Name == null || !Skip(text, ref i) || text[i] != '{')
                    throw new System.FormatException("'{' expected after \"" + word + "\" at " + i);
                i++;
                while (Skip(text, ref i) && text[i] != '}')
                {
                    string field = Word(text, ref i);
                    if (!Skip(text, ref i) || text[i] != '=')
                        throw new System.FormatException("'=' expected after \"" + field + "\" at " + i);
                    i++;
                    b.Fields.Add(new KeyValuePair<string, string>(field, Value(text, ref i)));
                }
                if (i >= text.Length)
                    throw new System.FormatException("'}' expected at the end of \"" + b.Name + "\"");
                i++;
                t.Blocks.Add(b);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (Version != null)
                sb.Append("Version = ").Append(Version).Append(";\n");
            foreach (Block b in Blocks)
                sb.Append(ToString(b));
            return sb.ToString();
        }

        public static string ToString(Block b)
        {
            StringBuilder sb = new StringBuilder("\n" + b.Type + "\t" + b.Name + "\n{\n");
            foreach (var f in b.Fields)
                sb.Append('\t').Append(f.Key).Append(" = ").Append(f.Value).Append(";\n");
            return sb.Append("}\n").ToString();
        }

        /// <summary>
        /// The items of a list value "{ a, b, }", each trimmed; commas inside quotes or brackets
        /// don't split.
        /// </summary>
        public static List<string> Items(string list)
        {
            List<string> items = new List<string>();
            int start = 1, end;
            while ((end = Find(list, start, list.Length - 1, ',')) >= 0)
            {
                items.Add(list.Substring(start, end - start).Trim());
                start = end + 1;
            }
            string last = list.Substring(start, list.Length - 1 - start).Trim();
            if (last.Length > 0)
                items.Add(last);
            return items;
        }

        public static string List(IEnumerable<string> items)
        {
            StringBuilder sb = new StringBuilder("{\n");
            foreach (string it in items)
                sb.Append("\t\t").Append(it).Append(",\n");
            return sb.Append("\t}").ToString();
        }

        public static string Quote(string s)
        {
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public static string Unquote(string s)
        {
            return s.Substring(1, s.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
        }

        /// <summary>Skips blanks and // comments; false at the end of the text.</summary>
        static bool Skip(string text, ref int i)
        {
            while (i < text.Length)
            {
                if (char.IsWhiteSpace(text[i]))
                    i++;
                else if (text[i] == '/' && i + 1 < text.Length && text[i + 1] == '/')
                    while (i < text.Length && text[i] != '\n') i++;
                else
                    return true;
            }
            return false;
        }

        static string Word(string text, ref int i)
        {
            if (!Skip(text, ref i))
                return null;
            int start = i;
            while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '=' && text[i] != '{' && text[i] != '}')
                i++;
            return text.Substring(start, i - start);
        }

        /// <summary>The text up to the ';' that ends the value, outside quotes and brackets.</summary>
        static string Value(string text, ref int i)
        {
            int start = i;
            i = Find(text, start, text.Length, ';');
            if (i < 0)
                throw new System.FormatException("';' expected after the value at " + start);
            return text.Substring(start, i++ - start).Trim();
        }

        /// <summary>
        /// The index of the first 'stop' in [from, end) that is outside quotes and brackets, or -1.
        /// </summary>
        static int Find(string text, int from, int end, char stop)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = from; i < end; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '\\') i++;
                    else if (c == '"') quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == '{' || c == '(') depth++;
                else if (c == '}' || c == ')') depth--;
                else if (c == stop && depth == 0)
                    return i;
            }
            return -1;
        }
    }
}
