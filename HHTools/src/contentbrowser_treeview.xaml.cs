/*
 * Runs the folder tree of the content browser: it keeps the shared view model's selection in step
 * with the rows picked in the `_Treeview` list, and it moves files and folders by drag and drop. A
 * left press records a start point. Moving past a small threshold copies the selected rows into
 * DraggedNodes. Later moves look for a target row and highlight it with adorners. Release calls
 * OnMouseDrop, which asks for confirmation and then moves the items. A second path starts a WPF
 * DoDragDrop from OnMouseMove and finishes through OnItemDragOver and OnItemDrop. The view model's
 * SyncContentBrowserItems counter stops OnSelectedItemChanged from running while a move or another
 * sync is under way.
 */
using HHTools.Utils;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.Linq;
using HHTools.Editors;
using ProcessPriorityClass = System.Diagnostics.ProcessPriorityClass;
namespace HHTools
{
    /// <summary>
    /// Interaction logic for ContentBrowser_Treeview.xaml
    /// </summary>
    public partial class ContentBrowser_Treeview : UserControl
    {
        /// <summary>
        /// Static, so every instance shares it. OnSelectedItemChanged passes it to
        /// ParentFoldersContainsItem as the earlier set of implicit folders, and matching entries
        /// from it are carried into the new set.
        /// </summary>
        public static System.Collections.Generic.List<ContentBrowserItem> _OldImplicitFolders = new System.Collections.Generic.List<ContentBrowserItem>();
        /// <summary>
        /// While true, OnSelectedItemChanged returns at once and leaves the view model's selection
        /// untouched.
        /// </summary>
        public static bool _TreeviewUpdating = false;
        /// <summary>
        /// Each call returns the static ContentBrowserViewModel.ViewModel, so all instances read
        /// and write one view model.
        /// </summary>
        public ContentBrowserViewModel                                      ModelView
        {
            get 
            {
                return ContentBrowserViewModel.ViewModel;
            }
        }
        #region fields
        /// <summary>
        /// How far, in device-independent units, the pointer must move from _startPoint on either
        /// axis before a drag starts. With 4, a move of 5 on X starts one and a move of exactly 4
        /// does not.
        /// </summary>
        int         _MinimumDragDistance = 4;
        /// <summary>
        /// Taken with GetPosition(null), so it is relative to the root; OnPreviewMouseMove compares
        /// against it in the same space.
        /// </summary>
        Point       _startPoint;
        /// <summary>
        /// Set once a drag has started and cleared only by ClearDragDrop. While set, left presses
        /// are swallowed and a release performs the drop.
        /// </summary>
        bool        _IsDragging     = false;
        /// <summary>
        /// Set by a left press and by ClearDragDrop, cleared by a left release; mouse moves can
        /// start a drag only while it is set.
        /// </summary>
        bool        _CanDrag        = false;

        /// <summary>
        /// Row under the pointer accepted by FindTargetNodeIFP. It may be a file, in which case
        /// OnMouseDrop moves into its parent. Null means a drop does nothing.
        /// </summary>
        ContentBrowserItem TargetParentNode = null;
        int TargetIndex = -1;

        /// <summary>
        /// Highlights for the destination folder row and, when the pointer is over a file, for that
        /// file row.
        /// </summary>
        HHTools.Editors.DragDropAdorner _ParentAdorner    = null;
        HHTools.Editors.DragDropAdorner _SiblingAdorner   = null;

        /// <summary>
        /// Layers the adorners were added to, kept so DetachAdorners removes each from the same
        /// layer.
        /// </summary>
        AdornerLayer                    _saveAdornerSibling = null;
        AdornerLayer                    _saveAdornerParent = null;

        #endregion // fields
        public ContentBrowser_Treeview()
        {
            // Set before InitializeComponent so the XAML bindings resolve against the shared view
            // model from the start.
            DataContext = ModelView;
            InitializeComponent();
        }
        /// <summary>
        /// Asks ContentBrowser to open each selected item by its VirtualPath, in selection order;
        /// used by double clicks and by Return or Execute.
        /// </summary>
        public void                    LaunchEditor()
        {
            for (int i = 0; i < ModelView.SelectedItems.Count; ++i)
            {
                ContentBrowser.Instance.OpenResourceFile(ModelView.SelectedItems[i].VirtualPath);
            }
        }
        /// <summary>
        /// The Delete key calls this, passing true for deletePermanently when either Shift key is
        /// held.
        /// </summary>
        public void                     DeleteSelection(bool deletePermanently)
        {
            ModelView.SelectedItems.DeleteAll(true, deletePermanently);
        }
        void                            HandleContentItemLoaded(object sender, RoutedEventArgs e)
        {
        }
        void TreeViewItem_RequestBringIntoView(object sender, RoutedEventArgs e)
        {
            // Handling this event enables us to suppress all 
            // side effects of it (i.e. horizontal scrolling).
            e.Handled = true;
        }
        /// <summary>
        /// Selects the ContentBrowserItem stored in the Tag of the row under a right click, so the
        /// context menu acts on it. A click on empty space clears TargetParentNode instead.
        /// </summary>
        void                    OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxExItem item = HHTools.Utils.TreeviewHelper.TryFindFromPoint<ListBoxExItem>(_Treeview, e.GetPosition(_Treeview));

            if (item != null)
            {
                ContentBrowserItem it = item.Tag as ContentBrowserItem;
                it.IsSelected = true;
            }
            else
                TargetParentNode = null;
        }

        /// <summary>
        /// Collects, recursively, the destination paths that already exist and would be
        /// overwritten. A file counts unless it already sits in target or is a thumbnail path; its
        /// path is folderName + "/" + FileName + Extension, added once. A directory other than
        /// target recurses with its own name appended, mirroring the layout the move creates.
        /// Example: folder "tex" holding a file with FileName "a" and Extension ".png", dragged
        /// onto a target at "C:/data", checks "C:/data/tex/a.png".
        /// </summary>
        void        PopulateFilesToOverwrite(ContentBrowserItem target, string folderName, ContentBrowserItem cIt, ref System.Collections.Generic.List<string> filesToOverwrite)
        {
            if (cIt.IsFile && cIt.Parent != target && !ContentBrowserItem.IsThumbnailPath(cIt.VirtualPath))
            {
                string p = (folderName + '/' + cIt.FileName + cIt.Extension);
                if (System.IO.File.Exists(p))
                {
                    if (!filesToOverwrite.Contains(p))
                        filesToOverwrite.Add(p);
                }
            }
            else if (cIt.IsDirectory && cIt != target)
            {
                foreach (ContentBrowserItem it in cIt.Items)
                    PopulateFilesToOverwrite(target, folderName + "/" + cIt.FileName, it, ref filesToOverwrite);
            }
        }

        /// <summary>
        /// Shows up to two Yes/No dialogs: first for dragged folders, then for files that would be
        /// overwritten. Any answer other than Yes returns false, and the second dialog appears only
        /// if the first was accepted. It returns true when both are accepted or when there is
        /// nothing to warn about.
        /// </summary>
        bool        WarnIfThereAreFoldersToMoveOrIfDestinationAlreadyContainsFiles(ContentBrowserItem target)
        {
            System.Collections.Generic.List<string> moveFolders = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> filesToOverwrite = new System.Collections.Generic.List<string>();

            foreach (ContentBrowserItem cIt in ContentBrowser.Instance.ViewModel.DraggedNodes)
            {
                PopulateFilesToOverwrite(target, target.AbsolutePath, cIt, ref filesToOverwrite);

                // Each dragged folder not already in target adds the destination's VirtualPath to
                // the list, so the dialog shows that path once per such folder.
                if (cIt.IsDirectory && cIt.Parent != target)
                {
                    moveFolders.Add(target.VirtualPath);
                }
            }
            if (moveFolders.Count > 0)
            {
                string text = "Are you sure you want to move these directories (and all their sub-directories into) : " + "\n";
                foreach (string folder in moveFolders)
                    text += folder + "\n";

                if (MessageBox.Show(text,
                        "Warning",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    return false;
            }
            if(filesToOverwrite.Count > 0)
            {
                string text = "Are you sure you want to overwrite :" + "\n";
                foreach (string folder in filesToOverwrite)
                    text += folder + "\n";

                if (MessageBox.Show(text,
                        "Info",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Performs the move once a target exists and nodes are dragged. A file target is swapped
        /// for its parent folder. SyncContentBrowserItems is raised for the whole step so selection
        /// events fired by the moves are ignored. After confirmation, every dragged item not
        /// already in the destination is moved, then QueryFilterChanged refreshes the filtered
        /// views. The counter is lowered even when the user cancels, and drag state is always reset
        /// at the end.
        /// </summary>
        void OnMouseDrop()
        {
            _Treeview.ReleaseMouseCapture();
            
            if (null != TargetParentNode)
            {
                if(ContentBrowser.Instance.ViewModel.DraggedNodes.Count > 0)
                {
                    ContentBrowserItem it = this.TargetParentNode;

                    if (!this.TargetParentNode.IsDirectory)
                        it = this.TargetParentNode.Parent;

                    ModelView.SyncContentBrowserItems++;

                    if (WarnIfThereAreFoldersToMoveOrIfDestinationAlreadyContainsFiles(it))
                    {
                        foreach (ContentBrowserItem cIt in ContentBrowser.Instance.ViewModel.DraggedNodes)
                        {
                            if (cIt.Parent != it)
                            {
                                // Files and directories get the same call; an item that is neither
                                // is not moved.
                                if (cIt.IsDirectory)
                                    cIt.MoveToFolder(it.AbsolutePath, false, true, true);
                                else
                                    if (cIt.IsFile)
                                        cIt.MoveToFolder(it.AbsolutePath, false, true, true);
                            }
                        }
                        ModelView.QueryFilterChanged();
                    }
                   
                    ModelView.SyncContentBrowserItems--;
                }
            }

            ClearDragDrop();
        }
        /// <summary>
        /// Drops only when a drag actually started; a plain click just disarms dragging.
        /// </summary>
        void                            OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_IsDragging)
            {
                OnMouseDrop();
            }

            _CanDrag = false;
        }
        /// <summary>
        /// Returns every piece of drag state to idle: no target, TargetIndex -1, no dragged nodes,
        /// no highlights, dragging armed but not in progress.
        /// </summary>
        void                            ClearDragDrop()
        {
            TargetParentNode = null;
            TargetIndex = -1;
            ContentBrowser.Instance.ViewModel.DraggedNodes.Clear();
            DetachAdorners();
            _CanDrag = true;
            _IsDragging = false;
        }

        /// <summary>
        /// Resolves the row under the pointer into a drop target and highlights it, returning
        /// whether one was accepted. The destination is the row itself for a folder or its parent
        /// for a file. It is refused when it is a dragged node or inside one according to Contains,
        /// so a folder cannot be dropped into itself or its subtree. That refusal detaches adorners
        /// but leaves TargetParentNode as it was, while finding no row clears it.
        /// </summary>
        bool                            FindTargetNodeIFP(AMousePositionGetter e, int index)
        {
            ListBoxExItem item = HHTools.Utils.TreeviewHelper.TryFindFromPoint<ListBoxExItem>(_Treeview, e.GetPosition(_Treeview), index);

            if (item == null)
            {
                TargetParentNode = null;
                return false;
            }

            ContentBrowserItem it = item.Tag as ContentBrowserItem;
            ContentBrowserItem sibling = it;

            if (!it.IsDirectory)
                sibling = it.Parent;

            foreach (ContentBrowserItem dragged in ContentBrowser.Instance.ViewModel.DraggedNodes)
            {
                if (dragged == sibling || dragged.Contains(sibling))
                {
                    DetachAdorners();
                    return false;
                }
            }

            // A folder row is highlighted alone as the parent.
            if (it.IsDirectory)
            {
                TargetParentNode = it;
                AttachAdorners(item, null, true);
                return true;
            }
            else
            {
                // A file row highlights its parent folder row and itself, but TargetParentNode
                // keeps the file. A file with no parent is not a target.
                if (it.Parent != null)
                {
                    // The parent's position in FilteredContentFoldersFlat is used as the row index
                    // in _Treeview, so both must list items in the same order. When no container
                    // comes back, AttachAdorners skips the parent highlight.
                    int parentIndex = ContentBrowser.Instance.ViewModel.FilteredContentFoldersFlat.IndexOf(it.Parent);
                    ListBoxExItem parentItem = (ListBoxExItem)_Treeview.ItemContainerGenerator.ContainerFromIndex(parentIndex);
                    TargetParentNode = it;
                    AttachAdorners(parentItem, item, true);
                    return true;
                }
            }
            return false;
        }
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Fills the asset templates before the context menu shows.
            Editor.FillAssetsTemplate();
        }
        /// <summary>
        /// A press during a drag is swallowed so it does not change the selection. Otherwise it
        /// records where the press happened, arms dragging, and empties DraggedNodes so the next
        /// drag starts from the current selection.
        /// </summary>
        void                                            OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _Treeview.ReleaseMouseCapture();
            if (_IsDragging)
            {
                e.Handled = true;
                return;
            }
            // Remember the current point
            _startPoint = e.GetPosition(null);
            _CanDrag = true;

            ContentBrowser.Instance.ViewModel.DraggedNodes.Clear();
        }
        /// <summary>
        /// Swallows left presses on the list while a drag is in progress.
        /// </summary>
        void                                            OnListBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_IsDragging)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Forwards the key to the selected item's PreviewKeyDownCommand, or to the selected
        /// folder's only when no item is selected; at most one command runs.
        /// </summary>
        void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var selItem = ContentBrowser.Instance.ViewModel.SelectedItem;
            var selFolder = ContentBrowser.Instance.ViewModel.SelectedFolder;
            if (selItem != null)
            {
                selItem.PreviewKeyDownCommand.Execute(selItem);
            }
            else
            {
                if (selFolder != null)
                {
                    selFolder.PreviewKeyDownCommand.Execute(selFolder);
                }
            }
        }

        /// <summary>
        /// Removes the highlight but leaves the drag in progress.
        /// </summary>
        void                                            OnMouseLeave(object sender, MouseEventArgs e)
        {
            DetachAdorners();
        }

        /// <summary>
        /// With the left button held and dragging armed, works in two phases. Before the threshold,
        /// it waits until the pointer has moved more than _MinimumDragDistance on either axis, then
        /// starts the drag. After that, each move retargets the highlight. _IsDragging is set even
        /// when StartDrag finds no selection; later moves then find DraggedNodes empty and only
        /// detach adorners.
        /// </summary>
        void                                            OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _CanDrag)
            {
                if (!_IsDragging)   // Start a drag operation
                {
                    Point mousePos = e.GetPosition(null);
                    if (Math.Abs(mousePos.X - _startPoint.X) > _MinimumDragDistance ||
                        Math.Abs(mousePos.Y - _startPoint.Y) > _MinimumDragDistance)
                    {
                        StartDrag(e);
                        _IsDragging = true;
                    }
                }
                else        // Update the adorners
                {
                    if (ContentBrowser.Instance.ViewModel.DraggedNodes.Count > 0)
                    {
                        if (!FindTargetNodeIFP(new HHTools.Editors.AMousePositionGetter(e), 0))
                        {
                            DetachAdorners();
                        }
                    }
                    else 
                        DetachAdorners();
                }
            }
        }
        /// <summary>
        /// Clears the highlight when a WPF drag leaves an item.
        /// </summary>
        void                                            OnItemDragLeave(object sender, DragEventArgs e)
        {
            DetachAdorners();
        }
        /// <summary>
        /// Data without a ContentBrowserItem entry is marked handled without setting Effects. A
        /// payload with an accepted target gets the Move effect, and any other payload loses the
        /// highlight.
        /// </summary>
        void                                            OnItemDragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ContentBrowserItem)))
            {
                e.Handled = true;
                return;
            }

            if (FindTargetNodeIFP(new HHTools.Editors.AMousePositionGetter(e), 0))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
            else
                DetachAdorners();
        }
        /// <summary>
        /// With a target, performs the same move as a mouse release and then resets drag state
        /// again; with no target the drop does nothing.
        /// </summary>
        void                                            OnItemDrop(object sender, DragEventArgs e)
        {
            bool isSuccess = false;
            if (null != TargetParentNode)
            {
                if (!isSuccess)
                    OnMouseDrop();

                ClearDragDrop();
            }
        }

        /// <summary>
        /// Copies every selected row of _Treeview into DraggedNodes as a ContentBrowserItem and
        /// writes the outcome to the console.
        /// </summary>
        void                                            StartDrag(MouseEventArgs e)
        {
            if (_Treeview.SelectedItems.Count > 0)
            {
                _IsDragging = true;

                foreach (object it in _Treeview.SelectedItems)
                    ContentBrowser.Instance.ViewModel.DraggedNodes.Add(it as ContentBrowserItem);

                Console.WriteLine(" => StartDrag OK !");
            }
            else
                Console.WriteLine(" => StartDrag FAILED !");
        }

        /// <summary>
        /// Removes each adorner from the layer saved when it was attached and clears both
        /// references; with nothing attached it does nothing.
        /// </summary>
        void                                            DetachAdorners()
        {
            if (_ParentAdorner != null)
            {
                _saveAdornerParent.Remove(_ParentAdorner);
                _saveAdornerParent = null;
                _ParentAdorner = null;
            }
            if (_SiblingAdorner != null)
            {
                _saveAdornerSibling.Remove(_SiblingAdorner);
                _saveAdornerSibling = null;
                _SiblingAdorner = null;
            }
        }

        /// <summary>
        /// Detaches first, so at most one parent and one sibling highlight exist at a time. Only
        /// the sibling adorner receives isBottom; the parent uses the one-argument constructor.
        /// </summary>
        void                                            AttachAdorners(FrameworkElement parent, FrameworkElement sibling, bool isBottom)
        {
            DetachAdorners();

            if (sibling != null)
            {
                _SiblingAdorner = new HHTools.Editors.DragDropAdorner(sibling, isBottom);
                _saveAdornerSibling = AdornerLayer.GetAdornerLayer(sibling);
                _saveAdornerSibling.Add(_SiblingAdorner);
            }

            if (parent != null)
            {
                _ParentAdorner = new HHTools.Editors.DragDropAdorner(parent);
                _saveAdornerParent = AdornerLayer.GetAdornerLayer(parent);
                _saveAdornerParent.Add(_ParentAdorner);
            }
        }

        void                                            HandleMouseMove(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Opens the selected items and marks the event handled so it is not processed further.
        /// </summary>
        void                                            HandleMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            LaunchEditor();
            e.Handled = true;
        }
        void                                            HandleContentItemUnloaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Hovering a file row asks it to reload its thumbnail if needed; folder rows are ignored.
        /// </summary>
        void                                            OnMouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            ContentBrowserItem cIt = element.Tag as ContentBrowserItem;

            if (!cIt.IsDirectory)
            {
                cIt.ReloadThumbnailIFN(false);
            }
        }
        /// <summary>
        /// Return or Execute opens the selection, and Delete deletes it. Delete is permanent when
        /// either Shift key is held.
        /// </summary>
        void                                            OnContentListKeyDown(object sender, KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Execute)
            {
                LaunchEditor();
            }
            if (e.Key == Key.Delete)
            {
                DeleteSelection(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
            }
        }
        /// <summary>
        /// The WPF drag path. With the left button down and a selection, the first selected item is
        /// put in a DataObject under the ContentBrowserItem type, which OnItemDragOver checks for.
        /// All selected items are copied into DraggedNodes. DoDragDrop does not return until the
        /// drag ends.
        /// </summary>
        void                                            OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (ModelView.SelectedItems.Count > 0)
                {
                    // Package the data.
                    DataObject data = new DataObject();
                    data.SetData(typeof(ContentBrowserItem), ModelView.SelectedItems[0]);
                    ModelView.DraggedNodes.Clear();
                    foreach (ContentBrowserItem it in ModelView.SelectedItems)
                        ModelView.DraggedNodes.Add(it);

                    DragDrop.DoDragDrop(this, data, DragDropEffects.Copy | DragDropEffects.Move);
                }
            }
        }
        void                                            OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LaunchEditor();
            e.Handled = true;
        }

        /// <summary>
        /// Replaces the selection with the single item given, or empties it when null, and raises
        /// IsSelected so bindings update.
        /// </summary>
        public void SelectItemIFP(ContentBrowserItem it)
        {
            ContentBrowserItemCollection savedSelectedItems = new ContentBrowserItemCollection();
            savedSelectedItems.AddRange(ModelView.SelectedItems);

            ModelView.SelectedItems.Clear();
            if (it != null)
            {
                ModelView.SelectedItems.Add(it);

                it.IsSelected = true;
                it.OnPropertyChanged("IsSelected");
                it.RefreshFilteredItemIFN(false);
            }


            var cIt = ModelView.SelectedFolder;

        }

        /// <summary>
        /// Makes a directory the only selected folder and raises SelectedFolder and FilteredItems
        /// so bound views reload. A non-directory is ignored.
        /// </summary>
        public void SelectFolderIFP(ContentBrowserItem it)
        {
            if (it.IsDirectory)
            {
                ModelView.SelectedFolders.Clear();
                ModelView.SelectedFolders.Add(it);

                ModelView.OnPropertyChanged("SelectedFolder");
                it.OnPropertyChanged("FilteredItems");
                
                it.IsSelected = true;
                it.OnPropertyChanged("IsSelected");

            }
        }
        /// <summary>
        /// Adds to SelectedFolders without clearing it, so OnSelectedItemChanged can gather several
        /// folders.
        /// </summary>
        void _SelectFolder(ContentBrowserItem it)
        {
            ModelView.SelectedFolders.Add(it);
            it.IsSelected = true;
            it.OnPropertyChanged("IsSelected");
            it.RefreshFilteredItemIFN(false);
        }

        /// <summary>
        /// Tells whether folder `it` is already covered. It returns true when any explicitly
        /// selected folder is a root (no Parent) or its FullKey is a prefix of it's. For example,
        /// "root/tex" is covered by "root". Otherwise every old implicit folder that is a root or a
        /// prefix is copied once into newImplicitFolders. The result is then whether that list is
        /// non-empty, which can also be true because of entries added by earlier calls.
        /// </summary>
        bool ParentFoldersContainsItem(ContentBrowserItem it, ref System.Collections.Generic.List<ContentBrowserItem> oldImplicitFolders, ref System.Collections.Generic.List<ContentBrowserItem> newImplicitFolders)
        {
            foreach(var sf in ModelView.SelectedFolders)
            {
                if (sf.Parent == null)
                    return true;

                if (it.FullKey.StartsWith(sf.FullKey))
                {
                    return true;
                }
            }
            foreach (var sf in oldImplicitFolders)
            {
                if (sf.Parent == null)
                {
                    if (!newImplicitFolders.Contains(sf))
                        newImplicitFolders.Add(sf);
                    continue;
                }
                if (it.FullKey.StartsWith(sf.FullKey) && !newImplicitFolders.Contains(sf))
                {
                    newImplicitFolders.Add(sf);
                }
            }

            return newImplicitFolders.Count > 0;
        }

        /// <summary>
        /// Rebuilds the view model's selection from the rows selected in the list, unless a move or
        /// sync is running (counter above zero) or _TreeviewUpdating is set. Selected folders
        /// become explicit. Selected files become items, and each file's parent becomes an implicit
        /// folder unless ParentFoldersContainsItem finds it covered. The detail and thumbnail views
        /// then follow the folders in play.
        /// </summary>
        void                                            OnSelectedItemChanged(object sender, SelectionChangedEventArgs args)
        {
            if (ModelView.SyncContentBrowserItems > 0)
            {
                return;
            }
            if (_TreeviewUpdating)
                return;
            ModelView.SyncContentBrowserItems++;

            // Holds the view model's monitor for the whole rebuild.
            lock (ModelView)
            {
                System.Collections.IList currentlySelectedItems = (sender as ListBoxEx).SelectedItems;

                if (currentlySelectedItems != null)
                {
                    // Keep previous selected items
                    ContentBrowserItemCollection savedSelectedItems = new ContentBrowserItemCollection();
                    savedSelectedItems.AddRange(ModelView.SelectedItems);

                    ModelView.SelectedFolders.Clear();

                    ModelView.SelectedItems.Clear();

                    var list = new System.Collections.Generic.List<ContentBrowserItem>();

                    // Entries that are not ContentBrowserItem become null in the list.
                    foreach (Object it in currentlySelectedItems)
                    {
                        var cIt = it as ContentBrowserItem;

                        list.Add(cIt);
                    }
                    // Folders are selected before files so that ParentFoldersContainsItem sees the
                    // complete SelectedFolders.
                    foreach(var it in list)
                    {
                        if (it.IsDirectory)
                        {
                            _SelectFolder(it);
                        }
                    }

                    var newImplicitSelectedFolders = new System.Collections.Generic.List<ContentBrowserItem>();
                    foreach (var it in list)
                    {
                        if (!it.IsDirectory)
                        {
                            ModelView.SelectedItems.Add(it);

                            it.IsSelected = true;
                            it.OnPropertyChanged("IsSelected");
                            it.RefreshFilteredItemIFN(false);

                            if (!ParentFoldersContainsItem(it.Parent, ref _OldImplicitFolders, ref newImplicitSelectedFolders))
                            {
                                if (!newImplicitSelectedFolders.Contains(it.Parent))
                                    newImplicitSelectedFolders.Add(it.Parent);
                            }
                        }
                    }
                    // Holds only the folders implied by files, taken before the explicit folders
                    // are appended below.
                    ModelView.ImplicitSelectedFolders.Clear();
                    ModelView.ImplicitSelectedFolders.AddRange(newImplicitSelectedFolders);

                    // From here the count covers both kinds. Example: a file in folder A plus an
                    // explicit folder B that does not cover A gives 2, so both views are emptied.
                    // A lone file in A gives 1, so A's contents are shown. With 0 the views are
                    // left as they were.
                    newImplicitSelectedFolders.AddRange(ModelView.SelectedFolders);
                    if (newImplicitSelectedFolders.Count > 0)
                    {
                        if (newImplicitSelectedFolders.Count > 1)
                        {
                            ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.ItemsSource = new List<ContentBrowserItem>();
                            ContentBrowser.Instance.m_DockDetails._DetailsView._DetailsView.ItemsSource = new List<ContentBrowserItem>();
                            ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.UnselectAll();
                            ContentBrowser.Instance.m_DockDetails._DetailsView._DetailsView.UnselectAll();
                        }
                        else
                        {
                            // Both views show the single folder's flattened contents without
                            // subfolders: the details view through SetItemSource, the thumbnails
                            // through ItemsSource followed by a refresh.
                            ContentBrowser.Instance.m_DockDetails._DetailsView.SetItemSource(newImplicitSelectedFolders[0].FlattenFilteredItemsWithoutFolder);
                            ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.ItemsSource = newImplicitSelectedFolders[0].FlattenFilteredItemsWithoutFolder;
                            ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.Items.Refresh();



                            // Selected files are highlighted again in the thumbnails. Items whose
                            // container has not been generated yet are skipped.
                            ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.UnselectAll();
                            foreach (var cIt in ModelView.SelectedItems)
                            {
                                cIt.IsSelected = true;
                                cIt.OnPropertyChanged("IsSelected");


                                var simpleListBoxItem = (ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.ItemContainerGenerator.ContainerFromItem(cIt) as System.Windows.Controls.ListBoxItem);
                                if (simpleListBoxItem != null)
                                    simpleListBoxItem.IsSelected = true;
                            }
                        }
                    }
                }
            }
            // Paired with the increment above, so later selection changes are processed again.
            ModelView.SyncContentBrowserItems--;
        }


        /// <summary>
        /// The clicked element's Tag carries the ResourceTemplate. The asset is created in the
        /// selected folder's AbsolutePath, and nothing happens when no folder is selected.
        /// </summary>
        void OnCreateAsset(object sender, RoutedEventArgs e)
        {
            FrameworkElement parent = sender as FrameworkElement;

            ResourceTemplate templ = parent.Tag as ResourceTemplate;

            if (ModelView.SelectedFolder != null)
            {
                ModelView.OnCreateAsset(templ, ModelView.SelectedFolder.AbsolutePath);
            }
        }

    }

    /// <summary>
    /// Turns a nesting level into an indent of 16 units per level, so level 3 gives 48. The bound
    /// value must be a boxed int, or the cast throws.
    /// </summary>
    public class ConvertLevelToIndent : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (((int)value) * /*indentSize*/16);
        }

        // ConvertBack is not implemented for a OneWay binding.
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Not supported - ConvertBack should never be called in a OneWay Binding.");
        }
    }

}
