/*
 * Rewrites the script expression blocks of every .pkfx file under a base folder so that
 * parametric-coordinate calls use their new names. OnProcess walks the folder and passes each file
 * to UpdateFile_HBOVersioned from the base class. UpgradeFileTxt_HBO is the override that changes
 * the text. It copies the text outside each script block unchanged and applies three regex
 * replacements inside each block. The regexes are built on the first call and kept in fields, so
 * later files reuse them.
 */
namespace HHTools
{
    public class ConversionAction_33780 : ConversionAction
    {
        // --------------------------------------------------
        // ConversionAction interface

        public ConversionAction_33780 () : base(1, 12, 0, 33780, true) { }

        public override string  Description()
        {
            return "    Shapes : ParametricCoords naming changes :\n"
                 + "    - Renamed all 'ParametricCoords' functions to the shorter 'PCoords' acronym.\n"
                 + "    - Moved all 'buildPCoords*' functions to 'shape' namespace :\n"
                 + "    - Replaced 'MyShapeSampler.buildPCoords*()' by 'shape.buildPCoords*()'"
                 ;
        }

        public override bool OnProcess(string basePath, string projectUserPath, Utils.IOutputLogger logger)
        {
            // A null or empty base path fails at once, before any file is enumerated.
            if (basePath == null || basePath.Length == 0)
                return false;

            try
            {
                bool bSuccess = true;
                foreach (string fullPath in System.IO.Directory.EnumerateFiles(basePath, "*.pkfx", System.IO.SearchOption.AllDirectories))
                {
                    string filePath = fullPath.Replace("\\", "/");
                    // The &= keeps the loop going after a failed file, but a single failure makes
                    // the overall result false.
                    bSuccess &= UpdateFile_HBOVersioned(filePath, logger);
                }
                return bSuccess;
            }
            catch (System.Exception ex)
            {
                // An exception from enumeration or from a file update ends the whole scan, is
                // reported, and falls through to return false.
                NotifyException(ex, logger);
            }
            return false;
        }

        /// <summary>
        /// These fields are null until the first UpgradeFileTxt_HBO call and are then reused for
        /// every later file this instance processes.
        /// </summary>
        private System.Text.RegularExpressions.Regex _RxScript;
        private System.Text.RegularExpressions.Regex _RxBuildPCoords;
        private System.Text.RegularExpressions.Regex _RxSamplePCoords;
        private System.Text.RegularExpressions.Regex _RxProjectPCoords;

        protected override string   UpgradeFileTxt_HBO(string filePath, string fileTxt, Utils.IOutputLogger logger)
        {
            if (_RxScript == null)
            {
                // Multiline lets ^ match at each line start, and Singleline lets the lazy .*?
                // cross newlines. A block therefore runs from a line beginning with
                // CCompilerSyntaxNodeExpression to the first double quote followed by optional
                // whitespace and a semicolon, or to the end of the text.
                _RxScript = new System.Text.RegularExpressions.Regex(@"^CCompilerSyntaxNodeExpression\s?\S+\s*{.*?(\" + "\"" + @"\s*;|\Z)",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                    System.Text.RegularExpressions.RegexOptions.Singleline);
            }

            if (_RxBuildPCoords == null)
            {
                // The receiver identifier and the dot are both consumed, so "MyShapeSampler .
                // buildParametricCoordsX(" becomes "shape.buildPCoordsX(". A call with no receiver
                // also gets "shape." in front.
                _RxBuildPCoords = new System.Text.RegularExpressions.Regex(@"(\w*)\s*\.\s*buildParametricCoords",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled);
            }

            if (_RxSamplePCoords == null)
            {
                // The leading \s* is part of the match, so "s . sampleParametricCoords" collapses
                // to "s.samplePCoords".
                _RxSamplePCoords = new System.Text.RegularExpressions.Regex(@"\s*\.\s*sampleParametricCoords",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled);
            }

            if (_RxProjectPCoords == null)
            {
                _RxProjectPCoords = new System.Text.RegularExpressions.Regex(@"\s*\.\s*projectParametricCoords",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled);
            }

            // find scripts
            string dst = "";
            // dstId is the offset in fileTxt up to which text has already been appended to dst.
            int dstId = 0;
            System.Text.RegularExpressions.MatchCollection matches = _RxScript.Matches(fileTxt);
            foreach (System.Text.RegularExpressions.Match m in matches)
            {
                // copy previous content
                dst     += fileTxt.Substring(dstId, m.Index - dstId);
                // dstId now points at the block start, and the whole block is appended in
                // rewritten form just below.
                dstId    = m.Index;

                // fix script content
                string dstScript    = _RxBuildPCoords.Replace(m.Value, "shape.buildPCoords");
                dstScript           = _RxSamplePCoords.Replace(dstScript, ".samplePCoords");
                dstScript           = _RxProjectPCoords.Replace(dstScript, ".projectPCoords");
                dst                += dstScript;
                // The advance uses the original match length, not the rewritten one, because dstId
                // indexes fileTxt.
                dstId              += m.Value.Length;
            }

            // copy remaining part
            dst += fileTxt.Substring(dstId, fileTxt.Length - dstId);
            return dst;
        }
    }
}
