/*
 * Upgrades a pack to the layout where folders that sat under HBO/ and Sources/ live at the pack
 * root. OnProcess first deletes the Engine, Common and Editor packs under the user's project data
 * folder when the editor's DefaultProjects.zip is present. It then calls MoveFolderIFP for each
 * relocated folder and RenameThumbnails for the particle thumbnails. MoveFolderIFP copies each
 * top-level file across, deletes the original, and rewrites path prefixes in the destination's
 * resource files using HBOReplacements. Every step runs even after an earlier one fails, and the
 * combined result is false if any step reported an error.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using HHTools.Utils;


namespace HHTools
{
    public class ConversionAction_15578 : ConversionAction
    {
        #region Properties

        /// <summary>
        /// Path prefixes rewritten, in array order, inside resource files after a move. The order
        /// matters because the specific HBO/Entities/ subfolders come before the general
        /// HBO/Entities/ rule. With this order, "HBO/Entities/Models/Rock.hbo" becomes
        /// "Models/Rock.hbo". With the general rule first it would become
        /// "Entities/Models/Rock.hbo", and the Models rule would no longer match.
        /// </summary>
        public ReplacementTags[] HBOReplacements = new ReplacementTags[]
        {
            new ReplacementTags("HBO/Entities/Particles/", "Particles/"),
            new ReplacementTags("HBO/Entities/Levels/", "Levels/"),
            new ReplacementTags("HBO/Entities/Models/", "Models/"),
            new ReplacementTags("HBO/Materials/", "Materials/"),
            new ReplacementTags("Sources/Meshes/", "Meshes/"),
            new ReplacementTags("HBO/Entities/", "Entities/"),
        };

        #endregion

        #region Constructors

        /// <summary>
        /// Passes the version numbers 1, 4, 0, 15578, with the last base argument false, whereas
        /// ConversionActionHboFileReplacer passes true.
        /// </summary>
        public ConversionAction_15578()
            : base(1, 4, 0, 15578, false)
        {
        }

        #endregion

        public override String Description()
        {
            return "    Moved pack folders in HBO/* to the pack root";
        }

        #region Conversion Action Processor

        /// <summary>
        /// Specific processing for 1.4 (15578)
        /// This method removes the previous default packs, moves the pack folders in HBO/* to the pack root
        /// and renames the particle thumbnails
        /// </summary>
        /// <param name="basePath">Source path to the pack</param>
        /// <param name="logger">Logger object for reporting</param>
        /// <returns>Return true if action was successful, else return false</returns>
        public override bool OnProcess(String basePath, String projectUserPath, IOutputLogger logger)
        {
            // Cleared by any failed step and never set back to true.
            bool bRet = true;

            #region Removing previous editor basic pack

            // The three packs are removed only when this application's
            // Editor/Default/DefaultProjects.zip exists; otherwise the whole deletion block is
            // skipped.
            if (System.IO.File.Exists(AppSettings.ApplicationDirectory + "/Editor/Default/DefaultProjects.zip"))
            {
                // Each folder is deleted in its own try block, so a failure on Engine is reported
                // and Common and Editor are still attempted.
                try
                {
                    String enginePath = Editor.UserInfos.ProjectDataFolder + "\\Packs\\Engine";
                    DeleteDirectory(enginePath, logger);
                }
                catch (Exception e)
                {
                    NotifyException(e, logger);
                    bRet = false;
                }

                try
                {
                    String commonPath = Editor.UserInfos.ProjectDataFolder + "\\Packs\\Common";
                    DeleteDirectory(commonPath, logger);
                }
                catch (Exception e)
                {
                    NotifyException(e, logger);
                    bRet = false;
                }

                try
                {
                    String editorPath = Editor.UserInfos.ProjectDataFolder + "\\Packs\\Editor";
                    DeleteDirectory(editorPath, logger);
                }
                catch (Exception e)
                {
                    NotifyException(e, logger);
                    bRet = false;
                }
            }
            
            #endregion

            // Each call is combined with &=, which always evaluates its right side, so every move
            // and the rename run even after a failure. MoveFolderIFP returns true for a source
            // folder that does not exist, so a pack already in the new layout passes these steps.
            bRet &= MoveFolderIFP(basePath + "/HBO/Entities/Particles/", basePath + "/Particles", logger);
            bRet &= MoveFolderIFP(basePath + "/HBO/Entities/Levels/", basePath + "/Levels", logger);
            bRet &= MoveFolderIFP(basePath + "/HBO/Entities/Models/", basePath + "/Models", logger);
            bRet &= MoveFolderIFP(basePath + "/HBO/MaterialProxy/", basePath + "/MaterialProxies", logger);
            bRet &= MoveFolderIFP(basePath + "/Sources/Meshes/", basePath + "/Meshes", logger);
            // Thumbnails whose names start with ParticleSystem are renamed to start with
            // ParticleEffect, staying in the same folder.
            bRet &= RenameThumbnails(basePath + "/Editor/Thumbnails/", "ParticleSystem", "ParticleEffect", logger);

            return bRet;
        }

        /// <summary>
        /// Move the content of a folder to another if possible
        /// Also performs replacements on all resources moved
        /// </summary>
        /// <param name="folder">Folder to move the content of</param>
        /// <param name="dstFolder">Folder to move the content in</param>
        /// <returns>Return true if action was successful, else return false</returns>
        public bool MoveFolderIFP(String folder, String dstFolder, IOutputLogger logger)
        {
            try
            {
                bool bRet = true;

                // A missing source folder moves nothing and, because the rewrite below also
                // requires it, makes the method return true.
                if (Directory.Exists(folder))
                {
                    List<String> listFiles = Directory.EnumerateFiles(folder).ToList<String>();

                    foreach (String file in listFiles)
                    {
                        String dstFile = Path.GetFileName(file);

                        try
                        {
                            // Files keep their names; only the top-level files of the folder are
                            // moved, and subfolders are not visited.
                            String newFile = dstFolder + '/' + dstFile;

                            CopyFileTo(file, newFile, logger);
                        }
                        catch (Exception e)
                        {
                            NotifyException(e, logger);
                            bRet = false;
                            // When the copy fails the original is left in place and is not
                            // deleted.
                            continue;
                        }

                        try
                        {
                            // The original is deleted only after a successful copy; a failed
                            // delete leaves both copies and marks the result false.
                            FileOperations.DeleteFileOrFolder(file, false);
                        }
                        catch (Exception e)
                        {
                            NotifyException(e, logger);
                            bRet = false;
                        }
                    }
                }

                #region HBO Tags

                // This checks the source folder, which still exists once emptied, and the destination
                // folder, then rewrites every file in the destination, including files that were already there.
                if (Directory.Exists(folder) && Directory.Exists(dstFolder))
                {
                    // Only top-level files of the destination are rewritten.
                    List<String> listFiles = Directory.EnumerateFiles(dstFolder).ToList<String>();

                    foreach (String file in listFiles)
                    {
                        String extension = Path.GetExtension(file);

                        // The same extensions as the base class filter; materials are still .hma here.
                        if (extension == ".hfx" || extension == ".hbo" || extension == ".hml" || extension == ".hma" || extension == ".han" ||
                            extension == ".hsa" || extension == ".hlv" || extension == ".het" || extension == ".hcf")
                        {
                            try
                            {
                                String content = System.IO.File.ReadAllText(file);

                                foreach (ReplacementTags tag in HBOReplacements)
                                {
                                    // Plain ordinal substring replacement over the whole text,
                                    // applied tag by tag in array order.
                                    content = content.Replace(tag.OldName, tag.NewName);
                                }

                                WriteFile(file, content, logger);
                            }
                            catch (Exception e)
                            {
                                NotifyException(e, logger);
                                bRet = false;
                            }
                        }
                    }
                }

                #endregion

                return bRet;
            }
            catch (Exception e)
            {
                // Any error outside the per-file handlers, such as failing to enumerate a folder,
                // is reported and the method returns false.
                NotifyException(e, logger);
            }

            return false;
        }

        public bool RenameThumbnails(String folder, String oldType, String newType, IOutputLogger logger)
        {
            try
            {
                bool bRet = true;

                if (Directory.Exists(folder))
                {
                    List<String> listFiles = Directory.EnumerateFiles(folder).ToList<String>();

                    foreach (String file in listFiles)
                    {
                        String fileName = Path.GetFileName(file);

                        // The name must be strictly longer than oldType and start with it,
                        // compared case-sensitively; a file named exactly "ParticleSystem" is left
                        // alone.
                        if (oldType.Length < fileName.Length && fileName.Substring(0, oldType.Length) == oldType)
                        {
                            // Keeps everything after the prefix, so "ParticleSystem_Fire.png"
                            // becomes "ParticleEffect_Fire.png" in the same folder.
                            String newPath = newType + fileName.Substring(oldType.Length, fileName.Length - oldType.Length);

                            try
                            {
                                MoveFile(file, folder + '/' + newPath, logger);
                            }
                            catch (Exception e)
                            {
                                NotifyException(e, logger);
                                bRet = false;
                            }
                        }
                    }
                }

                // True also when the folder does not exist or no file name matched.
                return bRet;
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
            }

            return false;
        }

        #endregion
    }
}
