/*
 * Groups file tuples into four buckets by extension and folder, then merges them into itemList.
 * Sort sorts each bucket and appends them in order: .pkfx effects first, then other files, then
 * .pkcf, .fbx, .ttf, .otf and .fga, and last thumbnails, cache contents and the listed derived
 * types. Callers add every item and then call Sort once; Sort empties the helper buckets.
 */
using System;
using System.Collections.Generic;

namespace HHTools
{
    class PackageSortedItemList
    {
        private String thumbFolderPath;
        private String cacheFolderPath;

        public List<Tuple<String, bool, int>> itemList = new List<Tuple<String, bool, int>>();
        private List<Tuple<String, bool, int>> itemList1 = new List<Tuple<String, bool, int>>();
        private List<Tuple<String, bool, int>> itemList2 = new List<Tuple<String, bool, int>>();
        private List<Tuple<String, bool, int>> itemList3 = new List<Tuple<String, bool, int>>();
        public PackageSortedItemList(HHTools.Resources.ProjectLocalSettings projectSettings)
        {
            if (projectSettings != null)
            {
                // Only lowercased, not slash-normalized, so these prefixes match only if they
                // already use '/'.
                thumbFolderPath = projectSettings.GlobalSettings.ThumbnailsFolderPath.ToLower();
                cacheFolderPath = projectSettings.GlobalSettings.CacheFolderPath.ToLower();
            }
        }

        public void Add(Tuple<String, bool, int> item)
        {
            // For example "Cache\\A.PKFX" becomes "cache/a.pkfx" and goes to itemList, because the
            // .pkfx test comes before the cache-folder test.
            String normPath = item.Item1.ToLower().Replace("\\", "/");
            if (normPath.EndsWith(".pkfx"))
                itemList.Add(item);
            else if(normPath.EndsWith(".pkcf") || normPath.EndsWith(".fbx") || normPath.EndsWith(".ttf") || normPath.EndsWith(".otf") || normPath.EndsWith(".fga"))
                itemList2.Add(item);
            else if ((!String.IsNullOrEmpty(thumbFolderPath) && normPath.StartsWith(thumbFolderPath)) ||
                     (!String.IsNullOrEmpty(cacheFolderPath) && normPath.StartsWith(cacheFolderPath)) || 
                     normPath.EndsWith(".pkml") || normPath.EndsWith(".pkmm") || normPath.EndsWith(".pkfm") || normPath.EndsWith(".pkvf") ||
                     normPath.EndsWith(".pkml.png") || normPath.EndsWith(".pkmm.png") || normPath.EndsWith(".pkfm.png") || normPath.EndsWith(".pkvf.png") ||
                     normPath.EndsWith(".pkfx.png") || normPath.EndsWith(".fbx.png") || normPath.EndsWith(".ttf.png") || normPath.EndsWith(".otf.png"))
                itemList3.Add(item);
            else
                itemList1.Add(item);
        }


        /// <summary>
        /// itemList doubles as the first bucket and the merged result.
        /// </summary>
        public void Sort()
        {
            ItemCheckListItemComparer itemCheckListItemComparer = new ItemCheckListItemComparer();
            itemList.Sort(itemCheckListItemComparer);
            itemList1.Sort(itemCheckListItemComparer);
            itemList2.Sort(itemCheckListItemComparer);
            itemList3.Sort(itemCheckListItemComparer);
            itemList.AddRange(itemList1);
            itemList.AddRange(itemList2);
            itemList.AddRange(itemList3);
            itemList1.Clear();
            itemList2.Clear();
            itemList3.Clear();
        }

    }
}
