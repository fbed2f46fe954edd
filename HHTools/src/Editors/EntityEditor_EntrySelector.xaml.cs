/*
 * Provides a picker control that lists content browser entries whose paths end with one of a
 * resource type's extensions, narrowed by a name filter. Picking an entry writes its virtual path
 * into a named field of the source object. OnRefreshEntrySelector rebuilds both bound lists from
 * the content browser's registered entries, and the view binds to them through DataContext = this.
 * The _Sync flag stops the selection handler from re-entering when it changes IsSelected itself.
 * Item load and unload events keep the shared content item cache in step with the visible
 * containers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HHTools.Resources;

namespace HHTools.Editors
{
    /// <summary>
    /// Logique d'interaction pour EntityEditor_EntrySelector.xaml
    /// </summary>
    public partial class EntityEditor_EntrySelector : UserControl, INotifyPropertyChanged
    {
        // INotifyPropertyChanged
        #region NotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        // INotifyPropertyChanged END

        private void HandleContentItemLoaded(object sender, RoutedEventArgs e)
        {
            // Resolves the data item from its container through the _Preview list's generator
            // before adding it to the shared cache.
            ContentBrowserItem item = _Preview.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject) as ContentBrowserItem;
            ContentBrowserItemCollection.AddContentItemInCache(item);
        }

        private void HandleContentItemUnloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            // On unload, the item is read from the element's Tag rather than from the generator.
            ContentBrowserItem item = element.Tag as ContentBrowserItem;
            ContentBrowserItemCollection.RemoveContentItemInCacheIFN(item);
        }

        #region Ctor

        // Variables

        List<ContentBrowserItem> SelectedItems = new List<ContentBrowserItem>();

        /// <summary>
        /// Name of the field in SourceObject that receives the selected entry's virtual path.
        /// </summary>
        string m_TargetFieldName;

        AbstractResourceType m_ResourceType;

        public HHBaseObject SourceObject;

        // Avoid selection event 
        bool _Sync = false;

        /// <summary>
        /// DataContext is set before InitializeComponent so that bindings resolve against this
        /// control. FilterText is still null at the first refresh, so every matching entry is
        /// listed.
        /// </summary>
        public EntityEditor_EntrySelector(HHBaseObject baseObjectSource, AbstractResourceType resourceType, string targetFieldName)
        {
            SourceObject = baseObjectSource;
            m_ResourceType = resourceType;
            m_TargetFieldName = targetFieldName;

            DataContext = this;
            InitializeComponent();
            OnRefreshEntrySelector();
        }

        /// <summary>
        /// The finalizer does not run on the UI thread, so reading the BackdropsLibrary dependency
        /// property and decrementing ForceInCache is posted to the control's Dispatcher.
        /// </summary>
        ~EntityEditor_EntrySelector()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (ContentBrowserItem contBrItem in BackdropsLibrary)
                {
                    contBrItem.ForceInCache--;
                }
            }));
        }

        public void OnRefreshEntrySelector()
        {
            List<KeyValuePair<string, ContentBrowserItem>> relevantItems = new List<KeyValuePair<string, ContentBrowserItem>>();

            foreach (string filteredExtension in m_ResourceType.SupportedExtensions)
            {
                var found = ContentBrowser.Instance.ViewModel.ContentItems.m_RegisteredEntries.Where(k => k.Key.EndsWith(filteredExtension)).ToList();

                for (int i = 0; i < found.Count(); ++i)
                {
                    // The filter uses string.Contains, which is ordinal and case-sensitive, and it
                    // tests the file name without its last extension: "Rock" does not match
                    // "rock_01.tex".
                    string n = Path.GetFileNameWithoutExtension(found[i].Key);

                    if (string.IsNullOrEmpty(FilterText) || n.Contains(FilterText))
                    {
                        // Texture entries whose name still has an extension after the last one is
                        // stripped are skipped: "stone.a.tex" gives "stone.a", whose extension
                        // ".a" is non-empty.
                        if (!(m_ResourceType is ResourceType_Texture) || string.IsNullOrEmpty(Path.GetExtension(n)))
                        {
                            relevantItems.Add(found[i]);
                        }
                    }
                }
            }

            List<ContentBrowserItem> origi = new List<ContentBrowserItem>();
            foreach (var m in relevantItems)
            {
                // Every refresh clears the selection flag on the items it keeps.
                m.Value.IsSelected = false;
                origi.Add(m.Value);
            }

            BackdropsLibrary = origi; // original items (for filter reference)

            // Both properties get the same items, already narrowed by FilterText. The view
            // receives a new ObservableCollection, so it is replaced rather than updated in place.
            FilteredContentItems = new ObservableCollection<ContentBrowserItem>(origi);
        }

        public List<ContentBrowserItem> BackdropsLibrary
        {
            get { return (List<ContentBrowserItem>)GetValue(BackdropsLibraryProperty); }
            set { SetValue(BackdropsLibraryProperty, value); }
        }

        public static readonly DependencyProperty BackdropsLibraryProperty =
            DependencyProperty.Register("BackdropsLibrary", typeof(List<ContentBrowserItem>), typeof(EntityEditor_EntrySelector), new PropertyMetadata(null));

        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }

        /// <summary>
        /// There is no default value, so the text starts as null, which the refresh treats like an
        /// empty filter.
        /// </summary>
        public static DependencyProperty FilterTextProperty =
            DependencyProperty.Register("FilterText", typeof(string), typeof(EntityEditor_EntrySelector));

        public ObservableCollection<ContentBrowserItem> FilteredContentItems
        {
            get { return (ObservableCollection<ContentBrowserItem>)GetValue(FilteredContentItemsProperty); }
            set { SetValue(FilteredContentItemsProperty, value); }
        }

        public static DependencyProperty FilteredContentItemsProperty =
            DependencyProperty.Register("FilteredContentItems", typeof(ObservableCollection<ContentBrowserItem>), typeof(EntityEditor_EntrySelector));

        #endregion

        #region EventHandlers

        /// <summary>
        /// Ignored while this handler is running or while the content browser is syncing its items.
        /// Only the first added item is written to the target field, and a change that only removes
        /// items leaves the field unchanged.
        /// </summary>
        private void _OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_Sync || ContentBrowserViewModel.ViewModel.SyncContentBrowserItems > 0)
            {
                return;
            }

            _Sync = true; // Avoid unselecting loop event

            foreach (ContentBrowserItem oldIt in SelectedItems)
            {
                oldIt.IsSelected = false;
            }

            SelectedItems.Clear();

            if (e.AddedItems.Count > 0)
            {
                ContentBrowserItem cbIt = e.AddedItems[0] as ContentBrowserItem;

                foreach (ContentBrowserItem cbItem in e.AddedItems)
                {
                    cbItem.IsSelected = true;
                    SelectedItems.Add(cbItem);
                }

                if (cbIt != null)
                {
                    SourceObject[m_TargetFieldName].Value = cbIt.VirtualPath; // Assign Property Field Value
                }

            }

            _Sync = false;

        }

        private void OnContentListKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void OnFilterChanged(object sender, TextChangedEventArgs e)
        {
            // The tracked selection is dropped because the refresh rebuilds the lists and resets
            // IsSelected on the items it keeps.
            SelectedItems.Clear();
            OnRefreshEntrySelector();
        }

        #endregion

    }
}
