/*
 * Removes every "Sampler = ...;" property line from CParticleSamplerShape blocks in all .pkfx
 * files under a base folder. OnProcess hands each file to the base class UpdateFile_HBOVersioned,
 * and UpgradeFileTxt_HBO performs the text change. The text outside shape blocks is copied
 * unchanged, and the two regexes are built once and reused.
 */
namespace HHTools
{
    public class ConversionAction_33875 : ConversionAction
    {
        // --------------------------------------------------
        // ConversionAction interface

        public ConversionAction_33875 () : base(1, 12, 0, 33875, true) { }

        public override string Description()
        {
            return "    Shapes : Removed property 'Sampler = Random|Regular', was unused, ignored by the runtime.";
        }

        public override bool OnProcess(string basePath, string projectUserPath, Utils.IOutputLogger logger)
        {
            if (basePath == null || basePath.Length == 0)
                return false;

            try
            {
                bool bSuccess = true;
                foreach (string fullPath in System.IO.Directory.EnumerateFiles(basePath, "*.pkfx", System.IO.SearchOption.AllDirectories))
                {
                    string filePath = fullPath.Replace("\\", "/");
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
        private System.Text.RegularExpressions.Regex _RxSampler;

        /// <summary>
        /// This returns the "value" group of the last match, or defaultValue when nothing matches.
        /// float.Parse here uses the current culture, so the accepted decimal separator depends on
        /// the machine settings.
        /// </summary>
        float _GetLastMatchFloat(System.Text.RegularExpressions.Regex rx, string str, float defaultValue)
        {
            System.Text.RegularExpressions.MatchCollection matchesBegin = rx.Matches(str);
            foreach (System.Text.RegularExpressions.Match match in matchesBegin)
            {
                string mStr = match.Groups["value"].ToString();
                defaultValue = float.Parse(mStr);
            }
            return defaultValue;
        }

        /// <summary>
        /// Like the float version, the last match wins. bool.Parse throws on anything other than
        /// true or false in any letter case.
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
                // A shape block ends at the first "}" that is not followed by ';'. The following
                // character is kept inside m.Value, so it is copied back with the block.
                _RxShape = new System.Text.RegularExpressions.Regex(@"^CParticleSamplerShape\s?\S+\s*{.*?}(?<endchar>[^;])",
                                                                 System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                 System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                 System.Text.RegularExpressions.RegexOptions.Singleline);
            }

            if (_RxSampler == null)
                _RxSampler = new System.Text.RegularExpressions.Regex(@"^\s*Sampler\s*=\s*(?<value>\S+);\s*(\n|\r\n)",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled);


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
                // All Sampler lines in the block are removed, whatever their value, Random or
                // Regular.
                string dstShape = _RxSampler.Replace(srcShape, "");
                dst += dstShape;
                // The advance uses the original block length, because dstId indexes fileTxt rather
                // than dst.
                dstId += m.Value.Length;
            }

            // copy remaining part
            dst += fileTxt.Substring(dstId, fileTxt.Length - dstId);
            return dst;
        }
    }
}
