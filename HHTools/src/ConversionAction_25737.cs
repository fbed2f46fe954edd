/*
 * Renames the VelocityField assignment to VelocityFieldField inside CParticleEvolver_Physics
 * blocks of every .pkfx file under the base directory. It uses the same recursive walk and &=
 * result as the other upgraders here. Any exception makes UpdateFile report false and skip the
 * write.
 */
using System;
using HHTools.Utils;
using System.Text.RegularExpressions;
using System.IO;

namespace HHTools
{
    public class ConversionAction_25737 : ConversionAction
    {
        public ConversionAction_25737() : base(1, 9, 0, 25737, true) { }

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

                // The \s+ at the end of "begin" requires whitespace right before the name, so a
                // name that merely ends in VelocityField is not hit. [^}] keeps the search inside
                // one block, and only its first assignment is renamed. Running this again is
                // harmless: in "VelocityFieldField =" the text after VelocityField is "Field", not
                // "=", so it no longer matches.
                newFileTxt = Regex.Replace(newFileTxt, @"(?<begin>CParticleEvolver_Physics\s+[^{]+?\s*\{[^}]+?\s+)VelocityField\s*=", "${begin}VelocityFieldField =", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);

                // Files with no matching Physics block are left unwritten.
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
            return  "    Physics Evolver : Renamed the 'VelocityField' property into 'VelocityFieldField' (the wind field)";
        }

    }
}
