/*
 * Renames blackbody( calls to blackbody_old( inside script expression node blocks of every .pkfx
 * file under a folder. OnProcess walks the files recursively, switches to forward slashes and
 * hands each to UpdateFile_HBOVersioned; UpgradeFileTxt_HBO is the override that rewrites the
 * text. The two regexes are built on first use and kept in fields for later files.
 */
using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using HHTools.Utils;
using HHTools.Resources;

namespace HHTools
{
    /// <summary>
    /// Renames blackbody( calls in script expression nodes to blackbody_old( in .pkfx files.
    /// </summary>
    public class ConversionAction_29540 : ConversionAction
    {
        public ConversionAction_29540()
            : base(1, 10, 0, 29540, true)
        { }

        public override string Description()
        {
            return "    Scripts : Renamed 'blackbody()' function to 'blackbody_old()'\n    added new 'blackbody()' function that returns normalized RGB values.";
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            // An empty or null folder fails the action before any file is touched.
            if (basePath == null || basePath.Length == 0)
                return false;

            try
            {
                bool bRet = true;
                foreach (string sFile in Directory.EnumerateFiles(basePath, "*.pkfx", SearchOption.AllDirectories))
                {
                    string sFileConv = sFile.Replace("\\", "/");
                    // A failing file does not stop the loop; the result is false if any file
                    // failed.
                    bRet &= UpdateFile_HBOVersioned(sFileConv, logger);
                }
                return bRet;
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
            }

            return false;
        }

        Regex _RxScript = null;
        Regex _RxBlackbody = null;

        protected override String UpgradeFileTxt_HBO(string filePath, string fileTxt, IOutputLogger logger)
        {
            // Speed test
            if (!fileTxt.Contains("blackbody"))
                return fileTxt;

            // Scripts
            if (_RxScript == null)
            {
                // A script node runs from its header up to the next script node header, $LOCAL$ or end of text, so
                // every blackbody( in that span is renamed.
                Regex rx = new Regex(@"^CCompilerSyntaxNodeExpression\s?\S+\s*{.*?(?=^CCompilerSyntaxNodeExpression|\$LOCAL\$|\Z)",
                    RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
                _RxScript = rx;
            }
            if (_RxBlackbody == null)
            {
                // Whitespace before the parenthesis is allowed and dropped on rewrite;
                // blackbody_old( itself never matches, since an underscore follows the name.
                Regex rx = new Regex(@"blackbody\s*\(",
                    RegexOptions.Multiline | RegexOptions.Compiled);
                _RxBlackbody = rx;
            }

            string convertedTxt = "";
            // Cursor into the source text: everything before it has already been copied into
            // convertedTxt.
            int firstNotConvertedChar = 0;
            MatchCollection matches = _RxScript.Matches(fileTxt);
            foreach (Match match in matches)
            {
                convertedTxt += fileTxt.Substring(firstNotConvertedChar, match.Index - firstNotConvertedChar);
                firstNotConvertedChar = match.Index;

                // For example "blackbody (T)" inside a script block becomes "blackbody_old(T)".
                string matchValue = _RxBlackbody.Replace(match.Value, "blackbody_old(");

                convertedTxt += matchValue;
                // The cursor moves by the original match length, since the rewritten text is
                // longer.
                firstNotConvertedChar += match.Value.Length;

                // Add the closing char to not destroy potential potential trailing and being bound data
                convertedTxt += match.Groups["endchar"].Value;
            }

            // Text after the last script block is copied unchanged; with no blocks the file is
            // returned as read.
            convertedTxt += fileTxt.Substring(firstNotConvertedChar, fileTxt.Length - firstNotConvertedChar);
            return convertedTxt;
        }
    }
}
