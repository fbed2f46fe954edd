/*
 * Presents the content browser's items as a sortable details list with one column per
 * resource-info category, and passes user actions on it to the shared view model and the
 * ContentBrowser singleton. Selection changes in the list are merged into the view model's
 * SelectedItems and copied onto the thumbnail preview list. While one change is being applied, the
 * view model's SyncContentBrowserItems counter makes any nested change return early. Double-click
 * and Delete act on that same selection, and dropped files go to the importer.
 * GridViewColumnVisibilityManager keeps the first column list it sees for each ListView and
 * rebuilds the visible columns from it whenever a category's visibility changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using HHTools.Resources;
using HHTools.Utils;
using HHDock;

namespace HHTools
{
    public partial class ContentBrowser_DetailsView : UserControl
    {
        /// <summary>
        /// Not set by the constructor; it must be assigned before LaunchEditor, DeleteSelection or
        /// the key and selection handlers run, since they all dereference it.
        /// </summary>
        public ContentBrowserViewModel ModelView { get; set; }
        public bool m_IsDragging;
        public ContentBrowser_DetailsView()
        {
            this.m_IsDragging = false;
            this.InitializeComponent();

            // One column per resource-info category, headed by its name: the header menu shows or
            // hides it by that name, and a header click sorts by it.
            GridView gridView = _DetailsView.View as GridView;
            // Runs after InitializeComponent because _DetailsView only exists once the XAML is
            // loaded; e.g. a category named Size binds its cells to
            // ResourceInfosCollection[Size].StringValue.
            foreach (CategoryInfo category in AbstractResourceType.GlobalResourceInfosCategories)
                gridView.Columns.Add(new GridViewColumn { Header = category.CategoryName, DisplayMemberBinding = new Binding("ResourceInfosCollection[" + category.CategoryName + "].StringValue") });
        }   

        #region MAIN CONTENT FCT

        /// <summary>
        /// Called when user wants to launch specified editor for currenly selected item(s).
        /// </summary>
        public void LaunchEditor()
        {
            // Opens each selected item through the ContentBrowser singleton by its virtual path,
            // in selection order; with an empty selection nothing is opened.
            for (int i = 0; i < this.ModelView.SelectedItems.Count; i++)
            {
                ContentBrowser.Instance.OpenResourceFile(this.ModelView.SelectedItems[i].VirtualPath);
            }
        }

        /// <summary>
        /// Called when user did hit DELETE, SHIFT+DELETE or when the contentmenu was invoqued
        /// </summary>
        public void DeleteSelection(bool deletePermanently)
        {
            // deletePermanently is forwarded unchanged; the Delete key passes true when either
            // Shift key is held.
            this.ModelView.SelectedItems.DeleteAll(true, deletePermanently);
        }
        #endregion  // MAIN CONTENT FCT

        #region DETAILS VIEW

        private void HandleContentItemLoaded(object sender, RoutedEventArgs e)
        {
            // The item is resolved from its row container through the generator, not from the
            // sender's Tag, and is added to the shared item cache when the row is realised.
            ContentBrowserItem _item = _DetailsView.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject) as ContentBrowserItem;
            ContentBrowserItemCollection.AddContentItemInCache(_item);
        }

        private void HandleContentItemUnloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement _ele = sender as FrameworkElement;
            // The row's Tag must hold its ContentBrowserItem; any other Tag makes null reach
            // RemoveContentItemInCacheIFN.
            ContentBrowserItem _item = _ele.Tag as ContentBrowserItem;
            ContentBrowserItemCollection.RemoveContentItemInCacheIFN(_item);
        }

        /// <summary>
        /// Passes the mouse move to the row item's own command, with the row element as parameter;
        /// the row's DataContext must be a ContentBrowserItem.
        /// </summary>
        private void OnItemPreviewMouseMove(object sender, MouseEventArgs e)
        {
            ((sender as FrameworkElement).DataContext as ContentBrowserItem).PreviewMouseMoveCommand.Execute(sender);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement _ele = sender as FrameworkElement;
            ContentBrowserItem _item = _ele.Tag as ContentBrowserItem;
            // Hovering a file row asks it to reload its thumbnail if needed; directory rows are
            // skipped.
            if (!_item.IsDirectory)
                _item.ReloadThumbnailIFN(false);
        }
        
        private void OnContentListKeyDown(object sender, KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Delete removes the selection, permanently if either Shift key is down; every other
            // key goes to each selected item's PreviewKeyDownCommand with this control as
            // parameter.
            if (e.Key == Key.Delete)
            {
                this.DeleteSelection(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
            }
            else
            {
                for (int i = 0; i < this.ModelView.SelectedItems.Count; i++)
                    this.ModelView.SelectedItems[i].PreviewKeyDownCommand.Execute(this);
            }
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] _paths = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                // One .fbx path among the dragged files is enough for the copy cursor; ToLower
                // makes the check case-insensitive, so "a.png" plus "b.FBX" still shows Copy.
                // Otherwise Effects is left as it was.
                foreach (string _path in _paths)
                {
                    if (System.IO.Path.GetExtension(_path).ToLower().Equals(".fbx"))
                    {
                        e.Effects = DragDropEffects.Copy;       // set cursor to copy
                        break;
                    }
                }                   
            }
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Every dropped path is passed on, not only .fbx ones; the extension check of
                // OnDragOver is not repeated here.
                string[] _paths = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                ContentBrowser.Instance.OnImport(_paths);
            }
        }


        public void OnSelectionChanged ()
        {
        }
        private void _OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change raised while another is being applied, here or in the thumbnail list,
            // returns at once so the two lists don't keep re-selecting each other.
            if ( ModelView.SyncContentBrowserItems > 0 )
                return;

            ModelView.SyncContentBrowserItems++;

            // Change Preview 
            List<ContentBrowserItem> _SelectedItems = new List<ContentBrowserItem>(ModelView.SelectedItems);

            ListBoxItem _ListItem;
            ContentBrowserItem _ContentBrowserItem;
            foreach (var _item in e.AddedItems)
            {
                // The matching thumbnail row is selected only if the preview list has generated a
                // container for it; otherwise only the item's own flag is changed.
                _ListItem = ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.ItemContainerGenerator.ContainerFromItem(_item) as ListBoxItem;
                if ( _ListItem != null )
                    _ListItem.IsSelected = true;

                _ContentBrowserItem = _item as ContentBrowserItem;
                _ContentBrowserItem.IsSelected = true;
                // The change notice is raised by hand after setting IsSelected.
                _ContentBrowserItem.OnPropertyChanged("IsSelected");

                // The Contains check keeps an item already selected from being listed twice.
                if (!_SelectedItems.Contains(_ContentBrowserItem))
                    _SelectedItems.Add(_ContentBrowserItem);
            }

            foreach (var _item in e.RemovedItems)
            {
                _ListItem = ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.ItemContainerGenerator.ContainerFromItem(_item) as ListBoxItem;
                if (_ListItem != null)
                    _ListItem.IsSelected = false;

                _ContentBrowserItem = _item as ContentBrowserItem;
                _ContentBrowserItem.IsSelected = false;
                _ContentBrowserItem.OnPropertyChanged("IsSelected");

                _SelectedItems.Remove(_ContentBrowserItem);
            }

            // The same collection is cleared and refilled rather than replaced, so holders of a
            // reference to SelectedItems see the new contents.
            ModelView.SelectedItems.Clear();
            ModelView.SelectedItems.AddRange(_SelectedItems);

            // Inform Everyone that the Selected Items are changed
            ModelView.OnPropertyChanged("SelectedItems");

            // Must be reached after the increment above; otherwise the guard would make every
            // later selection change return early.
            ModelView.SyncContentBrowserItems--;
        }
        #endregion

        #region CREATE NEW RESOURCE FROM TEMPLATES

        /// <summary>
        /// Create New Empty Asset
        /// </summary>        
        private void OnCreateAsset(object sender, EventArgs e)
        {
            // Retrieve Template
            FrameworkElement _ele = sender as FrameworkElement;
            // The sender's Tag must hold the ResourceTemplate to instantiate.
            ResourceTemplate _template = _ele.Tag as ResourceTemplate;
		           
			// Nothing is created while no folder is selected; otherwise the asset goes into the
			// selected folder's absolute path.
			if (this.ModelView.SelectedFolder != null)
				this.ModelView.OnCreateAsset(_template, this.ModelView.SelectedFolder.AbsolutePath);
		}
        #endregion

        #region DETAILSVIEW GRIDCOLUMNS HANDLING

            /// <summary>
            /// Grid View Column Handling
            /// </summary>        
        
        void OnCategoryVisibilityChanged(object sender, RoutedEventArgs e)
        {
            _DetailsView.Items.Refresh();
            // The rows are refreshed, then the columns are rebuilt from each category's IsVisible
            // flag.
            GridViewColumnVisibilityManager.UpdateListView(_DetailsView);
        }

        /// <summary>
        /// _lastHeaderClicked and _lastDirection remember the last sort so that a second click on
        /// the same header flips its direction.
        /// </summary>
        GridViewColumnHeader _lastHeaderClicked = null;
        ListSortDirection _lastDirection = ListSortDirection.Ascending;
        /// <summary>
        /// The list currently shown, set by SetItemSource and replaced by each sorted result.
        /// </summary>
        SortableObservableCollection<ContentBrowserItem> _Items;
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            ListSortDirection direction;

            // Clicks not coming from a header, or from the padding header to the right of the last
            // column, are ignored.
            if ( headerClicked != null &&
                 headerClicked.Role != GridViewColumnHeaderRole.Padding )
            {
                // E.g. first click on "Name" gives Ascending, the second Descending, the third
                // Ascending again; a click on "Size" after that starts at Ascending.
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }                
                // The header text is the category name set in the constructor and serves as the
                // sort key; a header that is not a string gives null.
                string headerText = headerClicked.Column.Header as string;

                // Sort gets _Items by ref and returns the sorted collection, which is stored back
                // and shown through SetItemSource below.
                _Items = ContentBrowserItem.Sort(ref _Items, headerText, direction);
                if (direction == ListSortDirection.Ascending)
                {
                    // Only the sorted column shows an arrow, taken from this control's resources;
                    // the previous header's arrow is cleared below.
                    headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Remove arrow from previously sorted header
                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;

                // Because SetItemSource unselects all rows, each sort also clears the selection.
                this.SetItemSource(_Items);
            }
        }

        /// <summary>
        /// Replaces the list's source and keeps it as _Items for header sorting; UnselectAll then
        /// raises a selection change for any rows that were selected.
        /// </summary>
        public void SetItemSource(SortableObservableCollection<ContentBrowserItem> src)
        {
            _Items = src;
            _DetailsView.ItemsSource = src;
            _DetailsView.Items.Refresh();            
            _DetailsView.UnselectAll();
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            // Sorts through the default collection view with one SortDescription on property path
            // sortBy, replacing any earlier ones.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(_DetailsView.ItemsSource);
            dataView.SortDescriptions.Clear();

            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        private void OnMouseDBClick(object sender, MouseButtonEventArgs e)
        {
            Point _currentMousePos = e.GetPosition(this);
            // The limit is in device-independent pixels measured from the top of this control.
            if (_currentMousePos.Y <= 20)   // skip the headers
            {                
                return;
            }

            // Any Shift, Alt or Ctrl key held cancels the editor launch.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ||
                Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt) ||
                Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // dont launch editor                
                return;
            }

            this.LaunchEditor();
            // Marked handled so the double-click goes no further.
            e.Handled = true;
        }
        #endregion
    }

    /// <summary>
    /// Helper class to hide/unhide a GridViewColumn
    /// </summary>    
    public class GridViewColumnVisibilityManager
    {
        /// <summary>
        /// Keyed by ListView; the first column list captured for a view is kept from then on, so
        /// hidden columns can later be put back in their first order.
        /// </summary>
        private static Dictionary<ListView, List<GridViewColumn>> _GridviewState = new Dictionary<ListView, List<GridViewColumn>>();

        /// <summary>
        /// Registered with default true, but GetIsVisible below reads visibility from the category
        /// list, not from this property.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
          DependencyProperty.RegisterAttached("IsVisible", typeof(bool),
          typeof(GridViewColumnVisibilityManager), new UIPropertyMetadata(true));

        /// <summary>
        /// Setting it to true on a ListView ties the column rebuild to that view's Loaded,
        /// TargetUpdated and DataContextChanged events.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
          DependencyProperty.RegisterAttached("Enabled", typeof(bool),
          typeof(GridViewColumnVisibilityManager),
          new UIPropertyMetadata(false, OnEnabledChanged));

        /// <summary>
        /// E.g. columns A, B, C are stored on the first call; hiding B leaves A, C; showing B again
        /// rebuilds A, B, C from the stored list. Columns added after the first call are not in
        /// that list and are dropped on the next rebuild.
        /// </summary>
        public static void UpdateListView(ListView lv)
        {
            GridView gridView = lv.View as GridView;
            if (gridView == null || gridView == null || gridView.Columns == null) return;

            List<GridViewColumn> columnState = gridView.Columns.ToList();

            // Do I already have this one on my gridviews dict?
            if (!_GridviewState.ContainsKey(lv))
            {
                _GridviewState.Add(lv, gridView.Columns.ToList());
            }
            else
            {
                columnState = _GridviewState[lv];
            }

           

            List<GridViewColumn> gridColumns = new List<GridViewColumn>();

            foreach (GridViewColumn column in columnState)
            {
                if (GetIsVisible(column))
                {
                    gridColumns.Add(column);
                }
            }
            
            // Columns are cleared and re-added in stored order, so a hidden column reappears in
            // its first position.
            gridView.Columns.Clear();
                        
            foreach (GridViewColumn gcolumn in gridColumns)
            {                
                gridView.Columns.Add(gcolumn);
            }
        }

        public static bool GetIsVisible(GridViewColumn obj)
        {

            // Visibility is looked up by header text; a header matching no category counts as
            // hidden and is dropped on the next rebuild.
            string columnHeaderToProcess = obj.Header.ToString();

            foreach (CategoryInfo Category in AbstractResourceType.GlobalResourceInfosCategories)
            {
                if (Category.CategoryName == columnHeaderToProcess)
                    return Category.IsVisible;
            }
            return false;
        }
        public static void SetIsVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsVisibleProperty, value);
        }

        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }
        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        private static void OnEnabledChanged(
          DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ListView lv = obj as ListView;
            if (lv != null)
            {
                bool enabled = (bool)e.NewValue;

                // Handlers are attached only when it changes to true; nothing removes them when it
                // changes back to false.
                if (enabled)
                {
                    lv.Loaded += (sender, e2) => UpdateListView((ListView)sender);
                    lv.TargetUpdated += (sender, e2) => UpdateListView((ListView)sender);
                    lv.DataContextChanged += (sender, e2) => UpdateListView((ListView)sender);
                }
            }
        }

    }
}
