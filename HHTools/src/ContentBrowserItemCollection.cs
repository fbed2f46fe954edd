using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using HHTools.File;
using HHTools.Resources;
using HHTools.Utils;
using HHTools.Editors;

namespace HHTools
{
    /// <summary>
    /// The content browser's items. The list itself holds the root items (one per pack, virtual
    /// path ""); every item of every pack is registered in m_RegisteredEntries under its lowercase
    /// "pack/virtual path" key.
    /// </summary>
    public class ContentBrowserItemCollection : List<ContentBrowserItem>
    {
        public Dictionary<string, ContentBrowserItem> m_RegisteredEntries = new Dictionary<string, ContentBrowserItem>();

        /// <summary>Items whose thumbnail is shown by a view (see AddContentItemInCache).</summary>
        private static readonly HashSet<ContentBrowserItem> s_ItemsInCache = new HashSet<ContentBrowserItem>();

        private static string _Key(string pack, string virtualPath)
        {
            return UTPath.Join(UTPath.TrimSlashes(pack), virtualPath).ToLower();
        }

        public ContentBrowserItem FindItem(string virtualPath, string pack)
        {
            ContentBrowserItem item;
            m_RegisteredEntries.TryGetValue(_Key(pack, virtualPath), out item);
            return item;
        }

        /// <summary>Finds an item by its physical path (pack folder + virtual path).</summary>
        public ContentBrowserItem FindItem(string physicalPath)
        {
            ContentBrowserItem item;
            m_RegisteredEntries.TryGetValue(UTPath.TrimSlashes(UTPath.NormalizePath(physicalPath)).ToLower(), out item);
            return item;
        }

        /// <summary>
        /// Returns the registered item, or creates it with the folders above it that are missing.
        /// With refresh set, the parent folder's filtered children are rebuilt.
        /// </summary>
        public ContentBrowserItem InsertNewContentItemAndCreateDirectoryChainIFN(string virtualPath, bool isDirectory, string pack, bool refresh)
        {
            virtualPath = UTPath.TrimSlashes(UTPath.NormalizePath(virtualPath ?? ""));
            ContentBrowserItem item = FindItem(virtualPath, pack);
            if (item != null)
                return item;

            item = new ContentBrowserItem();
            PackFilter packFilter = PackFilter.GetRefFromString(pack);
            if (virtualPath.Length == 0)
            {
                item.SetAttributes(true, "", UTPath.GetFolderName(pack), packFilter, null, null);
                Add(item);
            }
            else
            {
                string parentPath = Path.GetDirectoryName(virtualPath);
                ContentBrowserItem parent = InsertNewContentItemAndCreateDirectoryChainIFN(parentPath, true, pack, false);
                item.SetAttributes(isDirectory, virtualPath, Path.GetFileName(virtualPath), packFilter, null, null);
                item.Parent = parent;
                parent.Items.Add(item);
                if (refresh)
                {
                    parent.FilterContentFolders();
                    parent.RefreshFilteredItemIFN(true);
                }
            }
            m_RegisteredEntries[_Key(pack, virtualPath)] = item;
            return item;
        }

        public void UnRegisterContentItem(ContentBrowserItem item)
        {
            m_RegisteredEntries.Remove(_Key(item.PackName, item.VirtualPath));
        }

        /// <summary>
        /// Lists the packs and every entry of the registry again.
        /// </summary>
        public void ClearAndRebuildRegistry()
        {
            foreach (ContentBrowserItem root in this)
                root.ClearItems();
            Clear();
            m_RegisteredEntries.Clear();

            List<PackFilter> packs = new List<PackFilter>();
            EditorBackend.PopulatePacks(packs);
            foreach (PackFilter pack in packs)
                InsertNewContentItemAndCreateDirectoryChainIFN("", true, pack.PackName, false);
            foreach (RegistryEntry entry in EditorBackend.PopulateRegistry(Editor.m_ProjectSettings.ShowPackDependencies))
                InsertNewContentItemAndCreateDirectoryChainIFN(entry.VirtualPath, entry.IsDirectory, entry.PackName, false);
        }

        /// <summary>
        /// Deletes every item of the collection (folders with their content), after one
        /// confirmation when confirm is set. Items open in an editor are refused.
        /// </summary>
        public void DeleteAll(bool confirm, bool deletePermanently)
        {
            List<ContentBrowserItem> items = new List<ContentBrowserItem>(this);
            if (items.Count == 0)
                return;
            foreach (ContentBrowserItem item in items)
            {
                if (!item.IsDirectory && AbstractEditorManager.FindFromResourcePath(item.VirtualPath) != null)
                {
                    MessageBox.Show("An editor is currently editing this resource.\nCannot delete: " + item.VirtualPath +
                        "\nPlease close the corresponding editor and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            if (confirm)
            {
                string msg = "Are you sure you want to delete " + (deletePermanently ? "permanently " : "") + ":\n" +
                    string.Join("\n", items.Select(it => it.VirtualPath));
                if (MessageBox.Show(msg, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    return;
            }
            foreach (ContentBrowserItem item in items)
            {
                if (item.IsDirectory)
                    item.SilentDeleteDirectory(deletePermanently);
                else
                    item.SilentDelete(deletePermanently);
            }
        }

        /// <summary>A view shows the item: its thumbnail is loaded and kept.</summary>
        public static void AddContentItemInCache(ContentBrowserItem item)
        {
            if (item == null)
                return;
            s_ItemsInCache.Add(item);
            item.ReloadThumbnailIFN(false);
        }

        /// <summary>
        /// No view shows the item any more: its thumbnail is dropped, unless something holds it
        /// (ForceInCache).
        /// </summary>
        public static void RemoveContentItemInCacheIFN(ContentBrowserItem item)
        {
            if (item != null && s_ItemsInCache.Remove(item) && item.ForceInCache <= 0)
                item.UnloadThumbnail();
        }
    }
}
