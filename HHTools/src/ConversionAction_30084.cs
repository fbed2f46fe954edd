/*
 * Renames the script function mirror to reflect in every .pkfx file under a folder. OnProcess
 * passes each file to the inherited UpdateFile_HBOVersioned, which calls the UpgradeFileTxt_HBO
 * override here to produce the new text. Only calls inside CCompilerSyntaxNodeExpression blocks
 * are changed, and a file with no "mirror" anywhere is returned untouched.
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
    public class ConversionAction_30084 : ConversionAction
    {
        public ConversionAction_30084()
            : base(1, 10, 0, 30084, true)
        { }

        public override string Description()
        {
            return "    Scripts : Renamed 'mirror(v, n)' function to 'reflect(v, n)'";
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            if (basePath == null || basePath.Length == 0)
                return false;

            try
            {
                bool bRet = true;
                foreach (string sFile in Directory.EnumerateFiles(basePath, "*.pkfx", SearchOption.AllDirectories))
                {
                    string sFileConv = sFile.Replace("\\", "/");
                    // &= keeps the loop going after a failure, but the action then returns false.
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
        Regex _RxMirror = null;

        protected override String UpgradeFileTxt_HBO(string filePath, string fileTxt, IOutputLogger logger)
        {
            // Speed test
            if (!fileTxt.Contains("mirror"))
                return fileTxt;

            // Scripts
            if (_RxScript == null)
            {
                // A script block starts at a line beginning with CCompilerSyntaxNodeExpression
                // and, with Singleline, runs lazily to the next "$LOCAL$" or to the end of the
                // text (\Z).
                Regex rx = new Regex(@"^CCompilerSyntaxNodeExpression\s?\S+\s*{.*?(\$LOCAL\$|\Z)",
                    RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
                _RxScript = rx;
            }
            if (_RxMirror == null)
            {
                // Whitespace before the parenthesis is consumed, so "mirror (v, n)" becomes
                // "reflect(v, n)".
                Regex rx = new Regex(@"mirror\s*\(",
                    RegexOptions.Multiline | RegexOptions.Compiled);
                _RxMirror = rx;
            }

            string convertedTxt = "";
            int firstNotConvertedChar = 0;
            // Gaps between blocks are copied from the original. firstNotConvertedChar counts
            // original positions, because each rename lengthens the text by one character
            // ("reflect(" against "mirror(").
            MatchCollection matches = _RxScript.Matches(fileTxt);
            foreach (Match match in matches)
            {
                convertedTxt += fileTxt.Substring(firstNotConvertedChar, match.Index - firstNotConvertedChar);
                firstNotConvertedChar = match.Index;

                string matchValue = _RxMirror.Replace(match.Value, "reflect(");

                convertedTxt += matchValue;
                firstNotConvertedChar += match.Value.Length;

                // Add the closing char to not destroy potential potential trailing and being bound data
                convertedTxt += match.Groups["endchar"].Value;
            }

            convertedTxt += fileTxt.Substring(firstNotConvertedChar, fileTxt.Length - firstNotConvertedChar);
            return convertedTxt;
        }
    }
}
