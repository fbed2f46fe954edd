using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using HHTools.Utils;

namespace HHTools
{
    /// <summary>
    /// One literal substring replacement; it is matched exactly, with no pattern rules and no word
    /// boundaries.
    /// </summary>
    public class ReplacementTags
    {
        #region Properties

        /// <summary>
        /// Name to replace in every file in the directory
        /// </summary>
        public String OldName { get; set; }

        /// <summary>
        /// Replacement name
        /// </summary>
        public String NewName { get; set; }

        #endregion

        #region Constructors

        public ReplacementTags(String oldName, String newName)
        {
            OldName = oldName;
            NewName = newName;
        }

        #endregion
    }

    /// <summary>
    /// Base for actions that apply the same ordered list of text replacements to every matching
    /// file under a pack.
    /// </summary>
    public abstract class ConversionActionHboFileReplacer : ConversionAction
    {
        #region Virtual Methods

        /// <summary>
        /// Returns the keywords that should be replaced
        /// </summary>
        /// <returns>Old -> New</returns>
        public abstract ReplacementTags[] GetReplacements();

        public ConversionActionHboFileReplacer(
            int major,
            int minor,
            int patch,
            int rev
        )
            : base(major, minor, patch, rev, true)
        {
        }

        /// <summary>
        /// Extensions must match exactly, including case and the leading dot, since they are
        /// compared with ==.
        /// </summary>
        public virtual String[] GetExtensionFilters()
        {
            return new string[] { ".hfx", ".hbo", ".hml", ".hma", ".han", ".hsa", ".hlv", ".het", ".hcf" };
        }

        #endregion

        #region Conversion Action Processor

        /// <summary>
        /// This method replaces all the content of a type of files in HBO* in the sources
        /// </summary>
        /// <param name="basePath">Source path to the pack</param>
        /// <param name="logger">Logger object for reporting</param>
        /// <returns>Return true if action was successful, else return false</returns>
        public override bool OnProcess(String basePath, String projectUserPath, IOutputLogger logger)
        {
            try
            {
                ReplacementTags[] tags = GetReplacements();
                String[] exts = GetExtensionFilters();
                // The trailing slash is added before enumerating; a missing folder counts as
                // success.
                return ReplaceInFiles(basePath + "/", ref exts, ref tags, logger);
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Go through all the files inside a folder for the specified extensions
        /// and replace every tags
        /// </summary>
        /// <param name="folder">Folder to replace the content of</param>
        /// <param name="extensionFilters">Extensions of the files to work on</param>
        /// <param name="replacementTags">Replacements keywords to replace</param>
        /// <returns>Return true if action was successful, else return false</returns>
        public bool ReplaceInFiles(String folder, ref String[] extensionFilters, ref ReplacementTags[] replacementTags, IOutputLogger logger)
        {
            if (!Directory.Exists(folder))
                return true;

            bool allSuccess = true;

            String extension;

            List<String> listFiles = Directory.EnumerateFiles(folder).ToList<String>();

            foreach (String file in listFiles)
            {
                extension = Path.GetExtension(file);

                // Each matching filter processes the file again, so a duplicate extension in the
                // list would apply the replacements twice.
                foreach (String filter in extensionFilters)
                {
                    if (extension == filter)
                    {
                        try
                        {        
                            // This runs before the file is read, so its effect on the file is
                            // present in the content being replaced.
                            RunCommandLineBeforeUpgrading(file);

                            String content = System.IO.File.ReadAllText(file);

                            // Replacements apply in array order, and later tags see the output of
                            // earlier ones.
                            foreach (ReplacementTags tag in replacementTags)
                            {
                                content = content.Replace(tag.OldName, tag.NewName);
                            }

                            WriteFile(file, content, logger);
                        }
                        catch (Exception e)
                        {
                            NotifyException(e, logger);
                            allSuccess = false;
                        }
                    }
                }
            }

            List<String> listDirs = Directory.EnumerateDirectories(folder).ToList<String>();

            foreach (String dir in listDirs)
            {
                try
                {
                    allSuccess &= ReplaceInFiles(dir, ref extensionFilters, ref replacementTags, logger);
                }
                catch
                {
                    allSuccess = false;
                }
            }

            return allSuccess;
        }

        #endregion
    }
}
