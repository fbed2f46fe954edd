/*
 * A WPF panel that lays out a flat list of PropertyItem objects, grouped under category headers,
 * and rebuilds that list whenever its inputs change. Assigning SelectedObject disposes the items
 * of the previous list and points each new item's PG back at this grid. It then calls ResetObject,
 * which calls SetObject to build FilteredItems. Changes to SearchText, IsFiltered and
 * IsAlphabeticalView also trigger the same rebuild. The expand and collapse handlers show or hide
 * the items under a header, and PropertyItemTemplateSelector picks a header template or an item
 * template for each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Data;
using System.Globalization;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for PropertyGrid.xaml
    /// </summary>
    public partial class PropertyGrid : DockPanel
    {
        #region Converter stuff

        /// <summary>
        /// Maps true to an auto-sized row and false to a zero-height row, so a bound row collapses
        /// without being removed.
        /// </summary>
        [ValueConversion(typeof(bool), typeof(GridLength))]
        public class boolToHeightConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A null or non-bool value gives a null nullable here, and reading Value then
                // throws InvalidOperationException.
                bool val = (value as bool?).Value;
                if (val == true)
                    return GridLength.Auto;
                return new GridLength(0);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Only an Auto length converts back to true; any fixed length, such as 0 or 20
                // pixels, gives false.
                if ((GridLength)value == GridLength.Auto)
                    return true;
                return false;
            }
        }
        #endregion

        public bool CanContentScroll { get; set; }

        static Type thisType = typeof(PropertyGrid);

        /// <summary>
        /// The default brush is opaque, with each of its red, green and blue channels at 62.
        /// </summary>
        public static readonly DependencyProperty PanelBGProperty = DependencyProperty.Register("PanelBG",
            typeof(System.Windows.Media.SolidColorBrush), thisType, new System.Windows.PropertyMetadata(new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 62, 62, 62))));
        public SolidColorBrush PanelBG
        {
            get { return (SolidColorBrush)GetValue(PanelBGProperty); }
            set { SetValue(PanelBGProperty, value); }
        }

        /// <summary>
        /// ShowCategories is a plain auto-property that would otherwise default to false, so
        /// headers are switched on here. FilteredItems starts as an empty list rather than null.
        /// </summary>
        public PropertyGrid()
        {
            IsScrollable = true;
            ShowCategories = true;

            InitializeComponent();
            
            FilteredItems = new List<PropertyItem>();
            this.DefaultStyleKey = typeof(PropertyGrid);
        }

        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText",
            typeof(string), thisType, new PropertyMetadata("", OnSearchTextChanged));
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        static private void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyGrid propertyGrid = d as PropertyGrid;
            // Only non-empty text switches filtering on, and clearing the text never switches it
            // off. Turning IsFiltered on fires OnFilteredChanged, which already rebuilds the list,
            // so the call below can rebuild it a second time.
            if (!string.IsNullOrEmpty(e.NewValue as string))
                propertyGrid.IsFiltered = true;
            propertyGrid.ResetObject();
        }

        public static readonly DependencyProperty IsAlphabeticalViewProperty = DependencyProperty.Register("IsAlphabeticalView",
            typeof(bool), thisType, new PropertyMetadata(false, OnAlphabeticalViewChanged));
        public bool IsAlphabeticalView
        {
            get { return (bool)GetValue(IsAlphabeticalViewProperty); }
            set { SetValue(IsAlphabeticalViewProperty, value); }
        }

        static private void OnAlphabeticalViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyGrid propertyGrid = d as PropertyGrid;
            propertyGrid.ResetObject();
        }


        public static readonly DependencyProperty IsFilteredProperty = DependencyProperty.Register("IsFiltered",
            typeof(bool), thisType, new PropertyMetadata(false, OnFilteredChanged));
        public bool IsFiltered
        {
            get { return (bool)GetValue(IsFilteredProperty); }
            set { SetValue(IsFilteredProperty, value); }
        }

        static private void OnFilteredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyGrid propertyGrid = d as PropertyGrid;
            propertyGrid.ResetObject();
        }

        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject",
            typeof(List<PropertyItem>), thisType, new PropertyMetadata((List<PropertyItem>)null, OnSelectedObjectChanged));

        public List<PropertyItem> SelectedObject
        {
            get { return (List<PropertyItem>)GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        public static readonly DependencyProperty FilteredItemsProperty = DependencyProperty.Register("FilteredItems",
            typeof(List<PropertyItem>), thisType);

        public List<PropertyItem> FilteredItems
        {
            get { return (List<PropertyItem>)GetValue(FilteredItemsProperty); }
            set { SetValue(FilteredItemsProperty, value); }
        }

        /// <summary>
        /// The old list's items are disposed whenever the property is replaced, including when it
        /// is set to null. A list that has been handed to this property should not be reused after
        /// it is replaced.
        /// </summary>
        static private void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                List<PropertyItem> l = e.OldValue as List<PropertyItem>;
                l.ForEach(pi => { pi.Dispose(); });
            }

            PropertyGrid propertyGrid = d as PropertyGrid;
            if (propertyGrid != null)
            {
                // Each item gets its PG back-reference before the rebuild, so the items can reach
                // this grid.
                if (e.NewValue != null)
                    foreach (PropertyItem pi in (e.NewValue as List<PropertyItem>))
                        pi.PG = propertyGrid;

                propertyGrid.ResetObject();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        /// <summary>
        /// Registered under the name "IsScrollable" and defaulting to true.
        /// </summary>
        public static readonly DependencyProperty ScrollableProperty = DependencyProperty.Register("IsScrollable",
            typeof(bool), thisType, new PropertyMetadata(true, OnScrollableChanged));
        public bool IsScrollable
        {
            get { return (bool)GetValue(ScrollableProperty); }
            set { SetValue(ScrollableProperty, value); }
        }

        static private void OnScrollableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public ScrollBarVisibility ScrollBarVisibility { get; set; }

        /// <summary>
        /// Not a dependency property: it reads and writes the toolbar element's Visibility
        /// directly, so it can only be used after InitializeComponent has run. Hiding uses
        /// Collapsed, which frees the toolbar's layout space.
        /// </summary>
        public bool IsToolBarVisible
        {
            get
            {
                return _Toolbar.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                    _Toolbar.Visibility = Visibility.Visible;
                else
                    _Toolbar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Changing this has no effect until the next ResetObject.
        /// </summary>
        public bool ShowCategories { get; set; }

        /// <summary>
        /// Returns 0 when there is nothing to show. Otherwise the post-increment returns the
        /// initial -1. ResetObject ignores the result either way.
        /// </summary>
        private int SetObject()
        {
            int currentIndex = -1;

            if (SelectedObject == null || SelectedObject.Count == 0)
            {
                FilteredItems = new List<PropertyItem>();
                return 0;
            }

            // Categories come only from Visible items, in order of first appearance. The
            // per-category query below does not check Visibility, so a collapsed item still
            // appears if another item in its category is visible.
            var distinctCategories = (from p in SelectedObject where p.Visibility == Visibility.Visible select p.Category).Distinct();

            List<PropertyItem> ll = new List<PropertyItem>();
            PropertyHeader ph;
            IEnumerable<PropertyItem> Fields;
            List<PropertyItem> r;
            foreach (string category in distinctCategories)
            {
                ph = null;
                // With ShowCategories off, no headers are made and items follow each other with no
                // grouping row.
                if (ShowCategories)
                    ph = new PropertyHeader(category);
                // An item passes when filtering is off, when the search text is empty, or when its
                // DisplayName contains the text ignoring case. For example, "wid" matches "Width".
                // Alphabetical mode sorts only within each category, so the categories keep their
                // first-appearance order.
                if (!IsAlphabeticalView)
                    Fields = SelectedObject.Where(p => p.Category == category && (!IsFiltered || string.IsNullOrEmpty(SearchText) || p.DisplayName.IndexOf(SearchText, StringComparison.CurrentCultureIgnoreCase)!=-1));
                else
                    Fields = SelectedObject.Where(p => p.Category == category && (!IsFiltered || string.IsNullOrEmpty(SearchText) || p.DisplayName.IndexOf(SearchText, StringComparison.CurrentCultureIgnoreCase) != -1)).OrderBy(p => p.DisplayName);
                // The list becomes the header's SubFields, which the expand and collapse handlers
                // later walk.
                r = Fields.ToList();
                // A category whose items are all filtered out gets no header, so no empty group is
                // shown.
                if (ph != null && r.Count > 0)
                {
                    ph.SubFields = r;
                    ph.Refresh();
                    ll.Add(ph);
                }
                // Enumerates the query again, adding the same items in the same order after their
                // header.
                ll.AddRange(Fields);
            }
            // A new list reference is assigned on every rebuild rather than changing the old list
            // in place.
            FilteredItems = ll;
            return currentIndex++;
        }

        public void ResetObject()
        {
            SetObject();
        }

        public void MoveFocusOnNextElement()
        {
            // Moves keyboard focus to the next element after the items control in tab order.
            _Items.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
        }

        /// <summary>
        /// The sender's Tag must hold the PropertyHeader. Every item under it is collapsed,
        /// whatever its own Visible flag says.
        /// </summary>
        private void OnCollapsed(object sender, EventArgs e)
        {
            FrameworkElement tb = sender as FrameworkElement;
            PropertyHeader pi = tb.Tag as PropertyHeader;
            if (pi != null && pi.SubFields != null)
                pi.SubFields.ForEach(it => it.Visibility = Visibility.Collapsed);
        }

        /// <summary>
        /// Expanding restores each item according to its own Visible flag, so an item that is
        /// hidden on its own stays collapsed.
        /// </summary>
        private void OnExpanded(object sender, EventArgs e)
        {
            FrameworkElement tb = sender as FrameworkElement;
            PropertyHeader pi = tb.Tag as PropertyHeader;
            if (pi != null && pi.SubFields != null)
                pi.SubFields.ForEach(it => { if (it.Visible) it.Visibility = Visibility.Visible; else it.Visibility = Visibility.Collapsed; });
        }

        /// <summary>
        /// The event is marked handled only when an editor exists, so clicks on items without an
        /// editor keep bubbling.
        /// </summary>
        private void OnFocusEditor(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement tb = sender as FrameworkElement;
            PropertyItem pi = tb.Tag as PropertyItem;
            if (pi != null && pi.Editor!=null)
            {
                e.Handled = true;
                pi.Editor.FocusFirstElement();
            }
        }

        /// <summary>
        /// Marks the click handled so that it does not also reach the row underneath, then asks the
        /// tagged item to reset its value.
        /// </summary>
        private void OnReset(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement tb = sender as FrameworkElement;
            PropertyItem pi = tb.Tag as PropertyItem;
            if (pi != null)
            {
                e.Handled = true;
                pi.OnResetValue();
            }
        }


        
    }

    /// <summary>
    /// Template selector for all Editors
    /// </summary>
    public class PropertyItemTemplateSelector : DataTemplateSelector
    {
        // Overrides the base DataTemplateSelector implementation

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The container is expected to be a ContentPresenter, and FindResource searches up its
            // resource tree, throwing if the key is not found.
            ContentPresenter cp = container as ContentPresenter;
            DataTemplate template;
            
            // Headers are tested first because a PropertyHeader is stored in a List<PropertyItem>.
            // Every other entry gets the display-name template.
            if (item is PropertyHeader)
                template = cp.FindResource("HeaderNameItemDataTemplate") as DataTemplate;
            else
                template = cp.FindResource("DisplayNameItemDataTemplate") as DataTemplate;

            return template;
        }
    }

}
