/*
 * Sets the LoopCount of every CParticleEvolver_FlipBook block to 1.0000000e+000 in each .pkfx file
 * under the base directory. OnProcess walks the tree recursively and combines the per-file results
 * with &=, so one failing file makes the run report false while the others are still processed.
 * UpdateFile applies a single regex replacement and writes the file only if the text changed.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using HHTools.Utils;

namespace HHTools
{
    public class ConversionAction_25734 : ConversionAction
    {
        public ConversionAction_25734() : base(1, 8, 2, 25734, true) { }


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
                string fileTxt = System.IO.File.ReadAllText(filePath);
                string newFileTxt = fileTxt;

                // "begin" captures the type name, the object name, the opening brace and, lazily,
                // text without '}' up to LoopCount. Because [^}] cannot cross a closing brace,
                // only an assignment inside the same block is hit, and only the first one. A block
                // without LoopCount gets none added. [^;]* stops before the semicolon, so
                // "\tLoopCount = 3.0000000e+000;" becomes "\tLoopCount = 1.0000000e+000;".
                newFileTxt = Regex.Replace(newFileTxt, @"(?<begin>CParticleEvolver_FlipBook\s+[^{]+?\s*\{[^}]+?)LoopCount\s*=\s*[^;]*", "${begin}LoopCount = 1.0000000e+000", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline );

                // The write is skipped when no FlipBook block held a LoopCount.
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



        /// <summary>
        /// Shown as two indented lines, split by the embedded "\n".
        /// </summary>
        public override string Description()
        {
            return "    Flipbook evolver : Forcing LoopCount to 1 to avoid breaking existing effects.\n" +
                   "    (fixed a bug in the runtime that caused LoopCount to always be 1 regardless of the value set in the editor)";
        }

    }
}
