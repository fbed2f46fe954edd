/*
 * Watches a pack folder and its subfolders, and passes filtered file and folder events to the
 * content browser on the UI thread. The constructor purifies the pack path, stores it in both pack
 * fields, and configures the system watcher inside a BeginInit/EndInit pair. Each handler purifies
 * the event's relative name and drops paths that the backend ignores, which depends on the
 * project's ShowPackDependencies setting. Only names with no extension or a recognized resource
 * extension are passed on, and the Changed handler also accepts .pkmm and .txt files.
 */
using HHTools.Resources;
using System;
using System.IO;

namespace HHTools
{
    public class FileSystemWatcher
    {
        /// <summary>
        /// Fully qualified because this class has the same name as the system watcher it wraps.
        /// </summary>
        private System.IO.FileSystemWatcher FSWatcher;

        public string CurrentPack;
        public string ShortPack;

        public FileSystemWatcher(string pack)
        {
            pack = EditorBackend.PurifyPath(pack);
            // Both fields hold the same purified path, and ShortPack is the one passed with every
            // content browser call.
            ShortPack = pack;
            CurrentPack = pack;

            FSWatcher = new System.IO.FileSystemWatcher();
            FSWatcher
                .BeginInit();

            // Because BeginInit was called, watching does not start until EndInit, so the Path and
            // handlers set below are in place first.
            FSWatcher.EnableRaisingEvents = true;
            FSWatcher.IncludeSubdirectories = true;
            // This filter is broad, so Changed also fires for attribute, access-time and security
            // changes, not just content writes.
            FSWatcher.NotifyFilter = NotifyFilters.FileName
                                   | NotifyFilters.DirectoryName
                                   | NotifyFilters.Attributes
                                   | NotifyFilters.Size
                                   | NotifyFilters.LastWrite
                                   | NotifyFilters.LastAccess
                                   | NotifyFilters.CreationTime
                                   | NotifyFilters.Security;

            FSWatcher.Path = pack;

            FSWatcher.Deleted += FSWatcher_Deleted;
            FSWatcher.Renamed += FSWatcher_Renamed;
            FSWatcher.Changed += FSWatcher_Changed;
            FSWatcher.Created += FSWatcher_Created;
            FSWatcher.EndInit();
        }

        private bool IsPathIgnored(string shortPack, string virtualPath)
        {
            return EditorBackend.IsPathIgnored(shortPack, virtualPath, Editor.m_ProjectSettings.ShowPackDependencies);
        }

        private void FSWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // e.Name is relative to the watched pack folder, so the virtual path is pack-relative.
            string v_VirtualPath = EditorBackend.PurifyPath(e.Name);

            if (IsPathIgnored(ShortPack, v_VirtualPath))
                return;

            var v_Extension = Path.GetExtension(e.Name);

            // Unlike the Created and Deleted handlers, edits to .pkmm and .txt files are forwarded
            // here. Creating or deleting such a file is not.
            if (string.IsNullOrEmpty(v_Extension)
             || AbstractResourceType.GetResourceTypeIDFromExtension(v_Extension) != EResourceType.None
             || v_Extension == ".pkmm"
             || v_Extension == ".txt"
                )
                DispatcherHelper.UIThread.BeginInvoke(new Action<string, string>(ContentBrowser.Instance.FSItem_Changed), ShortPack, v_VirtualPath);
        }

        private void FSWatcher_Created(object sender, FileSystemEventArgs e)
        {
            string v_VirtualPath = EditorBackend.PurifyPath(e.Name);

            if (IsPathIgnored(ShortPack, v_VirtualPath))
                return;

            var v_Extension = Path.GetExtension(e.Name);

            // Folder names usually have no extension, so they pass this check.
            if (string.IsNullOrEmpty(v_Extension) || AbstractResourceType.GetResourceTypeIDFromExtension(v_Extension) != EResourceType.None)
                DispatcherHelper.UIThread.BeginInvoke(new Action<string, string>(ContentBrowser.Instance.FSItem_Created), ShortPack, v_VirtualPath);
        }

        private void FSWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            string v_VirtualPath = EditorBackend.PurifyPath(e.Name);

            if (IsPathIgnored(ShortPack, v_VirtualPath))
                return;

            var v_Extension = Path.GetExtension(e.Name);

            if (string.IsNullOrEmpty(v_Extension) || AbstractResourceType.GetResourceTypeIDFromExtension(v_Extension) != EResourceType.None)
                DispatcherHelper.UIThread.BeginInvoke(new Action<string, string>(ContentBrowser.Instance.FSItem_Deleted), ShortPack, v_VirtualPath);
        }

        private void FSWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            string v_VirtualOldPath = EditorBackend.PurifyPath(e.OldName);
            string v_VirtualPath = EditorBackend.PurifyPath(e.Name);

            // If the new name is ignored or of an unknown type, a known old path is reported as
            // deleted; otherwise the old path is passed on unchecked.
            var v_Extension = Path.GetExtension(e.Name);

            if (IsPathIgnored(ShortPack, v_VirtualPath)
             || !(string.IsNullOrEmpty(v_Extension) || AbstractResourceType.GetResourceTypeIDFromExtension(v_Extension) != EResourceType.None))
            {
                var v_OldExtension = Path.GetExtension(e.OldName);

                // The old path gets the same ignore and extension checks, so the browser is not
                // told to delete a path the other handlers would have filtered.
                if (!IsPathIgnored(ShortPack, v_VirtualOldPath)
                 && (string.IsNullOrEmpty(v_OldExtension) || AbstractResourceType.GetResourceTypeIDFromExtension(v_OldExtension) != EResourceType.None))
                    DispatcherHelper.UIThread.BeginInvoke(new Action<string, string>(ContentBrowser.Instance.FSItem_Deleted), ShortPack, v_VirtualOldPath);
                return;
            }

            // Renaming an ignored or unknown-type name to a known one still arrives as a rename
            // with that old path, not as a creation.
            DispatcherHelper.UIThread.BeginInvoke(new Action<string, string, string>(ContentBrowser.Instance.FSItem_Renamed), ShortPack, v_VirtualOldPath, v_VirtualPath);
        }
    }
}
