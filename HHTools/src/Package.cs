/*
 * Imports and exports package zip archives for a project. Package.Import opens the archive and
 * hands it to a PackageImporter, whose Import extracts everything into a random temporary folder.
 * The extraction is AsyncImport, run as the process of a progress dialog. Import then lets the
 * user pick items and copies them into the project folder, remapping paths when the package's
 * folder layout differs. AsyncImport checks that each entry stays inside the extraction folder,
 * runs the package upgrade when a LastRevision.txt is present, compares coordinate systems and
 * units, and fills the fields that Import reads afterwards. Export lets the user choose dependency
 * entries, adds LastRevision.txt, and writes the chosen files into a .pkkg zip.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HHTools.Utils;

namespace HHTools
{
    /// <summary>
    /// AsyncImport fills CopyFiles, InitialFileList, SrcProj, NeedsPathRemap, ReplaceCount and
    /// SortedItemList, and Import reads them once the progress dialog has returned.
    /// </summary>
    class PackageImporter
    {
        /// <summary>
        /// Opened by Package.Import and only read here; extraction and the containment checks use
        /// it.
        /// </summary>
        private ZipFile _Zip;
        /// <summary>
        /// Temporary extraction folder, set at the start of Import and restored to its previous
        /// value at the end.
        /// </summary>
        private string _ExtractPath;


        /// <summary>
        /// Set to false when extraction fails, the package is judged incompatible, the upgrade call
        /// returns false, or the user cancels the coordinate-system warning; Import then copies
        /// nothing.
        /// </summary>
        public bool CopyFiles = true;
        public HHTools.Resources.ProjectLocalSettings _Prj;
        public string _AbsPath;
        public string _OutAbsProjectDir;
        public string _PackagePath;
        public AsyncProgression _ProgressWindow;

        /// <summary>
        /// Absolute paths of the extracted files, minus the project file when one was loaded; its
        /// count is the total shown in the success message.
        /// </summary>
        public List<string> InitialFileList;
        /// <summary>
        /// Relative paths the user selected; it stays null when the selection dialog is canceled,
        /// which skips copying.
        /// </summary>
        public List<string> FileList;
        /// <summary>
        /// True when any of the cache, config, thumbnails or templates folders differ between the
        /// package project and the destination project.
        /// </summary>
        public bool NeedsPathRemap;

        public HHTools.Resources.PopcornProject SrcProj;
        public HHTools.Resources.PopcornProject DstProj;

        /// <summary>
        /// Number of listed files whose computed destination already exists.
        /// </summary>
        public int ReplaceCount;

        public PackageSortedItemList SortedItemList;
        // _AbsPath is where assets are expected to be located ( = project folder), 
        // _OutAbsProjectDir is where pkfx file is located 
        // ( = project folder if it exists in package, otherwise equal to _AbsPath)

        public PackageImporter(HHTools.Resources.ProjectLocalSettings prj, ZipFile zip, string packagePath, string absPath, string outAbsProjectDir)
        {
            _Prj = prj; 
            _Zip = zip;
            _AbsPath = absPath; 
            _PackagePath = packagePath; 
            _OutAbsProjectDir = outAbsProjectDir;

            InitialFileList = null;
            FileList = null;
            CopyFiles = true;
            NeedsPathRemap = false;

            SrcProj = null;
            // Null when no project is open; the code that reads DstProj runs only inside the _Prj
            // != null branch or behind NeedsPathRemap, which only that branch sets.
            DstProj = _Prj?.GlobalSettings;

            ReplaceCount = 0;
            // With a null project the list has no thumbnail or cache folder rules.
            SortedItemList = new PackageSortedItemList(_Prj);
        }

        /// <summary>
        /// Converts the extracted fraction to a percentage, e.g. 30 of 120 entries gives 25. A zero
        /// total is skipped to avoid dividing by zero, and exceptions are swallowed so a progress
        /// failure cannot abort extraction.
        /// </summary>
        private void _OnProgressChanged(object sender, ExtractProgressEventArgs e)
        {
            try
            { 
                if (e.EntriesTotal != 0)
                {
                    float totalPrc = (float)e.EntriesExtracted / (float)e.EntriesTotal;
                    string entryName = (e.CurrentEntry != null ? e.CurrentEntry.FileName : "");
                    _ProgressWindow.ReportProgress("Extracting:", entryName, 100 * totalPrc);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Later matches overwrite earlier ones, and the counts reveal duplicates. When nothing
        /// matches, the rootPath-based defaults remain. A failing file is skipped; if listing the
        /// folder fails, outFileList stays null.
        /// </summary>
        public void ListAllFiles(string rootPath, out List<string> outFileList, out string projectPath, out string revIdPath, out int projectFilesCount, out int revisionFilesCount)
        {
            outFileList = null;
            projectPath = rootPath + "\\PopcornProject.pkproj";
            revIdPath = rootPath + "\\LastRevision.txt";
            projectFilesCount = 0;
            revisionFilesCount = 0;

            try
            {
                outFileList = UTPath.GetRecursiveFilesInDirectory(rootPath);
                foreach (string fpath in outFileList)
                {
                    try
                    {
                        FileAttributes fattr = System.IO.File.GetAttributes(fpath);
                        if (fattr.HasFlag(FileAttributes.ReadOnly))
                            System.IO.File.SetAttributes(fpath, fattr & ~FileAttributes.ReadOnly); // Try to remove read-only flag
                        string ext = Path.GetExtension(fpath);
                        string filename = Path.GetFileName(fpath);
                        // Either a .pkproj file or a file named PopcornProject.xml counts as the
                        // project file.
                        if (ext == ".pkproj" || filename == "PopcornProject.xml")
                        {
                            projectPath = fpath;
                            ++projectFilesCount;
                        }
                        else if (filename == "LastRevision.txt")
                        {
                            revIdPath = fpath;
                            ++revisionFilesCount;
                        }
                    }
                    catch {}
                }
            }
            catch {}
        }

        /// <summary>
        /// The parameter is not used; progress goes through _ProgressWindow, which Import sets
        /// before showing the dialog.
        /// </summary>
        public void AsyncImport(AsyncProgression _unused)
        {
            // Keeps culture-sensitive number parsing and formatting on this thread independent of
            // the user's locale while settings are loaded.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            try
            {
                // Every entry is checked before anything is written, so one name that resolves
                // outside the folder (for example through '..' segments) aborts the whole
                // extraction.
                foreach (ZipEntry entry in _Zip)
                {
                    if (!_IsInsideFolder(_ExtractPath, Path.Combine(_ExtractPath, entry.FileName)))
                        throw new IOException("Package entry outside of extraction folder: " + entry.FileName);
                }
                _Zip.ExtractProgress += _OnProgressChanged;
                // The folder name is freshly randomized, so overwriting only affects duplicate
                // entries within the archive.
                _Zip.ExtractAll(_ExtractPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
            }
            catch
            {
                // Any failure, including a rejected entry, ends here; Import then skips selection
                // and copying and deletes the folder.
                MessageBox.Show("Failed extracting files to folder:\n\"" + _ExtractPath + "\"\nMake sure you have the required access rights.", "Failed importing package", MessageBoxButton.OK, MessageBoxImage.Error);
                CopyFiles = false;
                return;
            }

            _ProgressWindow.ReportProgress("Finalizing...", "", 100);

            // Check the number of PopcornProject.pkproj files in zip file, and find the path of zip file
            string projectPath;	// Absolute path to .pkproj
			string revIdPath = null;
			int projectFilesCount = 0;
			int revisionFilesCount = 0;
			// First scan, only to locate the project and revision files.
			ListAllFiles(_ExtractPath, out InitialFileList, out projectPath, out revIdPath, out projectFilesCount, out revisionFilesCount);
            if (projectFilesCount > 1 || revisionFilesCount > 1)
                MessageBox.Show("More than one '*.pkproj' or 'LastRevision.txt' project files were found in the package.\n" +
                                "This is suspicious. only the last ones found will be used", "Warning !", MessageBoxButton.OK, MessageBoxImage.Warning);

            string beginOfPath = "";   // Path that represents the start of package data in zip file
            // beginOfPath gets one "../" per '/' in the project file's relative path, e.g.
            // "Data/Proj/PopcornProject.pkproj" has two and gives "../../".
            string relativeProjPath = UTPath.Relativize(_ExtractPath, projectPath);
            int iPathStart = relativeProjPath.Split('/').Length - 1;
            while (iPathStart-- > 0) beginOfPath += "../";
            // _AbsPath is concatenated without a separator, so it must already end with one.
            string oldPackDataPath = _AbsPath + relativeProjPath;
            // The folder the package's project file maps to under _AbsPath, with a trailing '/'.
            _OutAbsProjectDir = UTPath.NormalizePath(System.IO.Path.GetDirectoryName(oldPackDataPath)) + "/";

            // When deleting caches, pkproj will be deleted too, then outAbsProjectDir = absPath
            if (System.IO.File.Exists(revIdPath))
            {
                string projDir = Path.GetDirectoryName(projectPath);
                // The global settings temporarily point at the extracted project so the upgrade
                // works on it. The finally block restores them even if the upgrade throws.
                var backup = Editor.m_ProjectSettings;

                try
                {
                Editor.m_ProjectSettings = new Resources.ProjectLocalSettings("")
                {
                    ProjectPath = projectPath,
                    GlobalSettings = { RootLocation = beginOfPath }
                };

                // Without an open project, the package is assumed compatible.
                CopyFiles = _Prj?.IsPackageCompatible(projDir, _ExtractPath) ?? true;

                if (CopyFiles)
                {
                    // The upgrade's result decides whether anything will be copied.
                    CopyFiles = Editor.UpgradePackageIFN(src_projectDir: projDir,
                                                         src_projectPath: null, 
                                                         src_unpackedPath: _ExtractPath,
                                                         src_packedPath: _PackagePath,
                                                         upgradeErrorHandler: Editor.UpgradePackageImportPackageErrorHandler,
                                                         logScope: new Utils.NullLogger(),
                                                         editorRevision: Editor.Revision);
                }

                // Removed so the revision file is neither listed nor copied into the project.
                FileOperations.DeleteFileOrFolder(revIdPath, true);
                }
                finally
                {
                Editor.m_ProjectSettings = backup;
                }
            }

            // Became invalid after potential upgrade was run
            projectPath = null;
            // Second scan after the upgrade; the revision outputs are discarded.
            projectFilesCount = 0;
            string noneToCompare1 = null;

            ListAllFiles(_ExtractPath, out InitialFileList, out projectPath, out noneToCompare1, out projectFilesCount, out revisionFilesCount);

            bool diffCoordinateSystem = false;
            // Without a project file or an open project, SrcProj stays null and there is no
            // remapping and no coordinate warning.
            if (projectFilesCount != 0 && _Prj != null)
            {
                // Do not sort and copy PopcornProject.pkproj 
                InitialFileList.Remove(projectPath);

                // Any failure loading the package settings is ignored and leaves CopyFiles
                // unchanged.
                try
                {
                    // Load package settings
                    HHTools.Resources.ProjectLocalSettings projLocSet = new Resources.ProjectLocalSettings(_Prj.ProjectName);
                    projLocSet.ProjectPath = projectPath;
                    // Reads the package's own global settings from its project file.
                    projLocSet.LoadGlobalSettingsIFP();

                    SrcProj = projLocSet.GlobalSettings;
                    bool cacheCompat = SrcProj.CacheFolderPath == DstProj.CacheFolderPath;
                    bool configCompat = SrcProj.ConfigFolderPath == DstProj.ConfigFolderPath;
                    bool thumbCompat = SrcProj.ThumbnailsFolderPath == DstProj.ThumbnailsFolderPath;
                    bool templCompat = SrcProj.TemplatesFolderPath == DstProj.TemplatesFolderPath;

                    diffCoordinateSystem = SrcProj.AxisSystem != DstProj.AxisSystem;
                    bool diffUnits = SrcProj.ScaleFactor != DstProj.ScaleFactor;

                    NeedsPathRemap = !cacheCompat || !configCompat || !thumbCompat || !templCompat;

                    // The warning is only asked while a copy is still planned; anything but OK
                    // cancels the copy.
                    if (CopyFiles && (diffCoordinateSystem || diffUnits))
					{
                        if (MessageBox.Show("The package you are about to import has a different coordinate system than your destination project.\n\n" +
                            "Some effects might not appear the same way as they were designed.\n\n" +
                            "The package:  " + HHTools.Resources.PopcornProject.AxisSystemToFriendlyString(SrcProj.AxisSystem) + ", Units = " + SrcProj.ScaleFactor + " meter" + (SrcProj.ScaleFactor != 1.0 ? "s" : "") +
                            "\nYour project:  " + HHTools.Resources.PopcornProject.AxisSystemToFriendlyString(DstProj.AxisSystem) + ", Units = " + DstProj.ScaleFactor + " meter" + (DstProj.ScaleFactor != 1.0 ? "s" : "") + "\n",
                            "Mismatching coordinate systems", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                        {
                            CopyFiles = false;
                        }
					}
                }
                catch {}
            }

            if (CopyFiles)
            {
                // Rebuild thumbnails and disable overwrite when already exist 
                foreach (string fpath in InitialFileList)
                {
                    // A value of -1 marks a file that no longer exists.
                    long fsize = -1;
                    if (System.IO.File.Exists(fpath))
                    {
                        FileInfo fileInfo = new FileInfo(fpath);
                        fsize = fileInfo.Length;
                    }

                    string relSrcPath = UTPath.Relativize(_ExtractPath, fpath);
                    string relDstPath = relSrcPath;
                    // Uses the same remapping as the copy step in Import, so ReplaceCount and the
                    // new/existing flag match the real targets.
                    if (NeedsPathRemap && SrcProj != null)
                    {
                        relDstPath = DstProj.RelocateResourcePath(SrcProj, relSrcPath);
					}
                    string fullDstPath = _AbsPath + relDstPath;
                    bool dstExists = System.IO.File.Exists(fullDstPath);
                    if (dstExists)
                        ReplaceCount++;

                    // The tuple holds the relative source path, true when the destination does not
                    // exist yet, and the size.
                    SortedItemList.Add(new Tuple<string, bool, int>(relSrcPath, !dstExists, (int)fsize));
                }
                SortedItemList.Sort();
            }
        }

        /// <summary>
        /// Resolves both paths and compares prefixes ignoring case. The base gets exactly one
        /// trailing separator, so "C:\proj2\x" does not pass for base "C:\proj". An empty base
        /// means the current directory.
        /// </summary>
        private static bool _IsInsideFolder(string baseFolder, string path)
        {
            string fullBase = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Import a zip file 
        /// </summary>
        public bool Import()
        {
            // ---- Extract all files from zip file ----

            string oldExtractPath = _ExtractPath;
            try
            {
                // A failure here only shows a message.
                _ExtractPath = Path.GetTempPath() + "PKFXTMP_" + Path.GetRandomFileName();
            }
            catch
            {
                MessageBox.Show("Failed getting temporary path.", "Failed importing package", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Force precision to single point precision
            Utils.Tools.RoundToFloatPrecision(0.0F);

            // ShowDialog blocks until AsyncImport finishes, so the fields it fills are ready
            // afterwards.
            var ap = new AsyncProgression("Importing Assets");
            _ProgressWindow = ap;
            ap.AsyncProcess = AsyncImport;
            ap.ShowDialog();
            _ProgressWindow = null;

            bool ret = false;
            if (CopyFiles)
            {
                ItemCheckList fileListWindow = new ItemCheckList("Please select the items you wish to import: (" + ReplaceCount + (ReplaceCount == 1 ? " conflicting item" : " conflicting items") + (ReplaceCount == 0 ? ")" : " not selected)"), SortedItemList.itemList , true);
                fileListWindow.ShowDialog();
                // A canceled dialog leaves FileList null, so nothing is copied and false is
                // returned.
                if (!fileListWindow.m_Canceled)
                    FileList = fileListWindow.FilteredItems();
                
				if (FileList != null)
                { 
					List<string> failedFiles = new List<string>();
					string failedFilesMessage = "";
					foreach (string zipFilePath in FileList)
					{
						string srcPath, dstPath;
						srcPath = zipFilePath;	// Relative path in ZIP
						dstPath = srcPath;
						if (NeedsPathRemap)
							dstPath = DstProj.RelocateResourcePath(SrcProj, zipFilePath);

						string fullTempPath = UTPath.Join(_ExtractPath, srcPath);		// Absolute path to package contents in temp location
						string fullDstPath = _AbsPath + dstPath;						// Absolute path

						string fullDstFolder = Path.GetDirectoryName(fullDstPath);

						try
						{
							// Checked again because a relocated path could point outside the
							// project folder.
							if (!_IsInsideFolder(_AbsPath, fullDstPath))
								throw new IOException("Destination outside of project folder: " + fullDstPath);
							// File.Copy without overwrite throws when the destination exists, so
							// the old file is deleted first.
							if (System.IO.File.Exists(fullDstPath))
								Utils.FileOperations.DeleteFileOrFolder(fullDstPath, true);
							if (!Directory.Exists(fullDstFolder))
								Directory.CreateDirectory(fullDstFolder);
							System.IO.File.Copy(fullTempPath, fullDstPath);
						}
						catch
						{
							// Only the first eight names go into the message; "..." is appended
							// when eight or more failed.
							if (failedFiles.Count < 8)
								failedFilesMessage += "\n" + zipFilePath;
							failedFiles.Add(zipFilePath);
						}
					}

					if (failedFiles.Count != 0)
					{
						if (failedFiles.Count >= 8)
							failedFilesMessage += "\n...";
						MessageBox.Show(failedFiles.Count + " items were not copied:\n" + failedFilesMessage + "\n\n" + 
							"Please check these files have write-access.", "Error during import",
							MessageBoxButton.OK, MessageBoxImage.Error);
					}
					else
					{
						// For example, 10 listed and 7 chosen gives "7/10 items successfully
						// imported." and "3/10 items ignored.".
						MessageBox.Show(InitialFileList.Count == FileList.Count ?
                            "All items successfully imported." :
                            (FileList.Count + "/" + InitialFileList.Count + " items successfully imported." +
                            "\n" + (InitialFileList.Count - FileList.Count) + "/" + InitialFileList.Count + " items ignored."),
                            "Success", MessageBoxButton.OK, MessageBoxImage.None);
					}

					// True once a selection was processed, even if some copies failed.
					ret = true;
				}
            }
            // The temporary extraction folder is removed and the previous extract path restored.
            FileOperations.DeleteFileOrFolder(_ExtractPath, true);
            _ExtractPath = oldExtractPath;
            return ret;
        }
    }

    class Package
    {
        /// <summary>
        /// Import a Popcorn FX package from a zip file
        /// </summary>
        /// <param name="prj">The current project settings</param>
        /// <param name="packagePath">The absolute path of the zip file</param>
        public static bool Import( HHTools.Resources.ProjectLocalSettings prj, string packagePath)
        {
            // Imports into the open project's root folder; the project directory result is
            // discarded.
            string absolutePackPath = prj.RootProjectFolder;
            string unusedOut = null;
            return Import(prj, packagePath, absolutePackPath, out unusedOut);
        }
        public static bool Import(HHTools.Resources.ProjectLocalSettings prj, string packagePath, string absolutePackPath, out string outAbsProjectDir)
        {
            // Keeps the target folder as the result if opening or importing throws.
            outAbsProjectDir = absolutePackPath;
            bool ret = false;
            try
            {
                // The archive is disposed after the importer is done with it.
                using (ZipFile zip = new ZipFile(packagePath))
                {
                    PackageImporter importer = new PackageImporter(prj, zip, packagePath, absolutePackPath, outAbsProjectDir);
                    ret = importer.Import();
                    outAbsProjectDir = importer._OutAbsProjectDir;
                }
            }
            catch
            {
                // Any exception, including failing to open the archive, ends with this message and
                // returns false.
                MessageBox.Show("Error unpacking PopcornFX package:\n\"" + packagePath + "\"\nInto:\"" + absolutePackPath + "\"", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return ret;
        }

        /// <summary>
        /// Items are keyed by lowercase virtual path, matching the removals and the revision entry
        /// below.
        /// </summary>
        public static bool Export(HHTools.Resources.ProjectLocalSettings prj, Dictionary<string, CDependencyEntryDesc> items, string packagePath = null)
        {
            // create your Package file
            PackageSortedItemList SortedItemList = new PackageSortedItemList(prj);
            items.ToList().ForEach(it =>
            {
                int fsize = -1;
                if (System.IO.File.Exists(it.Value.AbsolutePath))
                {
                    FileInfo fileInfo = new FileInfo(it.Value.AbsolutePath);
                    fsize = (int)fileInfo.Length;
                }
                string relSrcPath = it.Value.VirtualPath;
                // Every item is marked true, as if none already existed at the target.
                SortedItemList.Add(new Tuple<string, bool, int>(relSrcPath, true, fsize));
            });
            SortedItemList.Sort();

            ItemCheckList fileListWindow = new ItemCheckList("Please select the items you wish to export:", SortedItemList.itemList, true);
            fileListWindow.ShowDialog();
            if (fileListWindow.m_Canceled)
                return false;
            // Deselected items are dropped by their lowercased path.
            List<string> exclude = fileListWindow.ExcludedItems();
            foreach (string item in exclude)
            {
                items.Remove(item.ToLower());
            }

            string revPath = "LastRevision.txt";
            // LastRevision.txt from the current project is always packed; on import, its presence
            // triggers the upgrade step.
            items[revPath.ToLower()] = new CDependencyEntryDesc(revPath, Utils.UTPath.NormalizePath(Editor.m_ProjectSettings.ProjectFolder + "/LastRevision.txt"));

            if (String.IsNullOrEmpty(packagePath))
            { 
                Ookii.Dialogs.Wpf.VistaSaveFileDialog dlg = new Ookii.Dialogs.Wpf.VistaSaveFileDialog();
                
                // Set filter for file extension and default file extension 
                dlg.Filter = "PopcornFX Package | *.pkkg";

                // Prefills the file name when exactly one item is selected in the content browser.
                if (ContentBrowser.Instance.ViewModel.SelectedItems.Count == 1)
                    dlg.FileName = ContentBrowser.Instance.ViewModel.SelectedItems[0].FileName;

                // If the user cancels, packagePath stays empty, nothing is written, and the method
                // still returns true.
                if (dlg.ShowDialog().Value)
                    packagePath = dlg.FileName;
            }

            if (!String.IsNullOrEmpty(packagePath))
            {
                try
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        foreach (var it in items)
                        {
                            string srcPath = Utils.UTPath.NormalizePath(it.Value.AbsolutePath); // Normalized absolute path aka "D:/Projects/MyProject/ParticleResources/Dev/foo/bar.pkfx"

                            if (System.IO.File.Exists(srcPath))
                            {
                                // Stores each file under the directory part of its virtual path,
                                // so the archive mirrors the project-relative layout. Missing
                                // source files are skipped.
                                zip.AddFile(srcPath, Path.GetDirectoryName(it.Value.VirtualPath));
                            }
                        }
                        string packageFull = packagePath;
                        // The comparison is case-sensitive.
                        if (Path.GetExtension(packagePath) != ".pkkg")
                            packageFull += ".pkkg";
                        if (System.IO.File.Exists(packageFull))
                        {
                            // Declining the overwrite returns false; otherwise the existing file
                            // is replaced.
                            if (MessageBox.Show("The file you want to save already exist. \n Do you want to override it ?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                            {
                                zip.Save(packageFull);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            zip.Save(packageFull);
                        }
                    }
                }
                catch
                {
                    // After this message the method still returns true.
                    MessageBox.Show("Can't create PopcornFX package", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return true;
        }
    }
}
