/*
 * Lists the configuration files under "Config/" in a tree, with one entry per file and that file's
 * objects as its children, and shows the selected object's properties in a property grid.
 * RefreshList rebuilds ContentItems from disk, filters the top-level entries by an optional
 * wildcard pattern into FilteredContentItems, and then calls Refresh to sort both levels.
 * SaveChanges reloads the same file set and asks the user whether to save any of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using HHTools.Utils;
using System.IO;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for Configuration.xaml
    /// </summary>
    public partial class Configuration : DockPanel
    {
        private Dictionary<string, ContentBrowserItem> m_RegisteredEntries;

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public Configuration()
        {
            this.DataContext = this;

            // ContentItems must exist before RefreshList runs, because RefreshList clears and
            // refills it.
            ContentItems = new SortableObservableCollection<ContentBrowserItem>(new ObservableCollection<ContentBrowserItem>());
            m_RegisteredEntries = new Dictionary<string, ContentBrowserItem>();

            InitializeComponent();
            RefreshList();
        }

        // Refresh Options
        public bool FilteredInput { get; set; }
        public string FilteredText { get; set; }
        public SortableObservableCollection<ContentBrowserItem> ContentItems { get; set; }
        /// <summary>
        /// These are dependency properties, so bindings update when Header changes or when
        /// RefreshList assigns a new FilteredContentItems.
        /// </summary>
        public static DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(Configuration));
        public static DependencyProperty FilteredContentItemsProperty = DependencyProperty.Register("FilteredContentItems", typeof(SortableObservableCollection<ContentBrowserItem>), typeof(Configuration));

        void Refresh()
        {
            // Names are sorted first and the IsDirectory sort comes second, so directories end up
            // first. If the sort keeps equal items in their current order, names stay ascending
            // within each group.
            FilteredContentItems.Sort(x => x.NameRes, System.ComponentModel.ListSortDirection.Ascending);
            FilteredContentItems.Sort(x => x.IsDirectory, System.ComponentModel.ListSortDirection.Descending);

            // This loops over every entry in ContentItems, including entries the filter hid. Each
            // entry's children are copied into a new collection sorted by FileName and installed
            // as its FilteredItems.
            foreach (var item in ContentItems)
            {
                SortableObservableCollection<ContentBrowserItem> items = new SortableObservableCollection<ContentBrowserItem>(new ObservableCollection<ContentBrowserItem>());
                foreach (var x in item.Items)
                {
                    items.Add(x);
                }

                items.Sort(x => x.FileName, System.ComponentModel.ListSortDirection.Ascending);

                item.FilteredItems = items;
                item.RefreshFilteredItemIFN(true);

                item.IsExpanded = true;
                item.Sort();
            }

            // Sorting reorders items in place, so the tree is told to re-read them.
            _Treeview.Items.Refresh();
        }

        public TreeView m_Treeview { get { return _Treeview; } }

        private void HandleMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            var browserItem = (_Treeview.SelectedItem as ContentBrowserItem);
            // Double-clicking a directory does nothing; only file entries are opened.
            if (browserItem != null && !browserItem.IsDirectory)
                ContentBrowser.Instance.OpenResourceFile(browserItem.VirtualPath);
        }

        private void OnSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            using (new Scope())
            {
                var item = _Treeview.SelectedItem as ContentBrowserItem;
                // In RefreshList only the object children get an HHBaseObject. Selecting a file
                // row therefore leaves the header and the property grid unchanged.
                if(item != null && item.HHBaseObject != null)
                {
                    var obj = item.HHBaseObject as HHBaseObject;
                    Header = obj.HandlerName;

                    _Properties.SelectedObject = HBOProperties.BuildPropertyItems(obj);
                }
            }
        }

        private void OnRefresh(object sender, RoutedEventArgs e)
        {
            RefreshList();
        }

        public SortableObservableCollection<ContentBrowserItem> FilteredContentItems
        {
            get { return (SortableObservableCollection<ContentBrowserItem>)GetValue(FilteredContentItemsProperty); }
            set { SetValue(FilteredContentItemsProperty, value); }
        }

        public void RefreshList()
        {
            // Clearing first keeps a repeated refresh from adding duplicate entries.
            ContentItems.Clear();

            var files = new List<HHTools.File.FileItem>();
            EditorBackend.PopulateFiles("Config/", files);

            files.ForEach(f => {
                var newFile = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(f.FullPath, true);

                ContentBrowserItem cFile = new ContentBrowserItem();
                var packFilter = HHTools.File.PackFilter.GetRefFromString(f.Pack);
                // A file entry gets the file's path, its name without extension and no handler
                // name. Its children carry each object's full name, short name and handler.
                cFile.SetAttributes(false, newFile.Path, Path.GetFileNameWithoutExtension(newFile.Path), packFilter, null, null);
                ContentItems.Add(cFile);


                cFile.Items.Clear();
                var objs=newFile.Objects;
                objs.ForEach(obj => {
                    ContentBrowserItem newCObj = new ContentBrowserItem();
                    newCObj.SetAttributes(false, obj.FullName, obj.Name, packFilter, null, obj.HandlerName);
                    newCObj.HHBaseObject = obj;
                    cFile.Items.Add(newCObj);
                });

                cFile.IsExpanded = true;
            });

            System.Text.RegularExpressions.Regex regex = null;
            if (FilteredInput && !string.IsNullOrEmpty(FilteredText))
            {
                try
                {
                    // The text is lowercased, then each '*' and each space becomes ".*". For
                    // example, "Foo*bar baz" becomes "foo.*bar.*baz". The pattern is unanchored,
                    // so it can match anywhere in the name. If the pattern is invalid, the
                    // exception is swallowed and regex stays null, which disables filtering.
                    regex = new System.Text.RegularExpressions.Regex(FilteredText.ToLower().Replace("*", ".*").Replace(" ", ".*"));
                }
                catch { }
            }

            // Only top-level file entries are tested, using their lowercased NameRes. AsParallel
            // does not keep the source order, which is why Refresh sorts afterwards.
            FilteredContentItems = new SortableObservableCollection<ContentBrowserItem>((from c in ContentItems.AsParallel() where (regex == null || regex.IsMatch(c.NameRes.ToLower())) select c));
            Refresh();
        }

        public bool SaveChanges()
        {
            SaveChanges svDlg = new SaveChanges(false);

            var configFiles = new List<HHTools.File.FileItem>();
            EditorBackend.PopulateFiles("Config/", configFiles);

            configFiles.ForEach(f => {
                var newFile = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(f.FullPath, true);

                // Files that could not be loaded are skipped rather than added to the dialog.
                if (newFile != null)
                {
                    svDlg.AddFileToSaveIFN(newFile);
                }
            });

            // The dialog appears only when at least one file was queued. The method returns false
            // only when the user cancels, and true otherwise, including when nothing needed
            // saving.
            if (svDlg.m_SavesCollection.Count > 0)
            {
                svDlg.ShowDialog();
                if (svDlg.m_Canceled)
                    return false;
            }

            return true;
        }
    }
}
