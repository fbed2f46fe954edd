/*
 * Adds an explicit Diffuse = "Textures/Sprites/big_glow2.dds" line to each
 * CParticleRenderer_Billboard and CParticleRenderer_Ribbon block in .pkfx files that has no
 * tab-indented Diffuse assignment. UpdateFile builds and caches the two block regexes, then passes
 * the text through AddDefaultDiffuse twice, billboards first and ribbons second. The second pass
 * runs on the output of the first. If a block's ending cannot be read, AddDefaultDiffuse throws;
 * UpdateFile catches this, reports it, skips the write and returns false.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HHTools.Utils;

namespace HHTools
{
    public class ConversionAction_27075 : ConversionAction
    {
        public ConversionAction_27075() : base(1, 9, 0, 27075, true) { }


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
        /// Cached per instance and built on the first UpdateFile call. Each match spans a block
        /// plus the single character after its closing '}'.
        /// </summary>
        Regex _RxBillboard;
        Regex _RxRibbon;
        /// <summary>
        /// Returns the text with each matched block either copied unchanged or rebuilt with a
        /// Diffuse line before its closing brace. Non-matching text is spliced through untouched.
        /// </summary>
        public string AddDefaultDiffuse(Regex regex, string newFileTxt, string filePath)
        {
            MatchCollection matchesBillboardContainer = regex.Matches(newFileTxt);
            if (matchesBillboardContainer.Count > 0)
            {
                String str = "";
                int index = 0;
                foreach (Match matchBillboardContainer in matchesBillboardContainer)
                {
                    int containerStart = matchBillboardContainer.Index;
                    str += newFileTxt.Substring(index, containerStart - index);
                    String container = matchBillboardContainer.Value;
                    // Only a tab-indented assignment with a quoted value counts as an existing
                    // Diffuse.
                    if (!container.Contains("	Diffuse = \""))
                    {
                        // The last characters of the match reveal the line ending. The regex ends
                        // with one non-';' character after '}', so an LF file gives "}\n"
                        // (haveNewline), and a CRLF file gives "}\r" (haveCarriageReturn), with
                        // its '\n' left just after the match.
                        bool haveNewline = (container[container.Length - 1] == '\n') && (container[container.Length - 2] == '}');
                        bool haveCarriageReturn = (container[container.Length - 1] == '\r') && (container[container.Length - 2] == '}');
                        bool haveBoth = (container[container.Length - 1] == '\n') && (container[container.Length - 2] == '\r') && (container[container.Length - 3] == '}');
                        if (!haveNewline && !haveCarriageReturn && !haveBoth)
                        {
                           // Thrown, for example, when the brace is followed by a space or a tab
                           // instead of a line break.
                           throw new Exception("Could not insert 'Diffuse' default texture. File=\"" + filePath + "\"");
                        }
                        
                        String lbr = "\n";
                        String localnewline = "\n";
                        if (haveBoth)
                        {
                            lbr = "\r\n";
                            localnewline = "\r\n";
                        }
                        else if (haveCarriageReturn)
                        {
                            // For "}\r" the inserted line ends with "\r\n", and the closing brace
                            // is followed by just "\r". The '\n' left in the file after the match
                            // completes that CRLF.
                            lbr = "\r\n";
                            localnewline = "\r";
                        }

                        // Cuts off the '}' and its trailing character(s). For example,
                        // "...\tTexture = a;\n}\n" becomes "...\tTexture = a;\n\tDiffuse =
                        // \"Textures/Sprites/big_glow2.dds\";\n}\n".
                        String beginning = container.Substring(0, container.Length - (haveBoth ? 3 : 2));
                        container = beginning +
                                    "	Diffuse = \"Textures/Sprites/big_glow2.dds\";" + lbr + 
                                    "}" + localnewline;
                    }
                    
                    str += container;
                    // Uses the original match length, because positions refer to the unedited
                    // input text.
                    index = containerStart + matchBillboardContainer.Value.Length;
                }

                // Copies the text after the last block, so the file keeps its tail.
                str += newFileTxt.Substring(index, newFileTxt.Length - index);
                newFileTxt = str;
            }
            return newFileTxt;
        }
        public bool UpdateFile(string filePath, HHTools.Utils.IOutputLogger logger)
        {
            try
            {
                RunCommandLineBeforeUpgrading(filePath);
                string fileTxt = System.IO.File.ReadAllText(filePath);
                string newFileTxt = fileTxt;

                //
                // BILLBOARD : Add a default diffuse if empty
                //
                if (_RxBillboard == null)
                { _RxBillboard = new Regex(@"(?m)^CParticleRenderer_Billboard(?:\n|\r\n|.)*?{*}[^;]", RegexOptions.Multiline | RegexOptions.Compiled); }

                // Returns the text unchanged when no billboard block matches.
                newFileTxt = AddDefaultDiffuse(_RxBillboard, newFileTxt, filePath);


                //
                // RIBBON : Add a default diffuse if empty
                //
                if (_RxRibbon == null)
                { _RxRibbon = new Regex(@"(?m)^CParticleRenderer_Ribbon(?:\n|\r\n|.)*?{*}[^;]", RegexOptions.Multiline | RegexOptions.Compiled); }

                // Ribbon blocks are found again in the billboard-updated text, so the positions
                // from the first pass are not reused.
                newFileTxt = AddDefaultDiffuse(_RxRibbon, newFileTxt, filePath);




                // WriteFile is called only when at least one block received a Diffuse line.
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
        /// The four indented lines are joined with "\n" and shown as the description.
        /// </summary>
        public override string Description()
        {
            return "    Particle renderers : Removed the 'big_glow2.dds' default diffuse textures from the billboard and ribbon renderers.\n" + 
                   "    Previously, the default value of their 'Diffuse' texture was \"Texture/Sprites/big_glow2.dds\",\n" +
                   "    it's now an empty path, displayed in the editor as a debug pink texture. This upgrader explicitely sets the diffuse\n" +
                   "    of all renderers that used the default value to big_glow2, to avoid breaking your effects.";
        }

    }
}
