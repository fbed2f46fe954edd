/*
 * Upgrades CShapeDescriptor blocks in every .pkfx file under a base folder. It removes their
 * CutPlane property lines, and for complex ellipsoids it adds "Hemisphere = true;" when the last
 * CutPlane value was at most 0.5. OnProcess passes each file to the base class
 * UpdateFile_HBOVersioned. UpgradeFileTxt_HBO rebuilds the text one shape block at a time, copying
 * everything between blocks unchanged. The two regexes are created on the first call and reused.
 */
namespace HHTools
{
    public class ConversionAction_33844 : ConversionAction
    {
        // --------------------------------------------------
        // ConversionAction interface

        public ConversionAction_33844 () : base(1, 12, 0, 33844, true) { }

        public override string Description()
        {
            return "    Shape complex ellipsoid : Removed 'CutPlane' property, replaced by 'Hemisphere' checkbox.";
        }

        public override bool OnProcess(string basePath, string projectUserPath, Utils.IOutputLogger logger)
        {
            // An empty or null base path is treated as a failure.
            if (basePath == null || basePath.Length == 0)
                return false;

            try
            {
                bool bSuccess = true;
                foreach (string fullPath in System.IO.Directory.EnumerateFiles(basePath, "*.pkfx", System.IO.SearchOption.AllDirectories))
                {
                    string filePath = fullPath.Replace("\\", "/");
                    // One failed file makes the result false without stopping the remaining files.
                    bSuccess &= UpdateFile_HBOVersioned(filePath, logger);
                }
                return bSuccess;
            }
            catch (System.Exception ex)
            {
                NotifyException(ex, logger);
            }
            return false;
        }


        // --------------------------------------------------
        // Class interface

        private System.Text.RegularExpressions.Regex _RxShape;
        private System.Text.RegularExpressions.Regex _RxCutPlane;

        /// <summary>
        /// Returns the value of the last match's "value" group, or defaultValue when nothing
        /// matches. float.Parse uses the invariant culture and throws on text it cannot parse.
        /// </summary>
        float _GetLastMatchFloat(System.Text.RegularExpressions.Regex rx, string str, float defaultValue)
        {
            System.Text.RegularExpressions.MatchCollection matchesBegin = rx.Matches(str);
            foreach (System.Text.RegularExpressions.Match match in matchesBegin)
            {
                string mStr = match.Groups["value"].ToString();
                defaultValue = float.Parse(mStr, System.Globalization.CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }

        /// <summary>
        /// Same walk as the float version, but bool.Parse accepts only "true" or "false" in any
        /// letter case, with optional surrounding whitespace. Any other text throws.
        /// </summary>
        bool _GetLastMatchBool(System.Text.RegularExpressions.Regex rx, string str, bool defaultValue)
        {
            System.Text.RegularExpressions.MatchCollection matchesBegin = rx.Matches(str);
            foreach (System.Text.RegularExpressions.Match match in matchesBegin)
            {
                string mStr = match.Groups["value"].ToString();
                defaultValue = bool.Parse(mStr);
            }
            return defaultValue;
        }

        protected override string   UpgradeFileTxt_HBO(string filePath, string fileTxt, Utils.IOutputLogger logger)
        {
            if (_RxShape == null)
            {
                // The lazy body stops at the first "}" whose next character is not ';'. A nested
                // "};" therefore does not end the shape. That following character, usually a line
                // break, is captured as endchar and is part of m.Value.
                _RxShape = new System.Text.RegularExpressions.Regex(@"^CShapeDescriptor\s?\S+\s*{.*?}(?<endchar>[^;])",
                                                                 System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                 System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                 System.Text.RegularExpressions.RegexOptions.Singleline);
            }

            if (_RxCutPlane == null)
            {
                // The match covers the whole property line, including leading indentation and the
                // line break. Removing it leaves no blank line behind. The value is any non-space
                // text up to the semicolon.
                _RxCutPlane = new System.Text.RegularExpressions.Regex(@"^\s*CutPlane\s*=\s*(?<value>\S+);\s*(\n|\r\n)", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Compiled);
            }


            // find shapes
            string dst = "";
            int dstId = 0;
            System.Text.RegularExpressions.MatchCollection matches = _RxShape.Matches(fileTxt);
            foreach (System.Text.RegularExpressions.Match m in matches)
            {
                // copy previous content
                dst += fileTxt.Substring(dstId, m.Index - dstId);
                dstId = m.Index;

                // fix script content
                string srcShape = m.Value;
                // When several CutPlane lines exist, the last one wins. With none, 1.0 is used,
                // which never produces a hemisphere.
                float cutPlane = _GetLastMatchFloat(_RxCutPlane, srcShape, 1.0f);

                // Every CutPlane line in the block is removed, whatever the shape type.
                string dstShape = _RxCutPlane.Replace(srcShape, "");

                dst += dstShape;
                dstId += m.Value.Length;

                if (dstShape.Contains("ShapeType = COMPLEX_ELLIPSOID;"))
                {
                    // dst currently ends with the block's closing "}" and its endchar. Dropping
                    // these two characters reopens the block so that a property can be added
                    // before a new "}".
                    dst = dst.Substring(0, dst.Length - 2);
                    // For example, CutPlane = 0.5 or 0.25 adds Hemisphere = true, while 0.75 or a
                    // missing CutPlane adds nothing.
                    if (cutPlane <= 0.5f)
                        dst += "\tHemisphere = true;\n";
                    dst += "}";

                    // This restores the character that followed the closing brace, which was cut
                    // off along with it.
                    dst += m.Groups["endchar"].Value;
                }
            }

            // copy remaining part
            dst += fileTxt.Substring(dstId, fileTxt.Length - dstId);
            return dst;
        }
    }
}
