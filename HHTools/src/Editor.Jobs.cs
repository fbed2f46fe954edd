using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using HHTools.AutoUpdate;
using HHTools.Resources;
using HHTools.Utils;

namespace HHTools
{
    /// <summary>
    /// Jobs of the editor's menus: update check, imports, asset templates.
    /// </summary>
    public static partial class Editor
    {
        /// <summary>
        /// Reads the update feed (its address is a setting); offers to download a newer version.
        /// </summary>
        public static void CheckForUpdates()
        {
            Sparkle sparkle = new Sparkle(Properties.Settings.Default.UpdateFeedUrl);
            AutoUpdaterAppCastItem latest = sparkle.GetLatestVersion();
            if (latest == null)
                MessageBox.Show("Could not read the update feed, see the log.", "Check for updates", MessageBoxButton.OK, MessageBoxImage.Warning);
            else if (!sparkle.IsNewer(latest, Revision))
                MessageBox.Show("The editor v" + Version + " is up to date.", "Check for updates", MessageBoxButton.OK, MessageBoxImage.Information);
            else if (MessageBox.Show(latest.AppName + " " + latest.Version + " is available (you have " + Version + ").\nDownload it now ?",
                                     "Check for updates", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                new AutoUpdaterDownloadProgress(sparkle, latest, typeof(Editor).Assembly.Location, false).Show();
        }

        /// <summary>
        /// Replays an undo history (.pkah) on the objects it names.
        /// </summary>
        public static void ImportHistory(string path)
        {
            FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "ImportHistory", path);
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            HHBaseObjectFile file = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(doc.DocumentElement.GetAttribute("File"), true);
            // A file that no editor has open records into the shared placeholder, which holds no file.
            if (!file.ActionManager.RegisteredFiles.Contains(file))
                file.ActionManager = new HHActions.ActionManager();
            file.ActionManager.LoadHistoryFromXml(path);
        }

        /// <summary>
        /// Copies the FBX file into the selected folder of the content browser and builds it.
        /// </summary>
        public static void ImportFBX(string path)
        {
            ContentBrowser.Instance.OnImport(new string[] { path });
        }

        /// <summary>
        /// Lists the files of the project's templates folder as the assets "create" offers.
        /// </summary>
        public static void FillAssetsTemplate()
        {
            string folder = UTPath.Join(m_ProjectSettings.RootProjectFolder, m_ProjectSettings.GlobalSettings.TemplatesFolderPath);
            List<ResourceTemplate> templates = new List<ResourceTemplate>();
            if (Directory.Exists(folder))
                templates = Directory.EnumerateFiles(folder).Select(f => new ResourceTemplate(UTPath.NormalizePath(f)))
                    .Where(t => t.AbstractResourceType != EResourceType.None).OrderBy(t => t.Name).ToList();
            ContentBrowserViewModel.ViewModel.AssetTemplates = templates;
        }
    }
}
