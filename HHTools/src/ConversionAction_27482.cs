/*
 * Scales the Strength of every CParticleSamplerProceduralTurbulence block by sqrt(0.5) in .pkfx
 * files whose Version header is missing or older. A block without a Strength line gets an explicit
 * scaled value appended. UpdateFile parses the header and calls _Upgrade, which rebuilds the text
 * from the turbulence block matches. The header is restamped, and the file written, only when the
 * text changed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HHTools.Utils;

namespace HHTools
{
    public class ConversionAction_27482 : ConversionAction
    {
        public ConversionAction_27482() : base(1, 9, 0, 27482, true) { }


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
        /// <summary>
        /// The two regexes and the evaluator are built on the first _Upgrade call and reused for
        /// every file.
        /// </summary>
        private Regex _RxTurb;
        private Regex _RxSD;
        private MatchEvaluator _EvalStrength;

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
                // "Version = X;" gives oldHeaderValue "Version" and oldHeader "X". With no ';'
                // past the first character, both stay empty.
                int idx1 = newfiletxt.IndexOf(";");
                if (idx1 > 0)
                {
                    oldHeader = newfiletxt.Substring(0, idx1);
                    oldHeader = Regex.Replace(oldHeader, @"\s+", "");
                    oldHeaderValue = oldHeader.Substring(0, oldHeaderKeyword.Length);
                    int equalsIdx = oldHeader.IndexOf("=");
                    oldHeader = oldHeader.Substring(equalsIdx + 1, oldHeader.Length - equalsIdx - 1);
                }
                // A file without a Version header is always upgraded. Otherwise IsOlderVersion
                // decides.
                if (oldHeaderValue.CompareTo(oldHeaderKeyword) != 0 || IsOlderVersion(oldHeader))
                {
                    newfiletxt = _Upgrade(newfiletxt);

                    // A file with no turbulence blocks keeps its text and its old header.
                    if (newfiletxt != filetxt)
                    {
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
        /// Multiplies the parsed value by sqrt(0.5) and formats the result in seven-decimal
        /// exponent form. 1.0000000e+000 becomes 7.0710677e-001. A non-numeric value throws, and
        /// UpdateFile then returns false.
        /// </summary>
        private string _ReplaceStrength(Match match)
        {
            float a = float.Parse(match.Groups["value"].ToString(), CultureInfo.InvariantCulture);
            float newValue = a * (float)Math.Sqrt(0.5);

            String valStr = String.Format(CultureInfo.InvariantCulture, "{0:e7}", newValue);
            return match.Groups["begin"].ToString() + valStr + match.Groups["end"].ToString();
        }

        /// <summary>
        /// Unlike a plain file-wide replace, Strength is searched only inside turbulence block
        /// matches. Strength lines in other objects are left alone.
        /// </summary>
        private string _Upgrade(string fileTxt)
        {
                if (_RxTurb == null)
                { _RxTurb = new Regex(@"^CParticleSamplerProceduralTurbulence\s?\S+\s*{.*?}(?<endchar>[^;])", RegexOptions.Multiline| RegexOptions.Compiled| RegexOptions.Singleline); }

                if (_RxSD == null)
                { _RxSD = new Regex(@"^(?<begin>\s*Strength\s*=\s*)(?<value>\S+)(?<end>;\s*)$", RegexOptions.Multiline | RegexOptions.Compiled); }

                if (_EvalStrength == null)
                    _EvalStrength = new MatchEvaluator(_ReplaceStrength);


                string newFileTxt="";
                int cursor = 0;
                MatchCollection matches;
                MatchCollection matchesStrength;
                matches = _RxTurb.Matches(fileTxt);

                foreach (Match m in matches)
                {
                    // Copies the gap before this block and moves the cursor to the block start.
                    newFileTxt += fileTxt.Substring(cursor, m.Index - cursor);
                    cursor = m.Index;

                    matchesStrength = _RxSD.Matches(m.Value);
                    if (matchesStrength.Count == 0)
                    {
                        newFileTxt += m.Value;
                        cursor += m.Value.Length;
                        // Removes the '}' and endchar, so the Strength line can go before the
                        // closing brace. endchar is put back just below.
                        newFileTxt = newFileTxt.Substring(0, newFileTxt.Length - 2);


                        // Here we want to add rows at the end, when it's the first time the value is set, such a rule that "\tStrength = 3.53553391e-01;\n"

                        newFileTxt += "	Strength = " + String.Format(CultureInfo.InvariantCulture, "{0:e7}", (float)0.35355339059) + ";\n}"; // Old default strength was 0.5, scaled by sqrt(0.5) here
                        newFileTxt += m.Groups["endchar"].Value;
                    }
                    else if (matchesStrength.Count  >= 1)
                    {
                        // The count equals the number of matches, so every Strength line in the
                        // block is scaled, not just the first.
                        string aroundFixedCopy = _RxSD.Replace(m.Value, _EvalStrength, matchesStrength.Count);
                        newFileTxt += aroundFixedCopy;
                        cursor += m.Value.Length;
                    }

                }

                // Appends the rest of the file after the last block. When there are no blocks,
                // this returns the input unchanged.
                newFileTxt += fileTxt.Substring(cursor, fileTxt.Length - cursor);


            return newFileTxt;
        }


        /// <summary>
        /// Shown as the single indented description line.
        /// </summary>
        public override string Description()
        {
            return  "    Turbulences : Updated 'Strength' parameter to reflect a bugfix in code that slightly modified the strength value.";
        }

    }
}
