  /*
   * Shows a tree of object files, each holding one child entry per object it contains, next to a
   * property grid for the selected object. RefreshList reads the files from HHBaseObjectManager
   * and reuses the matching items from ContentBrowser's view model, replacing their children. It
   * then builds FilteredContentItems from a case-insensitive pattern over item names and re-sorts
   * the list. Selecting an object fills the header and the property grid. Double-clicking a file
   * opens it in the content browser.
   */
  using System; 
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Collections.Generic;
  using System.ComponentModel;
  using Microsoft.Win32;
  using HHTools;
  using HHTools.Data;
  using HHTools.Utils;

  namespace HHTools.Editors
  {
  	/// <summary>
  	/// Interaction logic for HBOBrowser.xaml
  	/// </summary>
  	public partial class HBOBrowser : DockPanel
  	{
  		public static DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(HBOBrowser));
  		public string Header
  		{
  			get { return (string)GetValue(HeaderProperty); }
  			set { SetValue(HeaderProperty, value); }
  		}

  		public static DependencyProperty FilteredContentItemsProperty = DependencyProperty.Register("FilteredContentItems", typeof(SortableObservableCollection<ContentBrowserItem>), typeof(HBOBrowser));

  		private Dictionary<string, ContentBrowserItem> m_RegisteredEntries;

  		public HBOBrowser()
  		{
  			DataContext = this;
  			ContentItems = new SortableObservableCollection<ContentBrowserItem>(new System.Collections.ObjectModel.ObservableCollection<ContentBrowserItem>());
  			m_RegisteredEntries = new Dictionary<string, ContentBrowserItem>();

  			InitializeComponent();
  			RefreshList();
  		}

  		public bool FilteredInput { get; set; }
  		public string FilteredText { get; set; }
  		public SortableObservableCollection<ContentBrowserItem> ContentItems { get; set; }

  		private void Refresh()
  		{
  			// Sorts by name and then by IsDirectory descending, so that directories (true) come
  			// first. Each item's children are then sorted as well.
  			ContentItems.Sort(x => x.NameRes, ListSortDirection.Ascending);
  			ContentItems.Sort(x => x.IsDirectory, ListSortDirection.Descending);
  			foreach (ContentBrowserItem cFolder in ContentItems)
  			{
  				cFolder.Sort();
  			}
  			_Treeview.Items.Refresh();
  		}

  		public TreeView m_Treeview { get { return _Treeview; } }

  		private void HandleMouseDoubleClick(object sender, RoutedEventArgs e)
  		{
  			ContentBrowserItem item = _Treeview.SelectedItem as ContentBrowserItem;
  			// Only non-directory items are opened. Object entries created in RefreshList pass this
  			// check too.
  			if (item != null && !item.IsDirectory)
  			{
  				ContentBrowser.Instance.OpenResourceFile(item.VirtualPath);
  			}
  		}

  		private void OnSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
  		{
  			using (new Scope())
  			{
  				ContentBrowserItem cItem = _Treeview.SelectedItem as ContentBrowserItem;
  				// Only object entries carry an HHBaseObject, so selecting a file entry leaves the
  				// header and property grid unchanged.
  				if (cItem != null && cItem.HHBaseObject != null)
  				{
  					Header = cItem.HHBaseObject.HandlerName;
  					_Properties.SelectedObject = HBOProperties.BuildPropertyItems(cItem.HHBaseObject);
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
  			ContentItems.Clear();

  			List<HHBaseObjectFile> objFiles = HHBaseObjectManager.Interface.ListFiles();
  			objFiles.ForEach((f) =>
  			{
  				var objPath = EditorBackend.GetOwnerPackFromFullPath(f.Path);
  				// Files that belong to no pack are looked up under the current pack.
  				if (objPath == null)
  				{
  					objPath = EditorBackend.GetCurrentPack();
  				}
  				// Files with no matching content browser item are skipped entirely.
  				ContentBrowserItem cFile = ContentBrowser.Instance.ViewModel.ContentItems.FindItem(f.Path, objPath);
  				if (cFile == null)
  				{
  					return;
  				}
  				ContentItems.Add(cFile);
  				// The children are cleared before the objects are added, so repeated refreshes do
  				// not duplicate them.
  				cFile.Items.Clear();

  				List<HHBaseObject> baseObjects = ((dynamic)f).Objects;
  				baseObjects.ForEach((b) =>
  				{
  					ContentBrowserItem baseObject = new ContentBrowserItem();
  					baseObject.SetAttributes(false, b.FullName, b.Name, cFile.Pack, null, null);
  					baseObject.HHBaseObject = b;
  					cFile.Items.Add(baseObject);
  				});
  			});

  			System.Text.RegularExpressions.Regex filterRegex = null;
  			if (FilteredInput && !String.IsNullOrEmpty(FilteredText))
  			{
  				try
  				{
  					// Both '*' and spaces become '.*' and the pattern is unanchored. For example,
  					// "foo bar*" becomes "foo.*bar.*", which matches "myfoo_bar". An invalid
  					// pattern leaves filterRegex null, so nothing is filtered.
  					filterRegex = new System.Text.RegularExpressions.Regex(FilteredText.ToLower().Replace("*", ".*").Replace(" ", ".*"));
  				}
  				catch { }
  			}
  			// The filter only tests the top-level file items by lowercased name. Their object
  			// children are never filtered.
  			FilteredContentItems = new SortableObservableCollection<ContentBrowserItem>(ContentItems
  				.AsParallel()
  				.Where(c => (filterRegex == null || filterRegex.IsMatch(c.NameRes.ToLower()))));

  			Refresh();
  		}
  	}
  }
