/*
 * Renames every PopcornProject.xml under a folder to PopcornProject.pkproj and points the user
 * project file at the new name. Each file goes through the same order of steps: delete the target,
 * copy, update projectUserPath, then delete the original. A failure on one file is reported and
 * makes the result false, without stopping the rest.
 */
using System;
using System.IO;
using System.Windows;
using HHTools.Utils;
using HHTools.Resources;

namespace HHTools
{
    public class ConversionAction_30069 : ConversionAction
    {
        public ConversionAction_30069()
            : base(1, 10, 0, 30069, false)
        { }

        public override string Description()
        {
            return "    Changed project extensions : PopcornProject.xml -> PopcornProject.pkproj";
        }

        delegate bool _ValidateFileForReplacement(string path);

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            // A missing folder, a null path included, leaves nothing to rename and counts as
            // success.
            if (!Directory.Exists(basePath))
                return true;

            bool bRet = true;
            foreach (string sFile in Directory.EnumerateFiles(basePath, "PopcornProject.xml", SearchOption.AllDirectories))
            {
                var sFileFixed = sFile.Replace("\\", "/");

                try
                {
                    // PopcornProject.xml becomes PopcornProject.pkproj in the same folder.
                    var changedPath = Path.ChangeExtension(sFileFixed, "pkproj");

                    try
                    {
                        // Delete previous file if it exists
                        DeleteFile(changedPath, logger);

                        // Copy rename file
                        CopyFileTo(sFileFixed, changedPath, logger);

                        // Updated projectUserPath
                        if (projectUserPath != null)
                        {
                            // The user file is rewritten once for each project file found. The
                            // replacement only touches ProjectPath entries ending in .xml, so
                            // later passes find nothing left to change.
                            string sProjectUserFileData = System.IO.File.ReadAllText(projectUserPath);
                            sProjectUserFileData = sProjectUserFileData.Replace(".xml</ProjectPath>", ".pkproj</ProjectPath>");
                            WriteFile(projectUserPath, sProjectUserFileData, logger);
                        }
                        
                        // Delete old file
                        DeleteFile(sFileFixed, logger);
                    }
                    catch (Exception e)
                    {
                        // Any exception skips the remaining steps, so the original .xml is deleted
                        // only when the copy and the user-file update have succeeded.
                        NotifyException(e, logger);
                        bRet = false;
                    }
                }
                catch (Exception e)
                {
                    NotifyException(e, logger);
                    bRet = false;
                }
            }

            return bRet;
        }
    }
}
