/*
 * Code-behind for a WPF thumbnail list of content browser items that turns mouse, keyboard and
 * drag events on the _Preview list into actions on ContentBrowserItem objects and the
 * ContentBrowserViewModel. Presses are counted against a stopwatch, so a second press on the same
 * item within 500 ms runs that item's edit command. A press on an already selected item is
 * swallowed and turns into a clear of the selection when the button is released. Selection changes
 * in the list are copied into ModelView.SelectedItems, and ForceSelectionChanged pushes the
 * current selection out to the tree and details views. Both sync paths share the
 * ModelView.SyncContentBrowserItems counter and return early while it is above zero.
 */
#region Using Statements
using Ookii.Dialogs.Wpf;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
#endregion
namespace HHTools
{
    /// <summary>
    /// Interaction logic for ContentBrowser_Thumbnails.xaml
    /// </summary>
    public partial class ContentBrowser_Thumbnails : UserControl
    {
        /// <summary>
        /// The keyboard, delete, edit and selection-sync paths read this without a null check, so
        /// it must be set before they run.
        /// </summary>
        public ContentBrowserViewModel ModelView { get; set; }
        /// <summary>
        /// Restarted whenever the click count is reset, so ElapsedMilliseconds is the gap since the
        /// first press of the current pair.
        /// </summary>
        private System.Diagnostics.Stopwatch StopWatcher = new System.Diagnostics.Stopwatch();
        public bool m_IsDragging = false;

        /// <summary>
        /// Presses counted on _LastTargetItem in the current window; a press while this is above
        /// zero counts as the second click.
        /// </summary>
        private int _NbClicks = 0;

        /// <summary>
        /// Set when a press on an already selected item was marked handled; the next left button
        /// release then clears the whole selection.
        /// </summary>
        private bool _IsSelectingSkipped = false;

        /// <summary>
        /// Container under the previous press, or null, so a double click needs both presses on the
        /// same container.
        /// </summary>
        private ListBoxItem _LastTargetItem;

        public ContentBrowser_Thumbnails()
        {
            InitializeComponent();
        }

        public void LaunchEditor()
        {
            // Each selected item is opened by its VirtualPath, in selection order.
            for(var a=0;a<ModelView.SelectedItems.Count;a++)
            {
                ContentBrowser.Instance.OpenResourceFile(ModelView.SelectedItems[a].VirtualPath);
            }
        }
        public void DeleteSelection(bool deletePermanently)
        {
            ModelView.SelectedItems.DeleteAll(true,deletePermanently);
        }

        private void HandleContentItemLoaded(object sender, RoutedEventArgs e)
        {
            // The sender is the item container; mapping it back through the generator gives the
            // data item, which is added to the shared cache.
            ContentBrowserItem lContentBrowserItem = (this._Preview.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject)) as ContentBrowserItem;
            ContentBrowserItemCollection.AddContentItemInCache(lContentBrowserItem);
        }

        private void HandleContentItemUnloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement lFrameworkElement = sender as FrameworkElement;
            // The item is read from Tag here, not from the generator, and removal from the cache
            // is keyed on it.
            ContentBrowserItem lContentBrowserItem = lFrameworkElement.Tag as ContentBrowserItem;
            ContentBrowserItemCollection.RemoveContentItemInCacheIFN(lContentBrowserItem);
        }
        #region Event Handlers
        private void OnItemPreviewMouseMove(object sender, MouseEventArgs e)
        {
            ((sender as FrameworkElement).Tag as ContentBrowserItem).PreviewMouseMoveCommand.Execute(sender);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement lFrameworkElement = sender as FrameworkElement;
            ContentBrowserItem lContentBrowserItem = lFrameworkElement.Tag as ContentBrowserItem;
            // Folders are skipped; for other items a hover calls ReloadThumbnailIFN with false.
            if (!lContentBrowserItem.IsDirectory)
            {
                lContentBrowserItem.ReloadThumbnailIFN(false);
            }
        }


        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Editor.FillAssetsTemplate();
        }


        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem lListViewItem = Utils.TreeviewHelper.TryFindFromPoint<ListBoxItem>(_Preview, e.GetPosition(_Preview));
            // Example: a press on item A at 0 ms resets and leaves the count at 1; a second press
            // on A at 300 ms finds the count above zero and edits A. A press at 600 ms, or one on
            // item B, resets instead.
            if ((lListViewItem == null) || (_LastTargetItem != lListViewItem) || (StopWatcher.ElapsedMilliseconds > 500))
            {
                _NbClicks = 0;
                StopWatcher.Restart();
            }
            else
            {
                if (_NbClicks > 0)
                {
                    ContentBrowserItem lContentBrowserItem = (this._Preview.ItemContainerGenerator.ItemFromContainer(lListViewItem)) as ContentBrowserItem;
                    if (lContentBrowserItem != null)
                    {
                        lContentBrowserItem.EditCommand.Execute(lContentBrowserItem);
                    }
                    // After an edit the count and timer restart, so the count is 1 after this
                    // press and a third quick press does not edit again.
                    _NbClicks = 0;
                    StopWatcher.Restart();
                }
            }
            _NbClicks++;
            _IsSelectingSkipped = false;

            // Marking the press handled stops the list from changing selection over a selected
            // item; the release handler then unselects everything.
            if ((lListViewItem != null) && (lListViewItem.IsSelected))
            {
                _IsSelectingSkipped = true;
                e.Handled = true;
            }

            // Stored even when null, so a press on empty space followed by one on an item never
            // counts as a double click.
            _LastTargetItem = lListViewItem;
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {           
            if (_IsSelectingSkipped)
            {
                _Preview.UnselectAll();
                _IsSelectingSkipped = false;
            }
        }

        #region Keyboard control
        private void OnContentListKeyDown(object sender, KeyEventArgs e)
        {
            // While events are locked, no key is handled, Delete included.
            if (this.ModelView.EventLocked) return;
            // The base preview handler runs first. Delete removes the selection with
            // deletePermanently false; any other key goes to each selected item's
            // PreviewKeyDownCommand with this control as the parameter.
            this.OnPreviewKeyDown(e);
            if (e.Key == Key.Delete)
            {
                this.DeleteSelection(false);
            }
            else
            {
                for (int i = 0; i < this.ModelView.SelectedItems.Count; ++i)
                {
                    this.ModelView.SelectedItems[i].PreviewKeyDownCommand.Execute(this);
                }
            }
        }
        #endregion

        #region DragNDrop
        private void OnDragOver(object sender, DragEventArgs e)
        {
            // The Copy effect is set only if at least one path has a .fbx extension, compared
            // after ToLower; otherwise Effects is left unchanged.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];

                foreach (var file in files)
                {
                    if (System.IO.Path.GetExtension(file).ToLower().Equals(".fbx"))
                    {
                        e.Effects = DragDropEffects.Copy;
                        break;
                    }
                }
            }
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];

                // Every dropped path is passed on, not only the .fbx ones.
                ContentBrowser.Instance.OnImport(files);
            }
        }
        #endregion
        #endregion


        #region Sync Views

        public void ForceSelectionChanged()
        {
            // prevent from double call
            if (ModelView.SyncContentBrowserItems > 0)
                return;
            ModelView.SyncContentBrowserItems++;
            // Callers that also lock on the view model are kept out while the three views are
            // brought in line.
            lock (ModelView)
            {
                this.OnSelectionChanged();
                var lContentItem = ModelView.SelectedItem;
                // With no selected item, the selected folder is shown as the selection instead.
                if (lContentItem == null)
                {
                    lContentItem = this.ModelView.SelectedFolder;
                }
                if (lContentItem != null)
                {
                    var lTreeViewItem = Utils.TreeviewHelper.GetTreeViewItem(ContentBrowser.Instance.m_DockTreeview._Treeview._Treeview, lContentItem);
                    {
                        if (lTreeViewItem != null)
                            lTreeViewItem.IsSelected = true;
                    }

                    var lListViewItems = ContentBrowser.Instance.m_DockDetails._DetailsView._DetailsView.Items;
                    // Only the realized container whose item is the same object is selected, and
                    // every other realized one is deselected; items with no container are skipped.
                    foreach (var lListViewItem in lListViewItems)
                    {
                        var lTreeViewItemContainer = (ContentBrowser.Instance.m_DockDetails._DetailsView._DetailsView.ItemContainerGenerator.ContainerFromItem(lListViewItem)) as ListViewItem;
                        if (lTreeViewItemContainer != null)
                        {
                            if (lListViewItem == lContentItem)
                            {
                                lTreeViewItemContainer.IsSelected = true;
                            }
                            else
                            {
                                lTreeViewItemContainer.IsSelected = false;
                            }
                        }
                    }
                }

            }
            ModelView.SyncContentBrowserItems--;
        }

        /// <summary>
        /// Empty; ForceSelectionChanged still calls it before syncing the other views.
        /// </summary>
        public void OnSelectionChanged()
        {
        }
        private void _OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ModelView.SyncContentBrowserItems > 0)
                return;
            ModelView.SyncContentBrowserItems++;
            // Starts from a copy of the current selection so earlier picks survive; added items
            // are appended once, removed ones dropped.
            var lNewSelection = new System.Collections.Generic.List<ContentBrowserItem>(ModelView.SelectedItems);
            foreach (var lAddedItem in e.AddedItems)
            {
                // Mirrors the change into the tree view when that control has a realized
                // ListBoxItem for the item.
                var lListViewItem = (ContentBrowser.Instance.m_DockTreeview._Treeview._Treeview.ItemContainerGenerator.ContainerFromItem(lAddedItem)) as ListBoxItem;
                if (lListViewItem != null)
                {
                    lListViewItem.IsSelected = true;
                }
                ContentBrowserItem lCBAsset = lAddedItem as ContentBrowserItem;
                // IsSelected is set and its change notification raised explicitly for each added
                // item.
                lCBAsset.IsSelected = true;
                lCBAsset.OnPropertyChanged("IsSelected");
                if (!lNewSelection.Contains(lCBAsset))
                {
                    lNewSelection.Add(lCBAsset);
                }
            }
            foreach (var lAddedItem in e.RemovedItems)
            {
                var lListViewItem = (ContentBrowser.Instance.m_DockTreeview._Treeview._Treeview.ItemContainerGenerator.ContainerFromItem(lAddedItem)) as ListBoxItem;
                if (lListViewItem != null)
                {
                    lListViewItem.IsSelected = false;
                }
                ContentBrowserItem lCBAsset = lAddedItem as ContentBrowserItem;
                // Each removed item is deselected with the same explicit notification.
                lCBAsset.IsSelected = false;
                lCBAsset.OnPropertyChanged("IsSelected");
                lNewSelection.Remove(lCBAsset);
            }

            // The list is replaced in place and one SelectedItems notification is raised after it
            // is filled.
            ModelView.SelectedItems.Clear();
            ModelView.SelectedItems.AddRange(lNewSelection);
            ModelView.OnPropertyChanged("SelectedItems");

            // Lowered again so the next user selection change is processed.
            ModelView.SyncContentBrowserItems--;
        }
        #endregion
    }
}
