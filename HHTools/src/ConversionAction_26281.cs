/*
 * Renames ".sampleDensity(" calls to ".remapDensity(" in .pkfx files and stamps each file it
 * upgrades with a "Version = ...;" header. UpdateFile first parses the existing header from the
 * text before the first semicolon. It edits only files that lack a Version header or whose stored
 * version sorts below VersionString(). The file is written only when the result differs from what
 * was read.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using HHTools.Utils;

namespace HHTools
{
    public class ConversionAction_26281 : ConversionAction
    {
        public ConversionAction_26281() : base(1, 9, 0, 26281, true) { }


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
                // For text starting "Version = X;", the header is taken up to the ';' and its
                // whitespace is stripped, giving "Version=X". The first seven characters,
                // "Version", are compared with the keyword, and oldHeader becomes "X". When ';' is
                // missing or is the first character, both values stay empty. A header shorter than
                // seven characters makes Substring throw, and UpdateFile then returns false.
                int idx1 = newfiletxt.IndexOf( ";" );
                if (idx1 > 0) {
                    oldHeader = newfiletxt.Substring(0,idx1);
                    oldHeader = Regex.Replace(oldHeader, @"\s+", "");
                    oldHeaderValue = oldHeader.Substring( 0 , oldHeaderKeyword.Length );
                    int equalsIdx = oldHeader.IndexOf( "=");
                    oldHeader = oldHeader.Substring( equalsIdx + 1 , oldHeader.Length - equalsIdx - 1 );
                }
                string newPkfxVersion = VersionString();
                // Versions are compared as strings with CompareTo, not as numbers.
                if (oldHeaderValue.CompareTo( oldHeaderKeyword) != 0 || oldHeader.CompareTo( newPkfxVersion ) < 0)
                {

                    // do the replacement only if it's not already done
                    newfiletxt = Regex.Replace(newfiletxt, @"(?<begin>\.\s*)sampleDensity(?<end>\s*)\(", @"${begin}remapDensity${end}(", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
               
                    // With no Version header, "Version = v;\n" is put in front of the whole text.
                    // Otherwise everything up to and including the first ';' is replaced by
                    // "Version = v;". The header is rewritten even when no sampleDensity call was
                    // found, so every older file is written.
                    newfiletxt = "Version = " + VersionString() + ";" + ((oldHeaderValue.CompareTo(oldHeaderKeyword) != 0) ? "\n" : "") + newfiletxt.Substring(oldHeaderValue.CompareTo(oldHeaderKeyword) != 0 ? 0 : idx1 + 1);
                }

                if (newfiletxt != filetxt)
                {
                    WriteFile(filePath, newfiletxt, logger);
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
            return  "    Sampler Texture : Renamed the 'sampleDensity' method into 'remapDensity'";
        }

    }
}
