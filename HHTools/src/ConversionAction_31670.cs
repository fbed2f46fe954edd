/*
 * Renames the field RandomTimeVariation to TimeRandomVariation inside every
 * CParticleSamplerProceduralTurbulence block of each .pkfx file under a folder. OnProcess hands
 * each file to the inherited UpdateFile_HBOVersioned, which calls the UpgradeFileTxt_HBO override
 * here to produce the new text.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

using HHTools.Utils;
using HHTools.Resources;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace HHTools
{
    public class ConversionAction_31670 : ConversionAction
    {
        public ConversionAction_31670()
            : base(1, 10, 6, 31670, true)
        { }

        public override string Description()
        {
            return "    Turbulences : Fix missed TimeRandomVariation field upgrade.";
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
                    // A failing file makes the result false, but the loop carries on with the
                    // rest.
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

        Regex _RxTurb = null;

        // Turbulences
        protected override String UpgradeFileTxt_HBO(string filePath, string fileTxt, IOutputLogger logger)
        {
            if (_RxTurb == null)
            {
                // Same block pattern as in ConversionAction_27524: the block runs up to the first
                // '}' followed by a character other than ';', and that character is part of the
                // match, so it is copied back along with the block.
                Regex rx = new Regex(@"^CParticleSamplerProceduralTurbulence\s?\S+\s*{.*?}(?<endchar>[^;])",
                    RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
                _RxTurb = rx;
            }

            string convertedTxt = "";
            int firstNotConvertedChar = 0;
            // Text between blocks is copied from the original and only the block contents are
            // rewritten. The two spellings have equal length, so positions in the output match
            // those in the original.
            MatchCollection mc = _RxTurb.Matches(fileTxt);
            foreach (Match m in mc)
            {
                convertedTxt += fileTxt.Substring(firstNotConvertedChar, m.Index - firstNotConvertedChar);
                firstNotConvertedChar = m.Index;

                string matchTxt = m.Value;
                // Rename RandomTimeVariation --> TimeRandomVariation
                matchTxt = matchTxt.Replace("RandomTimeVariation", "TimeRandomVariation");

                // Update converted string
                convertedTxt += matchTxt;
                firstNotConvertedChar += m.Value.Length;
            }

            // A file with no turbulence block comes back unchanged.
            convertedTxt += fileTxt.Substring(firstNotConvertedChar, fileTxt.Length - firstNotConvertedChar);
            return convertedTxt;
        }
    }
}
