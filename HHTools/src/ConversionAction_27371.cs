/*
 * Replaces every SoftnessDistance value in .pkfx files with its reciprocal. This applies only to
 * files that lack a Version header or whose header IsOlderVersion reports as older. UpdateFile
 * parses the header and calls _Upgrade, which runs the cached _RxSD regex with the _ReplaceInv
 * evaluator. The header is rewritten, and the file written, only when _Upgrade actually changed
 * the text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using HHTools.Utils;

namespace HHTools
{
    public class ConversionAction_27371 : ConversionAction
    {
        public ConversionAction_27371() : base(1, 9, 0, 27371, true) { }


        /// <summary>
        /// Cached on the first _Upgrade call and reused for later files.
        /// </summary>
        private Regex _RxSD;
        private MatchEvaluator _EvalInvValue;


        public override bool OnProcess(string basePath, string projectUserPath, HHTools.Utils.IOutputLogger logger)
        {
            try
            {
                String scanDirectory = basePath;

                bool success = true;
                if (scanDirectory != null && scanDirectory.Length > 0)
                {
                    var files = Directory.EnumerateFiles(scanDirectory, "*.pkfx", SearchOption.AllDirectories);
                    foreach (String file in files)
                    {
                        success &= UpdateFile(file, logger);
                    }

                    return success;
                }
                return false;
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
                return false;
            }
        }

        public bool UpdateFile(string filePath, HHTools.Utils.IOutputLogger logger)
        {
            try
            {
                RunCommandLineBeforeUpgrading(filePath);

                string filetxt = System.IO.File.ReadAllText(filePath);
                string newfiletxt = filetxt;

                string oldHeaderKeyword = "Version";
                string oldHeaderValue = "";
                string oldHeader = "";
                // Same parse as the other header-aware upgraders. "Version = X;" yields the
                // keyword "Version" and oldHeader "X". A missing header leaves both empty, and the
                // file then counts as needing the upgrade.
                int idx1 = newfiletxt.IndexOf(";");
                if (idx1 > 0)
                {
                    oldHeader = newfiletxt.Substring(0, idx1);
                    oldHeader = Regex.Replace(oldHeader, @"\s+", "");
                    oldHeaderValue = oldHeader.Substring(0, oldHeaderKeyword.Length);
                    int equalsIdx = oldHeader.IndexOf("=");
                    oldHeader = oldHeader.Substring(equalsIdx + 1, oldHeader.Length - equalsIdx - 1);
                }
                if (oldHeaderValue.CompareTo(oldHeaderKeyword) != 0 || IsOlderVersion(oldHeader))
                {

   
                    newfiletxt = _Upgrade(newfiletxt);

                    // A file with no SoftnessDistance line keeps both its content and its old
                    // header.
                    if (newfiletxt != filetxt)
                    {
                        // Either puts a new header line in front of headerless text, or swaps
                        // everything up to the first ';' for the new header.
                        newfiletxt = "Version = " + VersionString() + ";" + ((oldHeaderValue.CompareTo(oldHeaderKeyword) != 0) ? "\n" : "") + newfiletxt.Substring(oldHeaderValue.CompareTo(oldHeaderKeyword) != 0 ? 0 : idx1 + 1);


                        WriteFile(filePath, newfiletxt, logger);
                    }
                }

                
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
                return false;
            }
            return true;
        }



        /// <summary>
        /// Parses the value with the invariant culture, inverts it and formats it with seven
        /// decimals in exponent form. "2.0000000e+000" becomes "5.0000000e-001". A 0 gives positive
        /// infinity. A non-numeric value makes float.Parse throw, which UpdateFile reports before
        /// returning false.
        /// </summary>
        private string _ReplaceInv(Match match)
        {
            float a = float.Parse(match.Groups["value"].ToString(), CultureInfo.InvariantCulture);
            float newValue = 1.0f / a;

            String valStr = String.Format(CultureInfo.InvariantCulture, "{0:e7}", newValue);
            return match.Groups["begin"].ToString() + valStr + match.Groups["end"].ToString();
        }

        private string _Upgrade(string fileTxt)
        {
            //
            // Soft : inverse values
            //
            if (_RxSD == null)
            { _RxSD = new Regex(@"^(?<begin>\s*SoftnessDistance\s*=\s*)(?<value>\S+)(?<end>;\s*)$", RegexOptions.Multiline | RegexOptions.Compiled); }

            if (_EvalInvValue == null)
                _EvalInvValue = new MatchEvaluator(_ReplaceInv);

            // Every matching line is inverted in a single pass.
            fileTxt = _RxSD.Replace(fileTxt, _EvalInvValue);



            return fileTxt;
        }


        /// <summary>
        /// Shown as the single indented description line.
        /// </summary>
        public override string Description()
        {
            return "    Renderers : SoftnessDistance is now a Distance (not 1.0 / Distance anymore)";
        }

    }
}
