/*
 * Moves editor-generated mesh and animation files into Cache/Meshes and removes pack folders left
 * without files. OnProcess first rewrites path references in Particles (.hfx, .hml) and Config
 * (.hbo) through the inherited ReplaceInFiles. It then moves the top-level files of Animations,
 * Models and MaterialProxies with this class's MoveFolderIFP, which rewrites text resources
 * through HBOReplacements as it writes them. Finally it prunes a fixed list of root folders with
 * DeleteFolderIfEmpty, last, so that folders emptied by the moves can be removed. Each result is
 * combined with &=, so all steps run even after a failure.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using HHTools.Utils;


namespace HHTools
{
    public class ConversionAction_17856 : ConversionActionHboFileReplacer
    {
        #region Properties

        /// <summary>
        /// Applied to every text resource as it is moved, so "Models/Rock.fbx" becomes
        /// "Cache/Meshes/Rock.fbx". Matching is plain substring, so the prefix is replaced wherever
        /// it appears in the text.
        /// </summary>
        public ReplacementTags[] HBOReplacements = new ReplacementTags[]
        {
            new ReplacementTags("Models/", "Cache/Meshes/"),
            new ReplacementTags("MaterialProxies/", "Cache/Meshes/"),
        };

        #endregion

        #region Constructors

        public ConversionAction_17856()
            : base(1, 5, 3, 17856)
        {
        }

        #endregion

        public override ReplacementTags[] GetReplacements()
        {
            // This class's OnProcess override never calls GetReplacements; it passes its own tag
            // arrays to ReplaceInFiles instead.
            return null;
        }

        public override String Description()
        {
            return "    Removed unused resource folders in the pack.\n    Moved all editor-specific generated files into the Cache/ directory";
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            bool result = true;
            
            // Each rule includes the property name and opening quote, so only values that start
            // with the old folder are redirected.
            ReplacementTags[] replacements = new ReplacementTags[]
            {
                new ReplacementTags("BackdropPath = \"Models/", "BackdropPath = \"Cache/Meshes/"),
                new ReplacementTags("AnimResource = \"Animations/", "AnimResource = \"Cache/Meshes/"),
                new ReplacementTags("AnimClip = \"Animations/", "AnimClip = \"Cache/Meshes/"),
                new ReplacementTags("String1 = \"Animations/", "String1 = \"Cache/Meshes/"),
            };
            string[] extensions = new string[] { ".hfx", ".hml" };
            // ReplaceInFiles returns true when the folder is missing and descends into every
            // subfolder.
            result &= ReplaceInFiles(basePath + "/Particles", ref extensions, ref replacements, logger);

            ReplacementTags[] replacements2 = new ReplacementTags[]
            {
                new ReplacementTags("\"Models/", "\"Cache/Meshes/"),
            };
            // In Config only .hbo files are touched, and only strings that begin with Models/,
            // since the tag includes the quote.
            string[] extensions2 = new string[] { ".hbo" };
            result &= ReplaceInFiles(basePath + "/Config", ref extensions2, ref replacements2, logger);

            // All three folders land in the same Cache/Meshes folder, and only their top-level
            // files move.
            result &= MoveFolderIFP(basePath + "/Animations", basePath + "/Cache/Meshes", logger);
            result &= MoveFolderIFP(basePath + "/Models", basePath + "/Cache/Meshes", logger);
            result &= MoveFolderIFP(basePath + "/MaterialProxies", basePath + "/Cache/Meshes", logger);

            // Runs after the moves, so Animations, Models and MaterialProxies can be removed once
            // emptied; a folder still holding files, such as Particles with its .hfx files, is
            // kept.
            result &= DeleteFolderIfEmpty(basePath + "/Animations", logger);
            result &= DeleteFolderIfEmpty(basePath + "/Entities", logger);
            result &= DeleteFolderIfEmpty(basePath + "/Levels", logger);
            result &= DeleteFolderIfEmpty(basePath + "/MaterialProxies", logger);
            result &= DeleteFolderIfEmpty(basePath + "/Materials", logger);
            result &= DeleteFolderIfEmpty(basePath + "/Meshes", logger);
            result &= DeleteFolderIfEmpty(basePath + "/Models", logger);
            result &= DeleteFolderIfEmpty(basePath + "/Particles", logger);
            result &= DeleteFolderIfEmpty(basePath + "/Sounds", logger);
            result &= DeleteFolderIfEmpty(basePath + "/Textures", logger);

            return result;
        }

        public bool DeleteFolderIfEmpty(String folder, IOutputLogger logger)
        {
            try
            {
                bool bRet = true;

                if (Directory.Exists(folder))
                {
                    // Subfolders are handled first so that the check below sees this folder after
                    // its subfolders have been pruned.
                    foreach (String subfolder in Directory.EnumerateDirectories(folder))
                    {
                        bRet &= DeleteFolderIfEmpty(subfolder, logger);
                    }

                    // Only files directly in this folder are counted; subfolders do not keep it
                    // from being passed to DeleteDirectory.
                    List<String> listFiles = Directory.EnumerateFiles(folder).ToList<String>();

                    if (listFiles.Count == 0)
                        DeleteDirectory(folder, logger);
                }

                return bRet;
            }
            catch (Exception e)
            {
                // An exception here is reported and gives false; otherwise the result is false
                // only if a subfolder call returned false.
                NotifyException(e, logger);
            }

            return false;
        }

        public bool MoveFolderIFP(String folder, String dstFolder, IOutputLogger logger)
        {
            if (Directory.Exists(folder))
            {
                try
                {
                    // The destination is created before anything moves; if that fails no file is
                    // touched and the method returns false.
                    CreateDirectoryIFN(dstFolder, logger);
                }
                catch (Exception e)
                {
                    NotifyException(e, logger);
                    return false;
                }

                bool bRet = true;
                List<String> listFiles = Directory.EnumerateFiles(folder).ToList<String>();

                foreach (String file in listFiles)
                {
                    String dstFile = Path.GetFileName(file);
                    // Tracks this file alone so that a failed write keeps its source from being
                    // deleted, while bRet gathers failures across all files.
                    bool bFileOk = true;

                    try
                    {
                        String extension = Path.GetExtension(file);
                        String newFile = dstFolder + '/' + dstFile;
                        // Case-sensitive match: text resources are read, rewritten with
                        // HBOReplacements and written to the destination. Any other file,
                        // including one with an upper-case extension, is passed to CopyFileTo
                        // without rewriting.
                        if (extension == ".hfx" || extension == ".hbo" || extension == ".hml" || extension == ".hma" || extension == ".han" ||
                            extension == ".hsa" || extension == ".hlv" || extension == ".het" || extension == ".hcf")
                        {
                            try
                            {
                                String content = System.IO.File.ReadAllText(file);

                                foreach (ReplacementTags tag in HBOReplacements)
                                {
                                    content = content.Replace(tag.OldName, tag.NewName);
                                }

                                WriteFile(newFile, content, logger);
                            }
                            catch (Exception e)
                            {
                                NotifyException(e, logger);
                                bRet = false;
                                bFileOk = false;
                            }
                        }
                        else
                        {
                            CopyFileTo(file, newFile, logger);
                        }
                    }
                    catch (Exception e)
                    {
                        NotifyException(e, logger);
                        bRet = false;
                        bFileOk = false;
                    }

                    try
                    {
                        // The source is deleted only when writing the destination succeeded.
                        if (bFileOk)
                            DeleteFile(file, logger);
                    }
                    catch (Exception e)
                    {
                        NotifyException(e, logger);
                        bRet = false;
                    }
                }

                return bRet;
            }

            // A missing source folder counts as success.
            return true;
        }
    }
}
