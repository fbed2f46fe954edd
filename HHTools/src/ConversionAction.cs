/*
 * Base class for one upgrade step tied to a four-part version. It checks whether the current
 * project needs this step by comparing its Revision with the package revision Editor reports for
 * the project folder. It exposes that result and formatted version strings as properties for WPF
 * binding. Process writes a log banner and then calls the virtual OnProcess, where a subclass does
 * its work with the file helpers here. Each helper logs the operation and runs the user's
 * configured shell commands before and/or after it; these are read from
 * Editor.m_ProjectSettings.GlobalSettings on every call. UpdateFile_HBOVersioned reads a file,
 * checks its "Version = x;" header, lets the virtual UpgradeFileTxt_HBO transform the text, and
 * rewrites the file with this action's version only when the text changed.
 */
using System;
using System.Linq;
using System.IO;
using HHTools.Utils;
using System.Windows;

namespace HHTools
{
    /// <summary>
    /// ConversionAction. When a project doesn't match with the version of the DLL(s) installed and used by those projects, we want to upgrade them !
    /// </summary>
    public class ConversionAction : DependencyObject
    {
        public ConversionAction(Version version, bool requiresRuntimeSDKUpgrade)
        {
            Revision = version;
            RequiresRuntimeSDKUpgrade = requiresRuntimeSDKUpgrade;
        }

        /// <summary>
        /// System.Version throws ArgumentOutOfRangeException when any part is negative, so all four
        /// values passed here must be zero or more.
        /// </summary>
        public ConversionAction(int major, int minor, int patch, int rev, bool requiresRuntimeSDKUpgrade)
        {
            Revision = new Version(major, minor, patch, rev);
            RequiresRuntimeSDKUpgrade = requiresRuntimeSDKUpgrade;
        }

        /// <summary>
        /// Expects all four parts to be set. A part left unset in System.Version reads as -1 and
        /// appears as "-1" in the strings.
        /// </summary>
        public Version                             	Revision;

        public int VersionMajor
        {
            get { return Revision.Major; }
        }
        public int VersionMinor
        {
            get { return Revision.Minor; }
        }
        /// <summary>
        /// The patch number is the third part, which System.Version calls Build.
        /// </summary>
        public int VersionPatch
        {
            get { return Revision.Build; }
        }
        public int VersionRevision
        {
            get { return Revision.Revision; }
        }

        public Version VersionBuild
        {
            get { return new Version(Revision.Major, Revision.Minor, Revision.Build, 0); }
        }

        // Text description of the ConversionAction
        public string                               DescriptionString { get { return Description(); } }


        /// <summary>
        /// RequiresRuntimeSDKUpgrade : \internal used when updating projects. Describes if the upgrader will modify C# files in the project
        /// </summary>
        public bool                                 RequiresRuntimeSDKUpgrade;

        // Returns true if this action should upgrade the project.
        #region upgrader
        
        public string        VersionString()
        {
            return VersionMajor.ToString() + "." + VersionMinor.ToString() + "." + VersionPatch.ToString() + "." + VersionRevision.ToString();
        }
        // A file header older than this action; versions are compared numerically when the header parses, otherwise as strings.
        public bool          IsOlderVersion(string header)
        {
            return Version.TryParse(header, out Version vFile) ? vFile < Revision : header.CompareTo(VersionString()) < 0;
        }

        public Visibility UpdateProjectButtonVisibility
        {
            get
            {
                if (IsOutOfDate())
                    return Visibility.Visible;
                // Hidden rather than Collapsed keeps the button's layout space when the project is
                // already current.
                return Visibility.Hidden;

            }
        }
        
        public bool         WillUpgrade(Version revision)
        {
            // Strict comparison, so a project already at exactly this revision is not upgraded. An
            // unset part counts as lower than 0, so 1.2 is less than 1.2.0.
            return Revision > revision;
        }

        public string ForegroundColor
        {
            get
            {
                // Editor is queried again on every read of this property, so the value follows the
                // project folder currently set.
                Version version = Editor.GetPackageRevisionID(Editor.m_ProjectSettings.ProjectFolder);
                // The first color string is returned when this action's Revision is newer than the
                // project's.
                if (WillUpgrade(version))
                    return "#FFDD3015";
                return "#FF24ff00";
            }
        }

        public bool         IsOutOfDate()
        {
            // Same test as ForegroundColor; UpdateProjectButtonVisibility is built on this result.
            Version version = Editor.GetPackageRevisionID(Editor.m_ProjectSettings.ProjectFolder);
            return WillUpgrade(version);
        }

        public string BuildVersionString()
        {
            return VersionMajor.ToString() + "." + VersionMinor.ToString() + "." + VersionPatch.ToString();
        }

        public string BuildFullVersionString()
        {
            // Produces the same text as VersionString().
            return VersionMajor.ToString() + "." + VersionMinor.ToString() + "." + VersionPatch.ToString() + "." + VersionRevision.ToString();
        }

        public string FullVersionString
        {
            // Wraps BuildFullVersionString so it can be bound, and Process uses it in its log
            // banner.
            get { return BuildFullVersionString(); }
        }

        public string RequiresRuntimeSDKUpgradeString
        {
            get
            {
                // Label text for RequiresRuntimeSDKUpgrade.
                if (RequiresRuntimeSDKUpgrade)
                    return "Requires runtime SDK upgrade";
                else
                    return "Editor-only";
            }
        }

        public bool         Process(Version lastRevision, string basePath, string projectUserPath, IOutputLogger logger)
        {
            // The banner is logged before OnProcess runs, so this action's own messages follow it
            // in the log.
            logger.AddMessageLog(ELogSeverity.Info, "ProcessUpgrader " + this.FullVersionString, "--------------------------------------");

            // Whatever OnProcess returns is passed back unchanged.
            return OnProcess(basePath, projectUserPath, logger);
        }

        public virtual bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            // The default does nothing and reports success; subclasses override it with the actual
            // upgrade work.
            return true;
        }

        public virtual string Description()
        {
            // DescriptionString reads this, so the default shows as empty text.
            return "";
        }

        /// <summary>
        /// Placeholder in configured command lines; it is replaced with the affected path wrapped
        /// in single quotes.
        /// </summary>
        private static string kToken_FilePath = "$(FilePath)";

        public void DeleteFile(string file, IOutputLogger logger)
        {
            // An absent file is skipped without logging or running any hook.
            if (System.IO.File.Exists(file))
            {
                logger.AddMessageLog(ELogSeverity.Info, Revision.ToString(), "Deleting file : " + file);
                // The pre-remove hook sees the file still present, and the post-remove hook runs
                // only after deletion has returned.
                RunCommandLineBeforeDeleting(file);
                FileOperations.DeleteFileOrFolder(file, false);
                RunCommandLineAfterDeleting(file);
            }
        }

        public void DeleteDirectory(string directory, IOutputLogger logger)
        {
            // Same order as DeleteFile, with the directory path passed to both hooks.
            if (Directory.Exists(directory))
            {
                logger.AddMessageLog(ELogSeverity.Info, Revision.ToString(), "Deleting directory : " + directory);
                RunCommandLineBeforeDeleting(directory);
                FileOperations.DeleteFileOrFolder(directory, false);
                RunCommandLineAfterDeleting(directory);
            }
        }

        public void CreateDirectoryIFN(string dirPath, IOutputLogger logger)
        {
            // The creation hooks run only for a directory that did not exist yet.
            // Directory.CreateDirectory also creates missing parent folders, but the hooks receive
            // only dirPath.
            if (!Directory.Exists(dirPath))
            {
                logger.AddMessageLog(ELogSeverity.Info, Revision.ToString(), "Creating directory : " + dirPath);
                RunCommandLineBeforeCreating(dirPath);
                Directory.CreateDirectory(dirPath);
                RunCommandLineAfterCreating(dirPath);
            }
        }

        public void CopyFileTo(string inPath, string outPath, IOutputLogger logger)
        {
            // There is no existence check. A missing inPath makes File.Copy throw, and the
            // exception goes to the caller.
            logger.AddMessageLog(ELogSeverity.Info, Revision.ToString(), "Copying file from : " + inPath + " to : " + outPath);
            RunCommandLineBeforeCreating(outPath);
            // Overwrite is true, so an existing outPath is replaced, and the add hooks still run
            // for it.
            System.IO.File.Copy(inPath, outPath, true);
            RunCommandLineAfterCreating(outPath);
        }

        public void MoveFile(string inPath, string outPath, IOutputLogger logger)
        {
            // Both pre-hooks run before the move and both post-hooks after it.
            RunCommandLineBeforeDeleting(inPath);
            RunCommandLineBeforeCreating(inPath);
            logger.AddMessageLog(ELogSeverity.Info, Revision.ToString(), "Moving file " + inPath + " to " + outPath);
            // File.Move throws if outPath already exists; nothing is overwritten.
            System.IO.File.Move(inPath, outPath);            
            RunCommandLineAfterDeleting(inPath);
            RunCommandLineAfterCreating(outPath);
        }

        public void WriteFile(string filePath, string content, IOutputLogger logger)
        {
            logger.AddMessageLog(ELogSeverity.Info, Revision.ToString(), "Writing file : " + filePath);

            // A StreamWriter opened with only a path replaces any existing content and writes
            // UTF-8 without a byte-order mark.
            using (TextWriter writer = new StreamWriter(filePath))
            {
                writer.Write(content);
                writer.Close();
            }
            // Runs after the writer is disposed, so the hook sees the complete file. The matching
            // pre-upgrade hook is run by UpdateFile_HBOVersioned before it reads the file.
            RunCommandLineAfterUpgrading(filePath);
        }

        protected void      RunCommandLineBeforeDeleting(string filePath)
        {
            // All six hook methods follow this pattern. They return quietly when there are no
            // global settings or the configured command is null or empty.
            if (Editor.m_ProjectSettings.GlobalSettings==null)
                return;
            string   commadLine = Editor.m_ProjectSettings.GlobalSettings.PreRemoveFileCommandLine;
            if (string.IsNullOrEmpty(commadLine))
                return;
            // Replace substitutes every occurrence, e.g. "tool rm $(FilePath)" becomes "tool rm
            // 'C:\p\a.cs'". A command without the token still runs, but with no path.
            if (commadLine.Contains(kToken_FilePath))
            {
                commadLine = commadLine.Replace(kToken_FilePath, "'" + filePath + "'");
            }
            Utils.Command.RunCommandLine(commadLine);
        }
        protected void      RunCommandLineAfterDeleting(string filePath)
        {
            if (Editor.m_ProjectSettings.GlobalSettings == null)
                return;
            // Uses the post-remove command, run after a file or directory was deleted or moved
            // away.
            string   commadLine = Editor.m_ProjectSettings.GlobalSettings.PostRemoveFileCommandLine;
            if (string.IsNullOrEmpty(commadLine))
                return;
            if (commadLine.Contains(kToken_FilePath))
            {
                commadLine = commadLine.Replace(kToken_FilePath, "'" + filePath + "'");
            }
            Utils.Command.RunCommandLine(commadLine);
        }

        protected void      RunCommandLineBeforeCreating(string filePath)
        {
            if (Editor.m_ProjectSettings.GlobalSettings == null)
                return;
            // Uses the pre-add command, run before a file or directory is created, copied or
            // moved.
            string   commadLine = Editor.m_ProjectSettings.GlobalSettings.PreAddFileCommandLine;
            if (string.IsNullOrEmpty(commadLine))
                return;
            if (commadLine.Contains(kToken_FilePath))
            {
                commadLine = commadLine.Replace(kToken_FilePath, "'" + filePath + "'");
            }
            Utils.Command.RunCommandLine(commadLine);
        }
        protected void      RunCommandLineAfterCreating(string filePath)
        {
            if (Editor.m_ProjectSettings.GlobalSettings == null)
                return;
            // Uses the post-add command, run after a file or directory is created, copied or
            // moved.
            string   commadLine = Editor.m_ProjectSettings.GlobalSettings.PostAddFileCommandLine;
            if (string.IsNullOrEmpty(commadLine))
                return;
            if (commadLine.Contains(kToken_FilePath))
            {
                commadLine = commadLine.Replace(kToken_FilePath, "'" + filePath + "'");
            }
            Utils.Command.RunCommandLine(commadLine);
        }

        protected void      RunCommandLineBeforeUpgrading(string filePath)
        {
            if (Editor.m_ProjectSettings.GlobalSettings == null)
                return;
            // Uses the pre-upgrade command, run before a file is read for upgrading, so changes
            // the command makes are what gets read.
            string   commadLine = Editor.m_ProjectSettings.GlobalSettings.PreUpgradeCommandLine;
            if (string.IsNullOrEmpty(commadLine))
                return;
            if (commadLine.Contains(kToken_FilePath))
            {
                commadLine = commadLine.Replace(kToken_FilePath, "'" + filePath + "'");
            }
            Utils.Command.RunCommandLine(commadLine);
        }
        protected void      RunCommandLineAfterUpgrading(string filePath)
        {
            if (Editor.m_ProjectSettings.GlobalSettings == null)
                return;
                // Uses the post-upgrade command, run by WriteFile after the new text is on disk.
                string commadLine = Editor.m_ProjectSettings.GlobalSettings.PostUpgradeCommandLine;
            if (string.IsNullOrEmpty(commadLine))
                return;
            if (commadLine.Contains(kToken_FilePath))
            {
                commadLine = commadLine.Replace(kToken_FilePath, "'" + filePath + "'");
            }
            Utils.Command.RunCommandLine(commadLine);
        }

        protected void      NotifyException(Exception e, IOutputLogger logger)
        {
            // Only the message is logged, tagged with Revision; the stack trace and inner
            // exceptions are not.
            logger.AddMessageLog(ELogSeverity.Error, Revision.ToString(), e.Message);
        }

        protected virtual string     UpgradeFileTxt_HBO(string filePath, string fileTxt, IOutputLogger logger)
        {
            // Returning the text unchanged makes UpdateFile_HBOVersioned skip the write. Overrides
            // receive the whole file including any header. Their result is cut at the old header's
            // ';' position, so text up to that position should stay as it was.
            return fileTxt;
        }

        protected bool UpdateFile_HBOVersioned(string filePath, IOutputLogger logger)
        {
            // Uses this action's own revision as the threshold.
            return UpdateFile_HBOVersioned(filePath, logger, Revision);
        }

        /// <summary>
        /// Returns false only when an exception was caught and logged; it also returns true when
        /// nothing needed changing.
        /// </summary>
        protected bool UpdateFile_HBOVersioned(string filePath, IOutputLogger logger, Version revision)
        {
            try
            {
                RunCommandLineBeforeUpgrading(filePath);

                string fileTxt = System.IO.File.ReadAllText(filePath);
                string original = fileTxt;

                string versionkw = "Version";
                string kw = "";
                string version = "";
                bool versionTooOld = true;
                int curPos = 0;
                // A header is recognised only when the file starts exactly with "Version = ".
                // Other spacing, such as "Version=1.0;", counts as no header.
                if (fileTxt.StartsWith("Version = "))
                {
                    // curPos is the first ';' in the whole file, at least 10 when found because
                    // the prefix contains none. Without a ';' it stays -1 and the file is treated
                    // as having no header.
                    curPos = original.IndexOf(";");
                    if (curPos > 0)
                    {
                        version = original.Substring(0, curPos);
                        version = System.Text.RegularExpressions.Regex.Replace(version, @"\s+", "");
                        
                        // Always "Version" here, since the prefix already matched; a non-empty kw
                        // later tells the rewrite to replace the old header.
                        kw = version.Substring(0, versionkw.Length);
                        int equalPos = version.IndexOf("=");
                        version = version.Substring(equalPos + 1, version.Length - equalPos - 1);
                        versionTooOld = false;
                    }
                }
                // The new header always carries this action's Revision, even when another
                // threshold revision was passed in.
                string versionString = VersionString();

                // Without a header, the short-circuit skips Version.Parse and the file is always
                // offered for upgrade. Versions compare part by part, so 1.12 is newer than 1.9.
                if (versionTooOld || (Version.Parse(version) < revision))
                {
                    fileTxt = UpgradeFileTxt_HBO(filePath, fileTxt, logger);
                    
                    // If the text is unchanged, nothing is rewritten and any old header stays as
                    // it was.
                    if (fileTxt != original)
                    {
                        fileTxt = "Version = " + versionString + ";" + (kw.CompareTo(versionkw) != 0 ? "\n" :"") + fileTxt.Substring(kw.CompareTo(versionkw) != 0 ? 0 : curPos + 1);
                        
                        WriteFile(filePath, fileTxt, logger);
                    }
                }        
            }
            catch (Exception e)
            {
                // Catches failures from the hooks, reading, parsing, the transform and writing
                // alike.
                NotifyException(e, logger);
                return false;
            }
            return true;
        }

        #endregion //upgrader

    }
}
