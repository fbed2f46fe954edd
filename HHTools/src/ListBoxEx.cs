/*
 * A WPF ListBox subclass that makes its own item containers and clears selection so that it also
 * reaches items the list is not showing. When it is named as the content browser's tree view or
 * preview, it works on the shared ContentBrowser view model: it deselects entries in SelectedItems
 * and SelectedFolders and records a folder context in ContentBrowser_Treeview._OldImplicitFolders,
 * which some paths copy into ImplicitSelectedFolders. Any other instance deselects its own
 * SelectedItems through dynamic IsSelected calls. The role flags are set only when Loaded fires,
 * so calls made before that take the plain-list path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Ionic.Zip;


namespace HHTools
{
	public class ListBoxEx : ListBox
	{
		/// <summary>
		/// Both flags stay false until OnLoaded runs, and at most one can be true because each
		/// compares Name to a different value.
		/// </summary>
		bool _IsTreeview = false, _IsPreview = false;

		public bool IsContentBrowserRelated()
        {
			return _IsPreview || _IsTreeview;
        }

		public ListBoxEx()
		{
			Loaded += OnLoaded;
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Name must match exactly; a list with any other name keeps both flags false.
			_IsTreeview = Name == "_Treeview";
			_IsPreview = Name == "_Preview";
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			// Every generated container is a ListBoxExItem tied to this list.
			return new ListBoxExItem(this);
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is ListBoxExItem;
		}

		/// <summary>
		/// Deselects everything not in exludedItems, then marks each excluded item selected and
		/// adds it to SelectedItems. In the tree view with no folders selected, the excluded items
		/// seed the old implicit folders: a directory adds itself and a file adds its Parent.
		/// </summary>
		public void UnselectAllIncludingHiddenItemsExcept(List<object> currentSelection, List<object> exludedItems)
		{
			if(_IsTreeview || _IsPreview)
			{
				lock (currentSelection)
				{
					foreach (var item in currentSelection)
					{
						var casteditem = item as ContentBrowserItem;
						if (casteditem != null)
						{
							if (!exludedItems.Contains(casteditem))
							{
								casteditem.IsSelected = false;
								casteditem.OnPropertyChanged("IsSelected");
							}
						}
					}
					// SelectedItems is emptied here and refilled with the excluded items by the
					// loop at the end.
					ContentBrowser.Instance.ViewModel.SelectedItems.Clear();
				}

				// The loop reads this copy, and the live SelectedFolders is cleared only after it.
				var sourceList = new List<ContentBrowserItem>(ContentBrowser.Instance.ViewModel.SelectedFolders);
				lock (sourceList)
				{
					if (_IsTreeview)
					{
						if (ContentBrowser.Instance.ViewModel.SelectedFolders.Count > 0)
						{
							// Keeps the folder selection from before the clear as the tree view's
							// old implicit folders.
							ContentBrowser_Treeview._OldImplicitFolders.Clear();
							ContentBrowser_Treeview._OldImplicitFolders.AddRange(ContentBrowser.Instance.ViewModel.SelectedFolders);
						}
						else
                        {
							ContentBrowser_Treeview._OldImplicitFolders.Clear();
							foreach(var item in exludedItems)
							{
								var casteditem = item as ContentBrowserItem;
								if (casteditem != null)
								{
									if(casteditem.IsDirectory)
                                    {
										ContentBrowser_Treeview._OldImplicitFolders.Add(casteditem);
									}
									else
                                    {
										ContentBrowser_Treeview._OldImplicitFolders.Add(casteditem.Parent);
                                    }
								}
							}
						}
					}
					
					foreach (var item in sourceList)
					{
						if (!exludedItems.Contains(item))
						{
							item.IsSelected = false;
							item.OnPropertyChanged("IsSelected");
						}
					}
					ContentBrowser.Instance.ViewModel.SelectedFolders.Clear();
				}

				foreach (var item in exludedItems)
				{
					var casteditem = item as ContentBrowserItem;
					if (casteditem != null)
					{
						casteditem.IsSelected = true;
						casteditem.OnPropertyChanged("IsSelected");
						// This check keeps an excluded item from being added to SelectedItems
						// twice.
						if (!ContentBrowser.Instance.ViewModel.SelectedItems.Contains(item))
						{
							ContentBrowser.Instance.ViewModel.SelectedItems.Add(casteditem);
						}
					}
				}
			}
			else
			{
				// Copying SelectedItems means the loop does not read the live collection while
				// selection states change.
				List<object> selectedCopy = new List<object>();
				foreach (var item in SelectedItems)
				{
					selectedCopy.Add(item);
				}
				lock (selectedCopy)
				{
					// Each item must expose IsSelected and OnPropertyChanged at runtime, or the
					// dynamic call throws.
					foreach (dynamic item in selectedCopy)
					{
						if (!exludedItems.Contains(item))
						{
							item.IsSelected = false;
							item.OnPropertyChanged("IsSelected");
						}
					}
				}

				foreach (dynamic item in exludedItems)
				{
					// Null entries are skipped, and only ContentBrowserItems are added to the view
					// model.
					if (item != null)
					{
						item.IsSelected = true;
						item.OnPropertyChanged("IsSelected");

						var it = item as ContentBrowserItem;
						if(it != null)
						{
							if (!ContentBrowser.Instance.ViewModel.SelectedItems.Contains(item))
							{
								ContentBrowser.Instance.ViewModel.SelectedItems.Add(it);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true when any stored folder has no Parent, or when it's FullKey starts with that
		/// folder's FullKey. For example, folder "a/b" and item "a/b/c" give true. A null item or
		/// an empty list gives false.
		/// </summary>
		bool ParentFoldersContainsItem(ContentBrowserItem it, ref List<ContentBrowserItem> oldImplicitFolders)
		{
			if(it == null)
            {
				return false;
            }
			foreach(var folder in oldImplicitFolders)
			{
				if(folder.Parent == null)
				{
					return true;
                }
                else if (it.FullKey.StartsWith(folder.FullKey))
                {
                    return true;
                }
			}
			return false;
		}

		/// <summary>
		/// Keeps only the given item selected. A null argument, a non-ContentBrowserItem or a plain
		/// list only calls UnselectAll.
		/// </summary>
		public void UnselectAllIncludingHiddenItems(object exludedItemUntyped)
		{  
			var casteditem = exludedItemUntyped as ContentBrowserItem;
			if (_IsTreeview || _IsPreview)
			{
				if(casteditem != null)
                {
					var sourceList = new List<ContentBrowserItem>(ContentBrowser.Instance.ViewModel.SelectedItems);
					lock (sourceList)
					{
						foreach (var item in sourceList)
						{
							if(item != casteditem)
                            {
								item.IsSelected = false;
								item.OnPropertyChanged("IsSelected");
							}
						}
						ContentBrowser.Instance.ViewModel.SelectedItems.Clear();
						// Clears this ListBox's own selection after the view-model items have been
						// deselected.
						UnselectAll();
                    }

					sourceList = new List<ContentBrowserItem>(ContentBrowser.Instance.ViewModel.SelectedFolders);
					lock (sourceList)
					{
						// In preview, selected folders replace the stored context. Failing that, a
						// stored context that still covers the item is republished; otherwise the
						// stored context is reset to the item's folder.
						if (_IsPreview)
						{
							if (ContentBrowser.Instance.ViewModel.SelectedFolders.Count > 0)
							{
								ContentBrowser_Treeview._OldImplicitFolders.Clear();
								ContentBrowser_Treeview._OldImplicitFolders.AddRange(ContentBrowser.Instance.ViewModel.SelectedFolders);
								ContentBrowser.Instance.ViewModel.ImplicitSelectedFolders.Clear();
								ContentBrowser.Instance.ViewModel.ImplicitSelectedFolders.AddRange(ContentBrowser_Treeview._OldImplicitFolders);
                            }
							else if(ParentFoldersContainsItem(casteditem, ref ContentBrowser_Treeview._OldImplicitFolders))
                            {
								ContentBrowser.Instance.ViewModel.ImplicitSelectedFolders.Clear();
								ContentBrowser.Instance.ViewModel.ImplicitSelectedFolders.AddRange(ContentBrowser_Treeview._OldImplicitFolders);
							}
							else
                            {
								ContentBrowser_Treeview._OldImplicitFolders.Clear();
								if(casteditem.IsDirectory)
								{
									ContentBrowser_Treeview._OldImplicitFolders.Add(casteditem);
								}
								else
								{
									ContentBrowser_Treeview._OldImplicitFolders.Add(casteditem.Parent);
								}
							}
						}
						else
						{
							// The tree view always resets the context to the item's folder (the
							// item itself or its Parent) and publishes it.
							ContentBrowser_Treeview._OldImplicitFolders.Clear();
							if (casteditem.IsDirectory)
							{
								ContentBrowser_Treeview._OldImplicitFolders.Add(casteditem);
							}
							else
							{
								ContentBrowser_Treeview._OldImplicitFolders.Add(casteditem.Parent);
							}
							ContentBrowser.Instance.ViewModel.ImplicitSelectedFolders.Clear();
							ContentBrowser.Instance.ViewModel.ImplicitSelectedFolders.AddRange(ContentBrowser_Treeview._OldImplicitFolders);
						}

						// Each folder except the kept item is deselected, then SelectedFolders is
						// emptied.
						foreach (var item in sourceList)
						{
							if(item != casteditem)
                            {
								item.IsSelected = false;
								item.OnPropertyChanged("IsSelected");
                            }
						}
						ContentBrowser.Instance.ViewModel.SelectedFolders.Clear();
					}
				}
				else
				{
					UnselectAll();
				}
			}
			else
			{
				UnselectAll();
			}
		}
	}
}
