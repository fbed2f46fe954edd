/*
 * Makes UseNoiseDerivatives explicit in every CParticleSamplerProceduralTurbulence block of .pkfx
 * files under the base directory. A block without the assignment gets "UseNoiseDerivatives =
 * false;" inserted before its closing brace. A block with several keeps only the first, and a
 * block with exactly one is copied as is. The file is rebuilt by moving a cursor through the block
 * matches and is written only if it changed.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using HHTools.Utils;


namespace HHTools
{
    public class ConversionAction_27209 : ConversionAction
    {
        public ConversionAction_27209() : base(1, 9, 0, 27209, true) { }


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
        /// Singleline lets .*? cross lines, and Multiline anchors ^ at a line start. The match ends
        /// at the first '}' followed by a non-';' character, which is captured as endchar.
        /// </summary>
        private Regex _RxTurb;
        /// <summary>
        /// Matches one whole assignment line plus the single character after its ';', normally the
        /// line break.
        /// </summary>
        private Regex _RxTurbUseNoiseDerivatives;
        public bool UpdateFile(string filePath, HHTools.Utils.IOutputLogger logger)
        {
            try
            {
                RunCommandLineBeforeUpgrading(filePath);

                string fileTxt = System.IO.File.ReadAllText(filePath);
                // Starts empty because the output is assembled piece by piece from the cursor, not
                // edited in place.
                string newFileTxt = "";

                if(_RxTurb == null) 
                { _RxTurb = new Regex(@"^CParticleSamplerProceduralTurbulence\s?\S+\s*{.*?}(?<endchar>[^;])", RegexOptions.Multiline| RegexOptions.Compiled| RegexOptions.Singleline); }

                int cursor = 0;
                MatchCollection matches = _RxTurb.Matches(fileTxt);
                foreach (Match m in matches)
                {
                    // Copies the text between the previous block and this one. The cursor then
                    // points at the block start.
                    newFileTxt += fileTxt.Substring(cursor, m.Index - cursor);
                    cursor = m.Index;                   

                    if (_RxTurbUseNoiseDerivatives == null) 
                    { _RxTurbUseNoiseDerivatives = new Regex(@"^\s*UseNoiseDerivatives\s*=\s*(\S+);(?:\n|\r\n|.)", RegexOptions.Multiline| RegexOptions.Compiled); }

                    var matchesUseNoiseDerivatives = _RxTurbUseNoiseDerivatives.Matches(m.Value);

                    if (matchesUseNoiseDerivatives.Count == 0)
                    {
                        newFileTxt += m.Value;
                        cursor += m.Value.Length;
                        // Drops the '}' and endchar just appended, then adds the new line, the
                        // brace and endchar back. For example, "...\tScale = 1;\n}\n" becomes
                        // "...\tScale = 1;\n\tUseNoiseDerivatives = false;\n}\n".
                        newFileTxt = newFileTxt.Substring(0, newFileTxt.Length - 2);
                        newFileTxt += "\tUseNoiseDerivatives = false;\n}";
                        newFileTxt += m.Groups["endchar"].Value;
                    }
                    else if(matchesUseNoiseDerivatives.Count > 1)
                    {
                        // This points at the last character of the first assignment match. The
                        // search therefore starts inside it, and the first assignment cannot be
                        // matched again.
                        int firstInstanceEnd = matchesUseNoiseDerivatives[0].Index + matchesUseNoiseDerivatives[0].Value.Length - 1;
                        string minusOneCopy = m.Value;
                        // Removes at most Count - 1 assignments found after that point, so with
                        // three assignments the later two are deleted and the first value
                        // survives.
                        minusOneCopy = _RxTurbUseNoiseDerivatives.Replace(minusOneCopy, "", matchesUseNoiseDerivatives.Count - 1, firstInstanceEnd);

                        newFileTxt += minusOneCopy;
                        cursor += m.Value.Length;
                    }
                    else
                    {
                        newFileTxt += m.Value;
                        cursor += m.Value.Length;
                    }

                }

                // Appends the text after the last block. With no blocks at all, this copies the
                // whole file.
                newFileTxt += fileTxt.Substring(cursor, fileTxt.Length - cursor);
                cursor += fileTxt.Length;


                // Files without turbulence blocks, or whose blocks all hold one assignment, are
                // not written.
                if (newFileTxt != fileTxt)
                {
                    WriteFile(filePath, newFileTxt, logger);
                }
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
                return false;
            }
            return true;
        }

        public override string Description()
        {
            return  "    Turbulences UseNoiseDerivatives becomes true by default.";
        }

    }
}
