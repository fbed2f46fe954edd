/*
 * Holds entries for recently used paths, each able to hold child entries, and a pair of
 * collections that keep recent workspaces and projects apart.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using System.IO;

namespace HHTools
{
    public class RecentItem
    {
        public ObservableCollection<RecentItem> Items { get; set; }
        public RecentItem(string name)
        {
            Items = new ObservableCollection<RecentItem>();
            // Only the last path segment becomes the display name, so "a\b\c.txt" gives "c.txt",
            // while FullPath keeps the whole input.
            Name = Path.GetFileName(name);
            FullPath = name;
            Index = 0;
        }

        public int Index { get; set; }
        public string FullPath { get; set; }
        public string Name { get; set; }

        public RoutedCommand Command { get; set; }

        /// <summary>
        /// Returning FullPath means any text display of the item shows the complete path.
        /// </summary>
        public override string ToString() 
        { 
            return FullPath;
        }
    }

    public class RecentItemItemCollection : ObservableCollection<RecentItem>
    {

    }

    public class RecentFiles
    {
        public RecentFiles()
        {
            RecentWorkspaces = new RecentItemItemCollection();
            RecentProjects = new RecentItemItemCollection();
        }

        public RecentItemItemCollection RecentWorkspaces { get; set; }
        public RecentItemItemCollection RecentProjects { get; set; }
    }
}
