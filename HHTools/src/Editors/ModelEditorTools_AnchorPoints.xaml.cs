/*
 * Window for anchor points that shows a published tree and a second tree (_TreeviewHooks) that
 * drags start from. When a content-browser item is dropped on a published entry, that entry is
 * rebound to the item's path and the backend is told of a new sub-entity. When a hook is dropped,
 * it is published through the backend unless an entry with the same Name is already published.
 * Pressing Delete on a selected published entry asks the backend to remove it. Both collections
 * are dependency properties whose change callbacks forward to overridable methods that do nothing
 * here.
 */
using HHTools.File;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HHTools.Editors
{
    public partial class ModelEditorTools_AnchorPoints : Window
    {
        IModelEditorBackend m_Backend;

        public ModelEditorTools_AnchorPoints(IModelEditorBackend b)
        {
            m_Backend = b;
            InitializeComponent();
        }

        /// <summary>
        /// The default collection in the metadata is created once and is shared by every window
        /// that never sets publishedHook.
        /// </summary>
        public static readonly DependencyProperty PublishedHookItemCollectionProperty =
            DependencyProperty.Register("publishedHook", typeof(PublishedAnimationItemCollection),
            typeof(ModelEditorTools_AnchorPoints), new FrameworkPropertyMetadata(new PublishedAnimationItemCollection(), new PropertyChangedCallback(PublishedHookItemCollectionPropertyChanged)));

        public PublishedAnimationItemCollection publishedHook
        {
            get
            {
                return (PublishedAnimationItemCollection)GetValue(PublishedHookItemCollectionProperty);
            }
            set
            {
                SetValue(PublishedHookItemCollectionProperty, value);
            }
        }
        private static void PublishedHookItemCollectionPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ModelEditorTools_AnchorPoints hook = o as ModelEditorTools_AnchorPoints;
            // The property is registered on this type, so o is a ModelEditorTools_AnchorPoints or
            // a subclass of it.
            hook.OnPublishedHookItemCollectionChanged((PublishedAnimationItemCollection)e.NewValue);
        }
        public virtual void OnPublishedHookItemCollectionChanged(PublishedAnimationItemCollection val) { }


        public static readonly DependencyProperty bonesCollectionProperty = DependencyProperty.Register("bonesCollection", typeof(PublishedAnimationItemCollection), typeof(ModelEditorTools_AnchorPoints), new FrameworkPropertyMetadata(new PublishedAnimationItemCollection(), new PropertyChangedCallback(bonesCollectionPropertyChanged)));

        public PublishedAnimationItemCollection bonesCollection
        {
            get
            {
                return (PublishedAnimationItemCollection)GetValue(bonesCollectionProperty);
            }
            set
            {
                SetValue(bonesCollectionProperty, value);
            }
        }
        private static void bonesCollectionPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ModelEditorTools_AnchorPoints hook = o as ModelEditorTools_AnchorPoints;
            hook.OnbonesCollectionChanged((PublishedAnimationItemCollection)e.NewValue);
        }
        public virtual void OnbonesCollectionChanged(PublishedAnimationItemCollection val) { }

        /// <summary>
        /// Gives access to the published tree; assignments to the setter are ignored.
        /// </summary>
        public TreeView TreeViewPublished
        {
            get
            {
                return _TreeviewPublished;
            }
            private set
            {
            }
        }
        public void OnDrop(Object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem)))
            {
                ContentBrowserItem drop = (ContentBrowserItem)e.Data.GetData(typeof(ContentBrowserItem));
                // Finds the published entry under the drop point; a drop on empty tree space gives
                // null and is ignored.
                PublishedAnimationItem hook = GetAimItemName(_TreeviewPublished, e.GetPosition(_TreeviewPublished));
                if (drop == null || hook == null)
                    return;
                // The backend receives the entry with its children cleared and bound to the
                // dropped resource's virtual path and name.
                hook.Items = null;
                hook.FullName = drop.VirtualPath;
                hook.Tag = drop.NameRes;
                m_Backend.OnNewSubEntity(hook);
            }
            else if (e.Data.GetDataPresent(typeof(PublishedAnimationItem)))
            {
                Boolean found = false;
                PublishedAnimationItem drop = (PublishedAnimationItem)e.Data.GetData(typeof(PublishedAnimationItem));
                if (drop == null)
                    return;
                // Duplicates are detected by Name only.
                foreach (PublishedAnimationItem hook in publishedHook)
                {
                    if (hook.Name == drop.Name)
                    { found = true; break; }
                }
                if (found == true)
                {
                    return;
                }
                // Resets Items and FullName so the newly published hook starts unbound; a later
                // content-browser drop fills in FullName.
                drop.Items = null;
                drop.FullName = null;
                m_Backend.OnNewHook(drop);
            }
            else
                e.Effects = DragDropEffects.None;
        }
        PublishedAnimationItem GetAimItemName(TreeView tree, Point point)
        {
            // Walks up the visual tree from the hit element until a container maps to a
            // PublishedAnimationItem, and stops at the TreeView itself. ItemFromContainer maps
            // only containers of top-level items, so a drop on a nested entry resolves to its root
            // item.
            UIElement element = tree.InputHitTest(point) as UIElement;
            while (element != null)
            {
                if (element == tree)
                    return null;
                Object data = tree.ItemContainerGenerator.ItemFromContainer(element);
                if (!ReferenceEquals(data, DependencyProperty.UnsetValue))
                {
                    PublishedAnimationItem item = data as PublishedAnimationItem;
                    if (item != null)
                        return item;
                }
                element = VisualTreeHelper.GetParent(element) as UIElement;
            }
            return null;
        }
        private void OnMouseMoveMethod(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The drag uses the hooks tree's current selection, not the element under the
                // cursor.
                if (_TreeviewHooks.SelectedItem == null)
                    return;

                DataObject dragData = new DataObject();
                dragData.SetData(typeof(PublishedAnimationItem), ((PublishedAnimationItem)_TreeviewHooks.SelectedItem));
                // The data is stored under the PublishedAnimationItem type key, which OnDrop
                // checks for.
                DragDrop.DoDragDrop(_TreeviewHooks, dragData, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }
        private void OnDeletePressed(Object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
                return;
            PublishedAnimationItem item = _TreeviewPublished.SelectedItem as PublishedAnimationItem;
            if (item == null)
                return;
            m_Backend.OnDeleteHook(item);
        }


    }
}
