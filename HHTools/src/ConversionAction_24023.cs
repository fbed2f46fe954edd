/*
 * Upgrades every .pkfx file under the base directory by rewriting its text in place. OnProcess
 * enumerates the files recursively and hands each one to UpdateFile. UpdateFile reads the whole
 * file and lowercases the first letter of "SpatialLayers.". It then strips one fixed
 * CustomAttributes assignment from CParticleDescriptor blocks and renames two BillboardMode values
 * inside CParticleRenderer_Ribbon blocks. The two block regexes are built on the first UpdateFile
 * call and cached in fields for the remaining files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HHTools.Utils;

namespace HHTools
{
    public class ConversionAction_24023 : ConversionAction
    {
        public ConversionAction_24023() : base(1, 8, 0, 24175, true) { }
        /// <summary>
        /// Matches from a line starting with CParticleDescriptor, lazily, up to the first '}' that
        /// is followed by a character other than ';'. That following character is part of the
        /// match.
        /// </summary>
        private Regex _RxAttributeContainer;
        private Regex _RxRibbon;

        /// <summary>
        /// A null or empty basePath returns false without touching any file. An exception from
        /// enumerating the directory is reported through NotifyException and also turns into false.
        /// </summary>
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
                        // The non-short-circuit &= still calls UpdateFile on every file after a
                        // failure. The run as a whole then reports false.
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
        /// Returns false only when an exception escapes. The exception is passed to
        /// NotifyException, and the file is not written.
        /// </summary>
        public bool UpdateFile(string filePath, HHTools.Utils.IOutputLogger logger)
        {
            try
            {
                // Runs before the read, so the text read reflects whatever state this call leaves
                // the file in.
                RunCommandLineBeforeUpgrading(filePath);
                string fileTxt = System.IO.File.ReadAllText(filePath);
                string newFileTxt = fileTxt;

                // Replace "SpatialLayers." with "spatialLayers."
                newFileTxt = Regex.Replace(newFileTxt, @"\bSpatialLayers.\b", "spatialLayers.", RegexOptions.Multiline);

                //
                // Get the CParticleDescriptor container
                //
                if (_RxAttributeContainer == null)
                { _RxAttributeContainer = new Regex(@"(?m)^CParticleDescriptor(?:\n|\r\n|.)*?{*}[^;]", RegexOptions.Multiline | RegexOptions.Compiled); }

                // Rebuilds the text from the matches. Text between matches is copied unchanged and
                // each block is appended, edited or not. index marks where the previous match
                // ended in newFileTxt.
                MatchCollection matchesAttribContainer = _RxAttributeContainer.Matches(newFileTxt);
                if (matchesAttribContainer.Count > 0)
                {
                    String str = "";
                    int index = 0;
                    foreach (Match matchAttribContainer in matchesAttribContainer)
                    {
                        int attribContainerStart = matchAttribContainer.Index;
                        str += newFileTxt.Substring(index, attribContainerStart - index);
                        String attribContainer = matchAttribContainer.Value;
                        if (attribContainer.Contains("CustomAttributes"))
                        {
                            // The two tab-prefixed forms remove the whole line together with its
                            // ending. The bare form that follows only catches leftovers with other
                            // indentation and leaves their line ending behind.
                            attribContainer = attribContainer.Replace("	CustomAttributes = \"$LOCAL$/_GlobalAttributes\";\n", "");
                            attribContainer = attribContainer.Replace("	CustomAttributes = \"$LOCAL$/_GlobalAttributes\";\r\n", "");
                            attribContainer = attribContainer.Replace("CustomAttributes = \"$LOCAL$/_GlobalAttributes\";", "");
                        }
                        
                        str += attribContainer;
                        // Advances by the original match length, because positions refer to
                        // newFileTxt, which is not replaced until after the loop.
                        index = attribContainerStart + matchAttribContainer.Value.Length;
                    }

                    // Appends everything after the last match. Without this step the end of the
                    // file would be lost.
                    str += newFileTxt.Substring(index, newFileTxt.Length - index);
                    newFileTxt = str;
                }


                //
                // Ribbon : modify properties values when they were using a default value
                //
                if (_RxRibbon == null)
                { _RxRibbon = new Regex(@"(?m)^CParticleRenderer_Ribbon(?:\n|\r\n|.)*?{*}[^;]", RegexOptions.Multiline | RegexOptions.Compiled); }

                // Same copy-and-splice pass as above, now over ribbon renderer blocks in the
                // already edited text.
                MatchCollection matchesRibbon = _RxRibbon.Matches(newFileTxt);
                if (matchesRibbon.Count > 0)
                {
                    String str = "";
                    int index = 0;
                    foreach (Match matchRibbon in matchesRibbon)
                    {
                        int ribbonStart = matchRibbon.Index;
                        str += newFileTxt.Substring(index, ribbonStart - index);
                        String ribbon = matchRibbon.Value;
                        if (ribbon.Contains("BillboardMode"))
                        {
                            // Replace is an exact ordinal match on a tab-indented line with single
                            // spaces. A value written with other spacing is left as it is.
                            ribbon = ribbon.Replace( "	BillboardMode = ViewposAlignedQuad;", "	BillboardMode = ViewposAligned;" );
                            ribbon = ribbon.Replace( "	BillboardMode = AxisAlignedQuad;", "	BillboardMode = NormalAxisAligned;" );

                        }


                        str += ribbon;
                        index = ribbonStart + matchRibbon.Value.Length;
                    }

                    str += newFileTxt.Substring(index, newFileTxt.Length - index);
                    newFileTxt = str;

                }






                // Unchanged files are never passed to WriteFile.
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
        /// Each line of the text begins with four spaces, and lines are separated by "\n".
        /// </summary>
        public override string Description()
        {
            return   "    Internal cleanup upgrader" 
                    + "\n    Render Ribbon: rename billboarding modes";
        }
    }
}
