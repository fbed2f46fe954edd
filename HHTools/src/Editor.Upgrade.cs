using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using HHTools.Utils;

namespace HHTools
{
    /// <summary>
    /// Project revisions and upgrades. A project's revision is the text of LastRevision.txt in its
    /// folder; upgrading runs, oldest first, each conversion newer than it.
    /// </summary>
    public static partial class Editor
    {
        private const string kRevisionFileName = "LastRevision.txt";

        /// <summary>
        /// Every content upgrader: the ConversionAction classes of this assembly (the project
        /// settings upgraders of HHTools.Resources excepted) and one per native upgrade.
        /// </summary>
        public static IEnumerable<ConversionAction> ConversionList
        {
            get
            {
                List<ConversionAction> list = CreateConversionActions(false);
                list.AddRange(EditorBackend.GetNativeUpgradeList().Select(d => new ConversionAction_NativeProxy(d.m_Version, d.m_Description)));
                return list;
            }
        }

        /// <summary>
        /// Instances of the ConversionAction classes built without arguments, oldest first: those of
        /// namespace HHTools.Resources (they rewrite the local project settings files) or the others.
        /// </summary>
        private static List<ConversionAction> CreateConversionActions(bool projectSettingsActions)
        {
            return typeof(Editor).Assembly.GetTypes()
                .Where(t => typeof(ConversionAction).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null
                            && (t.Namespace == "HHTools.Resources") == projectSettingsActions)
                .Select(t => (ConversionAction)Activator.CreateInstance(t))
                .OrderBy(c => c.Revision).ToList();
        }

        public static bool WriteRevision(string dir, System.Version rev)
        {
            try
            {
                System.IO.File.WriteAllText(dir + "/" + kRevisionFileName, rev.ToString());
                return true;
            }
            catch (Exception e)
            {
                FileLogger.Instance.AddMessageLog(ELogSeverity.Error, "Editor.WriteRevision", dir + " : " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// 0.0.0.0 when the folder has no readable revision, so every upgrade applies.
        /// </summary>
        public static System.Version GetPackageRevisionID(string projectFolder)
        {
            System.Version rev = null;
            string path = projectFolder + "/" + kRevisionFileName;
            if (System.IO.File.Exists(path))
                System.Version.TryParse(System.IO.File.ReadAllText(path).Trim(), out rev);
            return rev ?? new System.Version(0, 0, 0, 0);
        }

        public static bool IsProjectOutOfDate(string projectFolder)
        {
            return GetPackageRevisionID(projectFolder) < Revision;
        }

        /// <summary>
        /// Runs on src_unpackedPath every upgrader newer than the revision of src_projectDir and not
        /// newer than editorRevision, and records in src_projectDir the revision reached. When an
        /// upgrader fails, upgradeErrorHandler decides whether to go on (no handler: stop).
        /// Returns false when the upgrade stopped before editorRevision.
        /// </summary>
        public static bool UpgradePackageIFN(string src_projectDir, string src_projectPath, string src_unpackedPath, string src_packedPath,
                                             Func<ConversionAction, bool> upgradeErrorHandler, IOutputLogger logScope, System.Version editorRevision)
        {
            System.Version current = GetPackageRevisionID(src_projectDir);
            if (current >= editorRevision)
                return true;
            logScope.AddMessageLog(ELogSeverity.Info, "Upgrade", "Upgrading " + (src_packedPath ?? src_unpackedPath) + " from " + current + " to " + editorRevision);
            foreach (ConversionAction action in ConversionList.OrderBy(c => c.Revision))
            {
                if (!action.WillUpgrade(current) || action.Revision > editorRevision)
                    continue;
                if (action.Process(current, src_unpackedPath, src_projectPath, logScope))
                    WriteRevision(src_projectDir, action.Revision);
                else
                {
                    logScope.AddMessageLog(ELogSeverity.Error, "Upgrade", "Upgrade " + action.FullVersionString + " failed");
                    if (upgradeErrorHandler == null || !upgradeErrorHandler(action))
                        return false;
                }
            }
            return WriteRevision(src_projectDir, editorRevision);
        }

        /// <summary>
        /// The error handler of a package import: asks whether to import the package anyway.
        /// </summary>
        public static bool UpgradePackageImportPackageErrorHandler(ConversionAction failedAction)
        {
            return MessageBox.Show("The package could not be upgraded to revision " + failedAction.FullVersionString + ".\nImport it anyway ?",
                                   "Package upgrade", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Runs the project settings upgraders (HHTools.Resources) on each local project settings
        /// file; each one changes only files still in the old form.
        /// </summary>
        private static void UpgradeLocalProjectSettings(string projectListFolder)
        {
            if (!Directory.Exists(projectListFolder))
                return;
            List<ConversionAction> actions = CreateConversionActions(true);
            foreach (string file in Directory.EnumerateFiles(projectListFolder, "*.xml"))
                foreach (ConversionAction action in actions)
                    action.Process(action.Revision, file, file, FileLogger.Instance);
        }
    }
}
