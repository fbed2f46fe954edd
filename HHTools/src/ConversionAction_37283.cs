/*
 * Renames the LoopDelay property to Duration inside every CNEdEditorParticle_Data block of the
 * .pkfx files under a base folder. OnProcess passes each file to the base class
 * UpdateFile_HBOVersioned. UpgradeFileTxt_HBO rebuilds the text, copying everything outside editor
 * blocks unchanged.
 */
namespace HHTools
{
    public class ConversionAction_37283 : ConversionAction
    {
        public ConversionAction_37283 () : base(1, 12, 0, 37283, false) { }

        public override string Description()
        {
            return "    Effect editor : Renamed some properties for new 'SceneSettings' section";
        }

        public override bool OnProcess(string basePath, string projectUserPath, Utils.IOutputLogger logger)
        {
            // A null or empty base path fails before any file is touched.
            if (basePath == null || basePath.Length == 0)
                return false;

            try
            {
                bool bSuccess = true;
                foreach (string fullPath in System.IO.Directory.EnumerateFiles(basePath, "*.pkfx", System.IO.SearchOption.AllDirectories))
                {
                    string filePath = fullPath.Replace("\\", "/");
                    // A failed file makes the result false, but the remaining files are still
                    // processed.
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

        private System.Text.RegularExpressions.Regex _RxEditor;

        protected override string   UpgradeFileTxt_HBO(string filePath, string fileTxt, Utils.IOutputLogger logger)
        {
            if (_RxEditor == null)
            {
                // As in the shape actions, a block ends at the first "}" not followed by ';'. The
                // character after the brace stays in m.Value and is copied back with the block.
                _RxEditor = new System.Text.RegularExpressions.Regex(@"^CNEdEditorParticle_Data\s?\S+\s*{.*?}(?<endchar>[^;])",
                                                                 System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                 System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                 System.Text.RegularExpressions.RegexOptions.Singleline);
            }


            // find editor data
            string dst = "";
            int dstId = 0;
            System.Text.RegularExpressions.MatchCollection matches = _RxEditor.Matches(fileTxt);
            foreach (System.Text.RegularExpressions.Match m in matches)
            {
                // copy previous content
                dst += fileTxt.Substring(dstId, m.Index - dstId);
                dstId = m.Index;

                // fix editor content
                string src = m.Value;
                string dstValue = src;
                // This is a plain substring replacement across the whole block, so any text
                // containing LoopDelay changes too, for example "LoopDelayMax" becomes
                // "DurationMax".
                dstValue = dstValue.Replace("LoopDelay", "Duration");
                dst += dstValue;
                // The advance uses the original block length, because dstId indexes fileTxt.
                dstId += m.Value.Length;
            }

            // copy remaining part
            dst += fileTxt.Substring(dstId, fileTxt.Length - dstId);
            return dst;
        }
    }
}
