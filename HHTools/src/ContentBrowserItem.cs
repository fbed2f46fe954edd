/*
 * Models one file or folder node of a content browser tree: its virtual path, pack,
 * extension-derived resource type, child Items, filtered views, context-menu commands and
 * thumbnail. FilterContentFolders builds FilteredItems from Items, and assigning FilteredItems
 * rebuilds two cached lists: the folder's own files, and a flattened list that also appends every
 * child folder's flattened list; bindings learn of both through PropertyChanged. Column sorting
 * keeps one static list of sort descriptors shared by every item. Rename, clone, move and delete
 * handle the resource together with its thumbnail, its .pkcf meta file and its cache outputs, with
 * rollback moves when a step fails. Thumbnails load on the thread pool, and the result is passed
 * back to the UI dispatcher through NotifyTextureLoaded.
 */
using System.Windows.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using HHTools.Resources;
using HHTools.Utils;
using HHTools.File;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;

using System.Windows;

using System.Data;
using System.Runtime.CompilerServices;
using HHTools.Editors;

namespace HHTools
{
	/// <summary>
	/// Mixes dependency properties (GetValue/SetValue) with INotifyPropertyChanged. The cached
	/// lists are plain fields exposed through getters, so bindings see new lists only when
	/// OnPropertyChanged names them.
	/// </summary>
	public class ContentBrowserItem : AbstractRegistryEntry, INotifyPropertyChanged
	{
		/// <summary>
		/// Re-entrancy guards. A PropertyChanged handler that calls back into a rebuild while one
		/// is running returns at once instead of recursing.
		/// </summary>
		private bool _IsFilteredItemsWithoutFolderUpdating = false;
		private bool _IsFlattenFilteredItemsWithoutFolderCacheUpdating = false;

		/// <summary>
		/// Only the FilteredItems CLR setter rebuilds the caches. Setting this dependency property
		/// directly with SetValue, or clearing the collection in place, leaves both cached lists
		/// unchanged.
		/// </summary>
		public static DependencyProperty FilteredItemsProperty = DependencyProperty.Register("FilteredItems", typeof(SortableObservableCollection<ContentBrowserItem>), typeof(ContentBrowserItem));

		public SortableObservableCollection<ContentBrowserItem> FilteredItems
		{
			get
			{
				return (SortableObservableCollection<ContentBrowserItem>)GetValue(FilteredItemsProperty);
			}
			set
			{
				SetValue(FilteredItemsProperty, value);
				// Both rebuilds read FilteredItems back through GetValue, so they must run after
				// SetValue has stored the new collection.
				RebuildFlattenFilteredItemsWithoutFolderCache();
				RebuildFilteredItemsWithoutFolder();
			}
		}

		/// <summary>
		/// Copies the non-folder entries of FilteredItems into a new collection sorted by FileName
		/// and raises FilteredItemsWithoutFolder. FilteredItems must be non-null here; the
		/// flattened rebuild checks for null but this one does not.
		/// </summary>
		private void RebuildFilteredItemsWithoutFolder()
		{
			if (_IsFilteredItemsWithoutFolderUpdating)
				return;

			_IsFilteredItemsWithoutFolderUpdating = true;

			// A new collection instance is built each time, so a bound view gets a fresh list
			// rather than an edited one.
			SortableObservableCollection<ContentBrowserItem> cachedList = new SortableObservableCollection<ContentBrowserItem>(((SortableObservableCollection<ContentBrowserItem>)GetValue(FilteredItemsProperty)).Where(f => f.IsDirectory == false));
			cachedList.Sort(x => x.FileName, System.ComponentModel.ListSortDirection.Ascending);
			_FilteredItemsWithoutFolder = cachedList;

			this.OnPropertyChanged("FilteredItemsWithoutFolder");
			// The guard is cleared only after the notification, so handlers that run during
			// OnPropertyChanged cannot start a nested rebuild.
			_IsFilteredItemsWithoutFolderUpdating = false;
		}

		public static readonly DependencyProperty FileDialogFilteredItemsProperty = DependencyProperty.Register("FilteredItemsWithoutFolder", typeof(SortableObservableCollection<ContentBrowserItem>), typeof(ContentBrowserItem));
		/// <summary>
		/// Returns the cached field, not the registered dependency property value. Changes reach
		/// the UI only through the "FilteredItemsWithoutFolder" notification raised by the rebuild.
		/// </summary>
		public SortableObservableCollection<ContentBrowserItem> FilteredItemsWithoutFolder
		{
			get
			{
				return _FilteredItemsWithoutFolder;
			}
		}

		public SortableObservableCollection<ContentBrowserItem> _FilteredItemsWithoutFolder = new SortableObservableCollection<ContentBrowserItem>(new List<ContentBrowserItem>());


		/// <summary>
		/// Builds this folder's flattened file list: its own filtered files sorted by FileName,
		/// followed by each child folder's FlattenFilteredItemsWithoutFolder in Items order.
		/// Example: own files b.png and a.png, plus subfolder S whose cache holds c.png, gives
		/// [a.png, b.png, c.png]. Child caches are read as they stand, so children must be rebuilt
		/// before their parent (RefreshFilteredItemIFN does this in post-order).
		/// </summary>
		public void RebuildFlattenFilteredItemsWithoutFolderCache()
		{
			if (_IsFlattenFilteredItemsWithoutFolderCacheUpdating)
				return;

			_IsFlattenFilteredItemsWithoutFolderCacheUpdating = true;

			List<ContentBrowserItem> cachedList;

			SortableObservableCollection<ContentBrowserItem> filteredItems = (SortableObservableCollection<ContentBrowserItem>)GetValue(FilteredItemsProperty);

			if (filteredItems != null)
			{
				SortableObservableCollection<ContentBrowserItem> flattenFilteredItemsWithoutFolder = new SortableObservableCollection<ContentBrowserItem>(filteredItems.Where(f => f.IsDirectory == false));
				flattenFilteredItemsWithoutFolder.Sort(x => x.FileName, System.ComponentModel.ListSortDirection.Ascending);
				cachedList = flattenFilteredItemsWithoutFolder.ToList();

				// Walks every child in Items, not only the filtered ones. The child caches
				// themselves contain only filtered files, so an unfiltered folder adds what
				// survived its own filter.
				foreach (ContentBrowserItem cbit in Items)
				{
					if (cbit.IsDirectory)
					{
						SortableObservableCollection<ContentBrowserItem> childFolderElements = cbit.FlattenFilteredItemsWithoutFolder;
						if (childFolderElements != null && childFolderElements.Count > 0)
							cachedList.AddRange(childFolderElements);
					}
				}
			}
			else
			{
				// With no FilteredItems the cache becomes an empty collection rather than null, so
				// readers such as the flattening loop above can count it safely.
				cachedList = new List<ContentBrowserItem>();
			}

			_FlattenFilteredItemsWithoutFolderCache = new SortableObservableCollection<ContentBrowserItem>(cachedList);

			this.OnPropertyChanged("FlattenFilteredItemsWithoutFolder");

			_IsFlattenFilteredItemsWithoutFolderCacheUpdating = false;
		}

		public static readonly DependencyProperty FlattenFilteredItemsWithoutFolderProperty = DependencyProperty.Register("FlattenFilteredItemsWithoutFolder", typeof(SortableObservableCollection<ContentBrowserItem>), typeof(ContentBrowserItem));

		/// <summary>
		/// Returns the field set by RebuildFlattenFilteredItemsWithoutFolderCache. Its value starts
		/// as an empty collection and is replaced, not edited, on each rebuild.
		/// </summary>
		public SortableObservableCollection<ContentBrowserItem> FlattenFilteredItemsWithoutFolder
		{
			get { return _FlattenFilteredItemsWithoutFolderCache; }
		}

		SortableObservableCollection<ContentBrowserItem> _FlattenFilteredItemsWithoutFolderCache = new SortableObservableCollection<ContentBrowserItem>(new List<ContentBrowserItem>());

		/// <summary>
		/// Re-sorts the flattened list by every descriptor in SortByResourceInfoCategories, in list
		/// order. LINQ OrderBy is stable, so the last descriptor becomes the primary key and
		/// earlier ones break ties. Example: [Size asc, Type desc] orders by Type descending, then
		/// Size ascending within equal types. Each item needs a ResourceInfosCollection entry for
		/// every listed category, or the indexer throws, and the ResourceInfo values must be
		/// comparable.
		/// </summary>
		public SortableObservableCollection<ContentBrowserItem> SortedFlattenFilteredItemsWithoutFolder
		{
			get
			{
				SortableObservableCollection<ContentBrowserItem> items = FlattenFilteredItemsWithoutFolder;
				if (items != null)
				{
					List<ContentBrowserItem> itemList = items.ToList();

                    // Sort by multiple columns by recursively calling OrderBy on the resulting IOrderedEnumerable list
					foreach (ResourceInfoCategorySortDesc sortDesc in SortByResourceInfoCategories)
					{
						if (sortDesc.Ascending)
							itemList = itemList.OrderBy(el => el.ResourceInfosCollection[sortDesc.CategoryName]).ToList();
						else
							itemList = itemList.OrderByDescending(el => el.ResourceInfosCollection[sortDesc.CategoryName]).ToList();
					}

					// A new collection is built on every read, so repeated gets re-sort the whole
					// list.
					return new SortableObservableCollection<ContentBrowserItem>(itemList);
				}
				else
				{
					List<ContentBrowserItem> emptyList = new List<ContentBrowserItem>();
					return new SortableObservableCollection<ContentBrowserItem>(emptyList);
				}

			}
		}

		/// <summary>
		/// Holds the result stored by the static Sort(string, direction) on the selected folder.
		/// </summary>
		public static readonly DependencyProperty SortedFlattenFilteredItemsWithoutFolderProperty = DependencyProperty.Register("SortedFlattenFilteredItemsWithoutFolder", typeof(SortableObservableCollection<ContentBrowserItem>), typeof(ContentBrowserItem));

		/// <summary>
		/// Shared by all items, so a sort chosen in one folder also applies when any other folder's
		/// sorted list is read. Order matters: the last entry is the primary key.
		/// </summary>
		public static List<ResourceInfoCategorySortDesc> SortByResourceInfoCategories = new List<ResourceInfoCategorySortDesc>();

		/// <summary>
		/// Sorts the view model's selected folder. It starts from that folder's already-sorted
		/// list, adds the requested column through the overload below, and stores the result in the
		/// folder's SortedFlattenFilteredItemsWithoutFolderProperty. It does nothing when no folder
		/// is selected.
		/// </summary>
		public static void Sort(string sortBy, System.ComponentModel.ListSortDirection direction)
		{
			ContentBrowserItem selectedFolder = ContentBrowserViewModel.ViewModel.SelectedFolder;
			if (selectedFolder != null)
			{
				SortableObservableCollection<ContentBrowserItem> items = selectedFolder.SortedFlattenFilteredItemsWithoutFolder;
				SortableObservableCollection<ContentBrowserItem> sortableObservableCollection = Sort(ref items, sortBy, direction);
				selectedFolder.SetValue(SortedFlattenFilteredItemsWithoutFolderProperty, sortableObservableCollection);
			}
		}

		/// <summary>
		/// Moves the requested category to the end of the shared descriptor list, replacing any
		/// earlier entry with the same name, then re-applies every descriptor. Example: [Name asc,
		/// Size asc] sorted by Name descending becomes [Size asc, Name desc], making Name the
		/// primary key. With null items the descriptor list is left untouched and an empty
		/// collection is returned.
		/// </summary>
		public static SortableObservableCollection<ContentBrowserItem> Sort(ref SortableObservableCollection<ContentBrowserItem> items, string sortBy, System.ComponentModel.ListSortDirection direction)
		{
			if (items != null)
			{
                var desc = new ResourceInfoCategorySortDesc();
                desc.CategoryName = sortBy;
                desc.Ascending = direction == System.ComponentModel.ListSortDirection.Ascending;

                // Sorting is done by restarting from the first column, so we need to remove previous occurrences of this same category
                SortByResourceInfoCategories.RemoveAll((c) => { return c.CategoryName == sortBy; });
                // Then we add the new category at the end, which will be sorted first
                SortByResourceInfoCategories.Add(desc);
                
				List<ContentBrowserItem> itemList = items.ToList();

				// Sort by multiple columns by recursively calling OrderBy on the resulting IOrderedEnumerable list
				foreach (ResourceInfoCategorySortDesc sortDesc in SortByResourceInfoCategories)
				{
					if (sortDesc.Ascending)
						itemList = itemList.OrderBy(el => el.ResourceInfosCollection[sortDesc.CategoryName]).ToList();
					else
						itemList = itemList.OrderByDescending(el => el.ResourceInfosCollection[sortDesc.CategoryName]).ToList();
				}

				// The caller's collection is not reordered; a new collection holds the sorted
				// items.
				return new SortableObservableCollection<ContentBrowserItem>(itemList);
			}
			else
			{
				List<ContentBrowserItem> emptyList = new List<ContentBrowserItem>();
				return new SortableObservableCollection<ContentBrowserItem>(emptyList);
			}
		}

		/// <summary>
		/// Wires each command to its handler. Every item starts as a 128x128 file thumbnail with an
		/// empty child list and Level 0; Level changes only when Parent is assigned.
		/// </summary>
		public ContentBrowserItem()
		{
			InfoStatusColor = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
            ResourceInfosCollection = new Dictionary<string, ResourceInfo>();

			NewFolderCommand = new DelegateCommand(OnNewFolderCommand);
			RenameCommand = new DelegateCommand(OnRenameCommand);
			RenameCommandWithString = new DelegateCommand(OnRenameCommandWithString);
			CloneCommand = new DelegateCommand(OnCloneCommand);
			CopyReferenceCommand = new DelegateCommand(OnCopyReferenceCommand);
			EditCommand = new DelegateCommand(OnEditCommand);
			DeleteCommand = new DelegateCommand(OnDeleteCommand);
			DeletePermanentCommand = new DelegateCommand(OnDeletePermanentCommand);
			ToNodalEditorCommand = new DelegateCommand(OnToNodalEditorCommand);
			OpenFileLocationCommand = new DelegateCommand(OnOpenFileLocation);
			ExportToPackageCommand = new DelegateCommand(OnExportToPackage);
			// QuickBakeCommand runs OnBakeSilentCommand, which bakes every selected item in the
			// view model, not just this one.
			QuickBakeCommand = new DelegateCommand(OnBakeSilentCommand);
			BakeCommand = new DelegateCommand(OnBakeCommand);
            BuildAssetsCommand = new DelegateCommand(OnBuildAssetsCommand);
			PreviewMouseDoubleClickCommand = new DelegateCommand(OnMouseDoubleClick);
			PreviewMouseMoveCommand = new DelegateCommand<DependencyObject>(OnMouseMove);
			PreviewKeyDownCommand = new DelegateCommand(OnPreviewKeyDown);
			
			IsDirectory = false;

			VisualThumbnailWidth = 128;
			VisualThumbnailHeight = 128;
			VisualThumnbailHighlightBorderThickness = 1;

			ObjectTypeHighlightColor = Colors.White;

			ListTags = new List<string>();

			Items = new List<ContentBrowserItem>();
			Level = 0;
		}

		#region Operations on list

		/// <summary>
		/// Depth-first search by reference through Items and all descendants. The item itself does
		/// not count as contained, and children whose Items is null stop the descent with false.
		/// </summary>
		public bool Contains(ContentBrowserItem node)
		{
			if (Items == null) return false;

			foreach (var child in Items)
			{
				if (child == node)
					return true;

				if (child.Contains(node))
					return true;
			}
			return false;
		}

		private ContentBrowserItem _Parent;
		/// <summary>
		/// Setting Parent derives Level from the new parent, so the parent must be non-null and
		/// already have its own Level. Descendants of this item keep their old Level values.
		/// </summary>
		public ContentBrowserItem Parent
		{
			get
			{
				return _Parent;
			}
			set
			{
				_Parent = value;
				Level = _Parent.Level + 1;
			}
		}

		public List<ContentBrowserItem> Items { get; set; }

		public HHBaseObject LoadedBaseObject { get; set; }

		public Dictionary<string, ResourceInfo> ResourceInfosCollection { get; set; }

		/// <summary>
		/// True only for folders that currently have at least one filtered child. Unfiltered
		/// children in Items do not count.
		/// </summary>
		public bool IsExpandable
		{
			get
			{
				if (IsDirectory && FilteredItems != null && FilteredItems.Count > 0)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Sets IsExpanded on this item only; no parent is visited here.
		/// </summary>
		public void ExpandParentFoldersAndItself()
		{
			IsExpanded = true;
		}
		#endregion

		#region Properties from behaviors

		/// <summary>
		/// Rebuilds FilteredItems from Items using the project's filter text. When the item is
		/// expanded, it is collapsed through the view model first and expanded again after the
		/// rebuild, so the view model's collapse runs against the old children and its expand runs
		/// against the new ones.
		/// </summary>
		public void FilterContentFolders()
		{
			bool isExpanded = (IsExpanded == true);
			if (isExpanded == true)
			{
				ContentBrowser.Instance.ViewModel.CollapseContentBrowserItem(this);
			}
			
			using (new Scope())
			{
				if (this.Items != null)
				{
					Regex r = null;
					if (ContentBrowser.Instance.ViewModel.ProjectLocalSettings.IsFiltered && String.IsNullOrEmpty(ContentBrowser.Instance.ViewModel.ProjectLocalSettings.FilterText) == false)
					{
						try
						{
							// The filter is lowercased, and '*' and spaces each become ".*".
							// Example: "fire smoke*" becomes "fire.*smoke.*", which matches
							// "fire_big_smoke01" anywhere in the tested text. An invalid pattern
							// is swallowed and leaves r null, so the unfiltered branch runs.
							r = new Regex(ContentBrowser.Instance.ViewModel.ProjectLocalSettings.FilterText.ToLower().Replace("*", ".*").Replace(" ", ".*"));
						}
						catch
						{
						}
					}

					SortableObservableCollection<ContentBrowserItem> container = new SortableObservableCollection<ContentBrowserItem>(new ObservableCollection<ContentBrowserItem>());
					if (r != null)
					{
						ContentBrowserViewModel.AddFilteredContentByTypeAndByFilter(this.Items, ref container, r);
						// Only the filtered branch prunes folders left empty by the filter. The
						// unfiltered branch keeps empty folders.
						container = ContentBrowserViewModel.RemoveEmptyFolders_List(container);
						container.Sort(x => (x.FileName + x.Extension), System.ComponentModel.ListSortDirection.Ascending);
						// The second sort puts folders ahead of files (true sorts first when
						// descending). Name order inside each group depends on that sort keeping
						// the order of equal keys from the first sort.
						container.Sort(x => x.IsDirectory, System.ComponentModel.ListSortDirection.Descending);
						foreach (var it in container)
						{
							// Children are re-sorted recursively by FileName without extension,
							// while this level sorts by FileName plus Extension.
							it.Sort();
						}
					}
					else
					{
						ContentBrowserViewModel.AddFilteredContentByTypeAndByFilter(this.Items, ref container, null);
						container.Sort(x => (x.FileName + x.Extension), System.ComponentModel.ListSortDirection.Ascending);
						container.Sort(x => x.IsDirectory, System.ComponentModel.ListSortDirection.Descending);
						foreach (var it in container)
						{
							it.Sort();
						}
					}
					// Assigning through the property also rebuilds this item's file list and
					// flattened cache.
					FilteredItems = container;
				}

				if (isExpanded == true)
				{
					ContentBrowser.Instance.ViewModel.ExpandContentBrowserItem(this);
				}
			}
		}

		#region Resource Browser Context Menu Commands

		public DelegateCommand CopyReferenceCommand { get; set; }
		public DelegateCommand NewFolderCommand { get; set; }
		public DelegateCommand RenameCommand { get; set; }
		public DelegateCommand RenameCommandWithString { get; set; }
		public DelegateCommand CloneCommand { get; set; }
		public DelegateCommand EditCommand { get; set; }
		public DelegateCommand DeleteCommand { get; set; }
		public DelegateCommand DeletePermanentCommand { get; set; }
		public DelegateCommand ToNodalEditorCommand { get; set; }
		public DelegateCommand OpenFileLocationCommand { get; set; }
		public DelegateCommand ExportToPackageCommand { get; set; }
		public DelegateCommand QuickBakeCommand { get; set; }
		public DelegateCommand BakeCommand { get; set; }
        public DelegateCommand BuildAssetsCommand { get; set; }

		#endregion Resource browser item commands

		#region Content Browser View Properties

		/// <summary>
		/// Depth in the tree: 0 for roots, and parent depth + 1 once Parent is set.
		/// </summary>
		public int Level { get; set; }

		public ContentBrowserViewModel ViewModel
		{
			get { return ContentBrowser.Instance.ViewModel; }
		}

		/// <summary>
		/// Requires both an editable base-object extension and an editor that offers a nodal
		/// editor.
		/// </summary>
		public bool CanOpenInNodalEditor
		{
			get { return IsHBO && Editor.HasNodalEditor; }
		}

		public bool IsHBO
		{
			get
			{
				// Extension is lowercased in SetAttributes, so these exact comparisons ignore the
				// case of the file name on disk.
				if (Extension == ".pkfx" || Extension == ".pksa" || Extension == ".pkan" || Extension == ".pkml" || Extension == ".hab" || Extension == ".hbo")
					return true;
				else
					return false;
			}
		}

		private bool _IsSelected = false;
		/// <summary>
		/// Plain field-backed flag; it raises no change notification.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return _IsSelected;
			}
			set
			{
				_IsSelected = value;
			}
		}

		#endregion

		/// <summary>
		/// Dynamic, so member access is resolved at run time. OnToNodalEditorCommand reads
		/// HHBaseObject.File.Path, which throws a runtime binder exception if the object has no
		/// such members.
		/// </summary>
		public dynamic HHBaseObject { get; set; }

		#endregion

		/// <summary>
		/// Loading status.
		/// </summary>
		public bool IsLoaded { get; set; }

		/// <summary>
		/// Set while a rename or move runs, so OnPreviewKeyDown ignores Enter, F2 and Delete until
		/// it finishes.
		/// </summary>
		private bool IsRenaming = false;

		/// <summary>
		/// Clears all of the loaded items.
		/// </summary>
		/// <returns></returns>
		public bool ClearItems()
		{
			bool ret = true;

			if (Items != null)
			{
				foreach (ContentBrowserItem item in Items)
				{
					if (item.ClearItems() == false)
						ret = false;
				}
			}

			if (FilteredItems != null)
			{
				FilteredItems.Clear();
			}

			if (Items != null)
			{
				Items.Clear();
			}

			return ret;
		}

		/// <summary>
		/// Builds the disk-relative path from the pack. With no pack it is the normalized
		/// VirtualPath. The root item (no Parent) maps to "PackName/". Otherwise pack name and
		/// VirtualPath are joined and normalized; for example, pack "Content" with "FX/fire.pkfx"
		/// becomes "Content/FX/fire.pkfx".
		/// </summary>
		public string AbsolutePath
		{
			get
			{
				if (Pack == null)
					return UTPath.NormalizePath(VirtualPath);

				if (Parent == null)
					return Pack.PackName + '/';
				else
					return UTPath.NormalizePath(Pack.PackName + '/' + VirtualPath);
			}
		}

		#region IResourceBrowserItem Members

		/// <summary>
		/// Name of this item.
		/// </summary>
		public string NameRes
		{
			get;
			set;
		}

         /// <summary>
         /// Assigned only when SetAttributes receives a non-null pack. Delete, SilentDelete and
         /// DeleteDependencyFiles dereference it without a null check.
         /// </summary>
         public PackFilter Pack;

		#region IResourceFolderItem Members

		public bool IsFileNameEditable { get; set; }

		/// <summary>
		/// Derived from VirtualPath without directory or extension. The setter discards assigned
		/// values, so the name changes only with VirtualPath.
		/// </summary>
		public string FileName
		{
			get { return System.IO.Path.GetFileNameWithoutExtension(VirtualPath); }
			set { }
		}

		public EResourceType ResourceTypeID = EResourceType.None;

		/// <summary>
		/// Indexes the global resource type list by the enum's integer value, so that list must be
		/// ordered to match EResourceType.
		/// </summary>
		public AbstractResourceType ResourceType
		{
			get
			{
				return Editor.m_ProjectSettings.GlobalSettings.ResourcesTypes[(int) ResourceTypeID];
			}
		}

		public void DeduceTypeID_FromExtension()
		{
			ResourceTypeID = AbstractResourceType.GetResourceTypeIDFromExtension(Extension);
		}

		public string ResourceTypeName
		{
			get { return ResourceTypeID.ToString(); }
		}

		public ContextMenu ContextMenu { get; set; }

		public object BaseObjectEntry;

		public string ObjectName { get; set; }

		public string Extension
		{
			get;
			private set;
		}

		public bool Renderable;

		public void StartProcessResourcesInfos()
		{
			ResourceType.StartProcessResourcesInfos(this);
		}

		public Func<ContentBrowserItem, bool> UpdateThumbnailNotifier { get; set; }
		public Func<ContentBrowserItem, bool> DeathNotifier { get; set; }

		/// <summary>
		/// Order matters: VirtualPath must be set before Extension is derived from it, and
		/// Extension before the type ID is deduced, because the icon, highlight color and resource
		/// info collection all depend on the type. Example: "Meshes/rock.FBX" gives Extension
		/// ".fbx"; with no handlerName the icon key is the deduced type's enum name.
		/// </summary>
		public void SetAttributes(bool isFolder, string fullPath, string name, PackFilter pack, List<string> tags, string handlerName)
		{
			if (tags != null)
				ListTags = tags;

			IsDirectory = isFolder;
			VirtualPath = fullPath;
			NameRes = name;
			Extension = System.IO.Path.GetExtension(VirtualPath).ToLower();

			DeduceTypeID_FromExtension();

			if (pack != null)
			{
				Pack = pack;
				PackName = HHTools.Utils.UTPath.TrimSlashes(Pack.PackName);
			}

			if (IsDirectory)
			{
				IconPath = "FolderClosed";
			}
			else
			{
				if(string.IsNullOrEmpty(handlerName))
					IconPath = ResourceTypeID.ToString();
				else
					IconPath = handlerName;
			}

			// Items typed None keep the white highlight set in the constructor.
			if(ResourceTypeID != EResourceType.None)
				ObjectTypeHighlightColor = Editor.GlobalAppSettings.GlobalResourceType[(int)ResourceTypeID].HighLightColor;

			// Folders keep the empty dictionary from the constructor, so sorting by a resource
			// info category only makes sense over file lists.
			if (!IsDirectory)
			{
				ResourceInfosCollection = AbstractResourceType.GetResourceInfoCollection(this);
			}
		}

		/// <summary>
		/// Recurses into FilteredItems before rebuilding this item's flattened cache. This
		/// post-order makes each parent concatenate child caches that are already fresh. Children
		/// excluded from FilteredItems are not refreshed, although the flattening still reads their
		/// caches through Items.
		/// </summary>
		public void RefreshFilteredItemIFN(bool rebuildFolderCache)
		{
			if (FilteredItems != null)
			{
				foreach (ContentBrowserItem it in FilteredItems)
				{
					it.RefreshFilteredItemIFN(rebuildFolderCache);
				}

				if (rebuildFolderCache)
				{
					RebuildFlattenFilteredItemsWithoutFolderCache();
				}
			}
		}

		/// <summary>
		/// Recursively sorts FilteredItems in place by FileName, then moves folders ahead of files.
		/// The cached file lists are not rebuilt by this.
		/// </summary>
		public void Sort()
		{
			if(FilteredItems != null)
			{
				FilteredItems.Sort(x => (x.FileName), System.ComponentModel.ListSortDirection.Ascending);
				FilteredItems.Sort(x => x.IsDirectory, System.ComponentModel.ListSortDirection.Descending);
				foreach (var it in FilteredItems)
				{
					it.Sort();
				}
			}
		}

		/// <summary>
		/// Deletes the side files of a resource that has just been deleted: its .pkcf meta file
		/// beside it, its thumbnail, and any cache outputs for .fbx, .ttf/.otf and .fga sources.
		/// Each file is touched only if it exists; errors from DeleteFileOrFolder propagate to the
		/// caller.
		/// </summary>
		private void DeleteDependencyFiles(ContentBrowserItem it, bool deletePermanently)
		{
			string metaPckPath = it.Pack.PackName + '/' + Path.ChangeExtension(it.VirtualPath, "pkcf");

			if (System.IO.File.Exists(metaPckPath))
				FileOperations.DeleteFileOrFolder(metaPckPath, deletePermanently);

			string thumbPckPath = EditorBackend.VirtualToPhysical.Invoke(ThumbnailPath);
			if (System.IO.File.Exists(thumbPckPath))
				FileOperations.DeleteFileOrFolder(thumbPckPath, deletePermanently);

            // fbx delete

            if (it.Extension == ".fbx")
            {
                string[] meshExts = new[] { "pkma", "pkmm", "pkml", "pksa", "pkan" };
                foreach (string mesh in meshExts)
                {
                    // Cache outputs sit under pack + CacheFolderPath with the source's relative
                    // path and a swapped extension. Example: "Meshes/rock.fbx" checks
                    // CacheFolderPath + "Meshes/rock.pkma", then .pkmm, .pkml, .pksa and .pkan.
                    string meshPckPath = it.Pack.PackName + '/' + Editor.m_ProjectSettings.GlobalSettings.CacheFolderPath + Path.ChangeExtension(it.VirtualPath, mesh);
                    if (System.IO.File.Exists(meshPckPath))
                        FileOperations.DeleteFileOrFolder(meshPckPath, deletePermanently);
                }

                // The extension checks are exclusive, so each branch returns once its own outputs
                // are handled.
                return;
            }

            if (it.Extension == ".ttf" || it.Extension == ".otf")
            {
                string[] fontExts = new[] { "pkfm" };
                foreach (string font in fontExts)
                {
                    string fontPckPath = it.Pack.PackName + '/' + Editor.m_ProjectSettings.GlobalSettings.CacheFolderPath + Path.ChangeExtension(it.VirtualPath, font);
                    if (System.IO.File.Exists(fontPckPath))
                        FileOperations.DeleteFileOrFolder(fontPckPath, deletePermanently);
                }

                return;
            }

            if (it.Extension == ".fga")
            {
                string[] particlesExts = new[] { "pkvf" };
                foreach (string particles in particlesExts)
                {
                    string particlesPckPath = it.Pack.PackName + '/' + Editor.m_ProjectSettings.GlobalSettings.CacheFolderPath + Path.ChangeExtension(it.VirtualPath, particles);
                    if (System.IO.File.Exists(particlesPckPath))
                        FileOperations.DeleteFileOrFolder(particlesPckPath, deletePermanently);
                }
            }            
		}

		/// <summary>
		/// Interactive delete. It is refused while an editor holds the resource, and otherwise asks
		/// for confirmation. The dialog wording checks the disk with Directory.Exists, while the
		/// branch taken uses IsDirectory. Local settings are saved whichever answer is given.
		/// </summary>
		public void Delete(bool deletePermanently)
		{
			if (AbstractEditorManager.FindFromResourcePath(VirtualPath) != null)
			{
				MessageBox.Show("An editor is currently editing this resource.\nCannot delete: " + VirtualPath + "\nPlease close the corresponding editor and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			string pckPath = Pack.PackName + '/' + VirtualPath;
			bool isDir = Directory.Exists(pckPath);

			if (MessageBox.Show("Are you sure you want to delete " + (deletePermanently ? "permanently " : "") + (isDir ? "directory" : "file") + " :\n" + pckPath, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
				if(IsDirectory == true)
					SilentDeleteDirectory(deletePermanently);
				else
					SilentDelete(deletePermanently);
			}

			// Needs to save this so that the BO removed will not duplicate in a new ContentBrowser instance
            Editor.m_ProjectSettings.SaveLocalSettings();
		}


		/// <summary>
		/// Deletes children depth-first without prompting, then the folder itself through
		/// AbsolutePath. The loop iterates a copy so that any change to Items during deletion
		/// cannot invalidate the enumeration. A failure on the folder is logged and reported in a
		/// message box rather than thrown.
		/// </summary>
		public void SilentDeleteDirectory(bool deletePermanently)
		{
			List<ContentBrowserItem> itemsToDelete = new List<ContentBrowserItem>(Items);

			foreach (var item in itemsToDelete)
			{
				if (item.IsDirectory)
					item.SilentDeleteDirectory(deletePermanently);
				else
					item.SilentDelete(deletePermanently);
			}

			bool deleteSucceded = false;
			try
			{
				FileOperations.DeleteFileOrFolder(AbsolutePath, deletePermanently);
				deleteSucceded = true;
			}
			catch (System.Exception e)
			{
				System.Console.WriteLine(e.Message);
			}

			if (!deleteSucceded)
				MessageBox.Show("Could not remove directory \"" + AbsolutePath + "\"" ,"Unauthorized access", MessageBoxButton.OK, MessageBoxImage.Hand);
		}

		/// <summary>
		/// Deletes one resource without prompting. It returns quietly when an editor has the
		/// resource open or when nothing exists at the pack path. Base-object files are unloaded
		/// before deletion, and side files are removed only after the main delete succeeds.
		/// </summary>
		public void SilentDelete(bool deletePermanently)
		{
			if (AbstractEditorManager.FindFromResourcePath(VirtualPath) != null)
				return;
			
			if (IsHBO)
				HHBaseObjectManager.Instance.UnloadFile(VirtualPath);

			bool deleteSucceded = false;
			bool isDir = false;

			string pckPath = Pack.PackName + '/' + VirtualPath;

			if (System.IO.File.Exists(pckPath))
			{
                try
                {
                    FileOperations.DeleteFileOrFolder(pckPath, deletePermanently);
                    deleteSucceded = true;
                }
                catch 
                {

                }
				
			}
			else if (Directory.Exists(pckPath))
			{
				isDir = true;
                try
                {
                    FileOperations.DeleteFileOrFolder(pckPath, deletePermanently);
                    deleteSucceded = true;
                }
                catch
                {
                }
			}
			else
			{
				return;
			}

			if(deleteSucceded)
				DeleteDependencyFiles(this, deletePermanently);
			else
				MessageBox.Show("Could not remove " + (isDir ? "directory" : "file") + " \"" + pckPath + "\"", "Unauthorized access", MessageBoxButton.OK, MessageBoxImage.Hand);
		}

		/// <summary>
		/// Applies process, a move or a copy, to each side file of a resource: thumbnail, then
		/// .pkcf meta, then six cache outputs. An existing destination is deleted first unless it
		/// is the same file up to case. Comparing case-insensitively keeps a case-only rename from
		/// deleting its own source. It returns false at the first failure and does not undo earlier
		/// steps; callers run the reverse call themselves. Missing side files are skipped, so a
		/// resource with none still returns true.
		/// </summary>
		public static bool ProcessAttachedMetaFiles(ProcessFileResourceDelegate process, string srcPhysicalPath, string dstPhysicalPath)
		{
			try
			{ 
				string dstMetaDirectory = Path.GetDirectoryName(dstPhysicalPath);
				string dstMetaFileNameWithoutExt = Path.GetFileNameWithoutExtension(dstPhysicalPath);

				string srcVirtualPath = EditorBackend.PhysicalToVirtual.Invoke(srcPhysicalPath);
				string dstVirtualPath = EditorBackend.PhysicalToVirtual.Invoke(dstPhysicalPath);

				string srcPhysicalThumbPath = ContentBrowserItem.FindPhysicalThumbnailPath(srcPhysicalPath);
				// The source thumbnail is searched for, with a fallback name, while the
				// destination is computed from the destination's virtual path in the thumbnail
				// folder.
				string dstPhysicalThumbPath = EditorBackend.VirtualToPhysical.Invoke(ContentBrowserItem.GetThumbnailPath(dstVirtualPath));

				// MOVE THUMBNAIL
				if (System.IO.File.Exists(srcPhysicalThumbPath))
				{
					if (System.IO.File.Exists(dstPhysicalThumbPath) && srcPhysicalThumbPath.ToLower() != dstPhysicalThumbPath.ToLower())
					{
						try
						{
							FileOperations.DeleteFileOrFolder(dstPhysicalThumbPath, false);
						}
						catch
						{
							return false;
						}
					}

					try
					{
						// Only the thumbnail destination folder is created here. The meta and
						// cache destinations rely on their folders already existing.
						Directory.CreateDirectory(Path.GetDirectoryName(dstPhysicalThumbPath));
						process.Invoke(srcPhysicalThumbPath, dstPhysicalThumbPath, false);
					}
					catch
					{
						return false;
					}
				}

				string srcMetaPckPath = Path.ChangeExtension(srcPhysicalPath, "pkcf");
				if (System.IO.File.Exists(srcMetaPckPath))
				{
					// MOVE META
					string dstMetaPckPath = dstMetaDirectory + "/" + dstMetaFileNameWithoutExt + ".pkcf";

					if (System.IO.File.Exists(dstMetaPckPath) && srcMetaPckPath.ToLower() != dstMetaPckPath.ToLower())
					{
						try
						{
							FileOperations.DeleteFileOrFolder(dstMetaPckPath, false);
						}
						catch
						{
							return false;
						}
					}

					try
					{
						process.Invoke(srcMetaPckPath, dstMetaPckPath, false);
					}
					catch
					{
						return false;
					}
				}

				string[] metaExts = new[] { "pkml", "pkmm", "pksa", "pkan", "pkfm", "pkvf" };

				foreach (string meta in metaExts)
				{
					// Virtual cache paths are mapped to disk. Example: "FX/fire.pkfx" with "pkvf"
					// becomes the physical form of CacheFolderPath + "FX/fire.pkvf".
					string srcMeshPckPath = EditorBackend.VirtualToPhysical.Invoke(ContentBrowserItem.GetCachePath(srcVirtualPath, meta));
					string dstMeshPckPath = EditorBackend.VirtualToPhysical.Invoke(ContentBrowserItem.GetCachePath(dstVirtualPath, meta));

					if (System.IO.File.Exists(srcMeshPckPath))
					{
						if (System.IO.File.Exists(dstMeshPckPath) && srcMeshPckPath.ToLower() != dstMeshPckPath.ToLower())
						{
							try
							{
								FileOperations.DeleteFileOrFolder(dstMeshPckPath, false);
							}
							catch
							{
								return false;
							}
						}

						try
						{
							process.Invoke(srcMeshPckPath, dstMeshPckPath, false);
						}
						catch
						{
							return false;
						}
					}
				}
			}
			catch
			{	
				return false;
			}
			return true;
		}
			

		enum ResourceProcessType { Move, Clone }

		/// <summary>
		/// Renames (Move) or clones the resource to newName in the same folder, keeping its
		/// extension, and carries the side files along. It returns true on success or no-op and
		/// false after showing an error. Side files are processed before the main file, and failed
		/// moves are reversed. Every exception ends in the generic failure message.
		/// </summary>
		bool _ProcessResourceAndAttachedMetaFiles(ContentBrowserItem it, ResourceProcessType processType, string newName)
		{
			string absoluteSrcPath = it.AbsolutePath;

			try
			{
				// GetDirectoryName may return backslashes, so they are turned back into '/' before
				// joining.
				string srcPathWithoutExt = Path.GetDirectoryName(absoluteSrcPath).Replace('\\', '/') + '/' + newName;
				string dstPath = srcPathWithoutExt + it.Extension;

				// Example: source "Content/FX/Fire.pkfx" and newName "fire" give dst
				// "Content/FX/fire.pkfx". It matches ignoring case but not exactly, so the
				// temporary-name path below runs.
				if (dstPath.ToLower() == absoluteSrcPath.ToLower()) // User just change File's case
				{
					if (processType == ResourceProcessType.Clone)
					{
						MessageBox.Show("Cloning \"" + newName + it.Extension + "\" to same file\nPlease enter different name...", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
						return false;
					}
					else if (dstPath == absoluteSrcPath)
					{
						return true;
					}
					else
					{
						// A case-only rename goes through a random temporary name such as
						// "Fire_1234567.pkfx", so each of the two moves has a destination that
						// differs from its source even when case is ignored.
						Random r = new Random();
						string tmpPath;
						do
						{
							tmpPath = srcPathWithoutExt + '_' + r.Next() + it.Extension;
						} while (Directory.Exists(tmpPath));

						bool deleteSucceeded = true;
						if (deleteSucceeded)
						{
							deleteSucceeded &= ProcessAttachedMetaFiles(FileMoveDelegate, absoluteSrcPath, tmpPath);
							try
							{
								if (deleteSucceeded)
									FileMoveDelegate(absoluteSrcPath, tmpPath, false);
							}
							catch
							{
								deleteSucceeded = false;
							}

							// The first hop failed, so side files already moved to the temporary
							// name are moved back to the source.
							if (!deleteSucceeded)
							{
								// Inverse metafile deletion process
								ProcessAttachedMetaFiles(FileMoveDelegate, tmpPath, absoluteSrcPath);	
							}
						}

						if (deleteSucceeded)
						{
							deleteSucceeded &= ProcessAttachedMetaFiles(FileMoveDelegate, tmpPath, dstPath);
							try
							{
								if (deleteSucceeded)
									FileMoveDelegate(tmpPath, dstPath, false);
							}
							catch
							{
								deleteSucceeded = false;
							}

							// The second hop failed. Side files go back from dst to tmp and then
							// to the source, and the main file returns from tmp; errors during
							// this rollback are ignored.
							if (!deleteSucceeded)
							{							
								// Inverse metafile deletion process
								ProcessAttachedMetaFiles(FileMoveDelegate, dstPath, tmpPath);
								ProcessAttachedMetaFiles(FileMoveDelegate, tmpPath, absoluteSrcPath);
								try
								{
									FileMoveDelegate(tmpPath, absoluteSrcPath, false);
								}
								catch
								{
								}
							}
						}
						
						if (!deleteSucceeded)
						{
							MessageBox.Show("Failed " + (processType == ResourceProcessType.Clone ? "cloning" : "renaming") + " resource \"" + newName + it.Extension + "\"\nPlease enter a new name, or delete the other resource first...", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
							return false;
						}
						return true;
					}
				}
				else
				{
					// Move uses File.Move, and Clone copies and then clears the read-only flag on
					// the copy.
					ProcessFileResourceDelegate fileProcessus = new ProcessFileResourceDelegate(FileMoveDelegate);

					if (processType == ResourceProcessType.Clone)
						fileProcessus = new ProcessFileResourceDelegate(CloneAndClearROFlag);

					// An existing file of the new name is never overwritten; the user is asked for
					// another name instead.
					if (System.IO.File.Exists(dstPath) == false)
					{
						bool deleteSucceeded = true;
						deleteSucceeded &= ProcessAttachedMetaFiles(fileProcessus, absoluteSrcPath, dstPath);

						try
						{
							if (deleteSucceeded)
								fileProcessus.Invoke(absoluteSrcPath, dstPath, false);
						}
						catch
						{
							deleteSucceeded = false;
						}

						if (!deleteSucceeded)
						{
							// Only moves are reversed. For a clone the source was never touched.
							if (processType == ResourceProcessType.Move)
							{
								// Inverse metafile deletion process
								ProcessAttachedMetaFiles(FileMoveDelegate, dstPath, absoluteSrcPath);
							}
							MessageBox.Show("Failed " + (processType == ResourceProcessType.Clone ? "cloning" : "renaming") + " resource \"" + newName + it.Extension + "\"\nPlease enter a new name, or delete the other resource first...", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
							return false;
						}
						return true;
					}
					else
					{
						MessageBox.Show("File \"" + newName + it.Extension + "\" already exists !\nPlease enter a new name, or delete the other resource first...", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
						return false;
					}
				}
			}
			catch (Exception)
			{
				MessageBox.Show("Failed " + (processType == ResourceProcessType.Clone ? "cloning" : "renaming") + " resource \"" + newName + it.Extension + "\"\nPlease enter a new name, or delete the other resource first...", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}

			// WE DO NOT WANT TO UPDATE ANY RESOLVER HERE
			return false;
		}

		// WE DO NOT WANT TO UPDATE ANY RESOLVER HERE
		bool _ProcessResourceAndAttachedMetaFiles_Dialog(string dialogTitle, ContentBrowserItem it, ResourceProcessType processType, string newName)
		{
			if (System.IO.File.Exists(it.AbsolutePath) == false) // Source file does not exist
			{
				return true;
			}

			while (true)
			{
				HHTools.Controls.NewNameDialog dlg = new HHTools.Controls.NewNameDialog(dialogTitle);

				dlg.NewName = newName;
				dlg.InfoText = "In : " + Path.GetDirectoryName(it.AbsolutePath).Replace('\\', '/');

				dlg.ShowDialog();

				if (dlg.IsCanceled)
					return true;

				if (_ProcessResourceAndAttachedMetaFiles(it, processType, dlg.NewName))
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Processes side files first and then the main file, with no rollback. Any exception from
		/// the main step gives false.
		/// </summary>
		public static bool ProcessResourceAndAttachedMetaFiles(string src, string dst, ProcessFileResourceDelegate process)
		{
			if (ProcessAttachedMetaFiles(process, src, dst) == false)
				return false;

			try
			{
				process.Invoke(src, dst, false);
			}
			catch
			{
				return false;
			}
			return true;
		}
		#endregion
		#endregion

		public override string ToString()
		{
			return VirtualPath;
		}

		/// <summary>
		/// Raised by the cache rebuilds and the thumbnail loader for properties whose getters read
		/// plain fields.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Mirrors expansion to the loaded base object and switches a folder's icon between open
		/// and closed. The view model's flat folder list is updated only when it already holds
		/// entries.
		/// </summary>
		public override void OnIsExpandedChanged(bool val)
		{
            if (LoadedBaseObject != null)
            {
                LoadedBaseObject.IsExpanded = val;
            }

			if (IsDirectory)
			{
				if (val == true)
				{
					IconPath = "FolderOpen";
				}
				else
				{
					IconPath = "FolderClosed";
				}
			}

			if(ContentBrowser.Instance.ViewModel.FilteredContentFoldersFlat != null && ContentBrowser.Instance.ViewModel.FilteredContentFoldersFlat.Count > 0)
			{
				if (val == true)
					ContentBrowser.Instance.ViewModel.ExpandContentBrowserItem(this);
				else
					ContentBrowser.Instance.ViewModel.CollapseContentBrowserItem(this);
			}
		}
		#region Handlers

		public DelegateCommand PreviewMouseDoubleClickCommand { get; set; }
		public DelegateCommand<DependencyObject> PreviewMouseMoveCommand { get; set; }
		public DelegateCommand PreviewKeyDownCommand { get; set; }

		void OnPreviewMouseDoubleClick(object o, RoutedEventArgs e)
		{
			ContentBrowser.Instance.OpenResourceFile(VirtualPath);
		}
 
		/// <summary>
		/// Starts a drag only when the left button is down, no Ctrl, Alt or Shift key is held, and
		/// something is selected. The data object carries only the first selected item; the full
		/// selection goes to DraggedNodes. DoDragDrop returns when the drag ends, so m_IsDragging
		/// is set afterwards.
		/// </summary>
		void OnMouseMove(DependencyObject o)
		{
			if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && !Keyboard.IsKeyDown(Key.LeftAlt) && !Keyboard.IsKeyDown(Key.RightAlt) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
			{
				if (Mouse.LeftButton == MouseButtonState.Pressed && ContentBrowser.Instance.ViewModel.SelectedItems.Count > 0)
				{
					DataObject mydata = new DataObject();
					mydata.SetData(typeof(ContentBrowserItem), ContentBrowser.Instance.ViewModel.SelectedItems[0]);

					ContentBrowser.Instance.ViewModel.DraggedNodes.Clear();
					foreach (ContentBrowserItem item in ContentBrowser.Instance.ViewModel.SelectedItems)
						ContentBrowser.Instance.ViewModel.DraggedNodes.Add(item);

					DragDrop.DoDragDrop(o, mydata, DragDropEffects.Copy | DragDropEffects.Move);

					ContentBrowser.Instance.m_DockThumbnails._Thumbnails.m_IsDragging = true;
				}
			}
		}

		/// <summary>
		/// Reads key state through Keyboard.IsKeyDown instead of event arguments. Enter or Execute
		/// opens the resource, F2 renames, Ctrl+F2 clones, and Delete removes the whole selection,
		/// permanently when Shift is held. All of this is ignored while a rename is running.
		/// </summary>
		void OnPreviewKeyDown()
		{
			if (!IsRenaming)
			{
				if (Keyboard.IsKeyDown(Key.Return) || Keyboard.IsKeyDown(Key.Enter) || Keyboard.IsKeyDown(Key.Execute))
				{
					ContentBrowser.Instance.OpenResourceFile(VirtualPath);
				}
				else if (Keyboard.IsKeyDown(Key.F2))
				{
					if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
					{
						OnCloneCommand();
					}
					else
					{
						OnRenameCommand();
					}
				}
				else if (Keyboard.IsKeyDown(Key.Delete))
				{
					ContentBrowser.Instance.DeleteSelectedItems(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
				}
			}
		}
		#region Commands

		void OnMouseDoubleClick()
		{
			// BeginInvoke queues the open on the UI dispatcher, so the double-click handling
			// finishes before the resource is opened.
			DispatcherHelper.UIThread.GetDispatcher().BeginInvoke(new Action<string>(ContentBrowser.Instance.OpenResourceFile), VirtualPath);
		}

		/// <summary>
		/// Procedes to the conversion bake silent routine over all selected bakeable ressources
		/// </summary>
		public void OnBakeSilent()
		{
			// Source file of the conversion
			string assetVirtualPath = Path.GetDirectoryName(VirtualPath) + '/' + Path.GetFileName(VirtualPath);

			// List platform(s) to which we will convert the ressource
			List<PlatformSettings> _BakedPlatformList = new List<PlatformSettings>();

			// Preferences globales : Toutes les plateforms seleccionnees dans les preferences seront adressées
			if (Editor.m_ProjectSettings.BakeAll)
			{
				// With BakeAll, every configured platform is baked; otherwise only the platforms
				// flagged IsSelected are.
				_BakedPlatformList.AddRange(Editor.m_ProjectSettings.GlobalSettings.PlatformSettingsList);
			}
			// Preferences specifiques : On ne bake que les plateformes selectionnees au moment de la conversion
			else
			{
                _BakedPlatformList.AddRange(Editor.m_ProjectSettings.GlobalSettings.PlatformSettingsList.Where(pl => pl.IsSelected).ToList());
			}

			// When no platform qualifies, the bake is skipped without any message.
			if (_BakedPlatformList.Count > 0)
			{
                List<string> failedBakeExt = new List<string>();
				// The dependency and full-bake flags come from project settings, not from this
				// item.
				EditorBackend.BakeAsset(assetVirtualPath, _BakedPlatformList, Editor.m_ProjectSettings.BakeDependencies, Editor.m_ProjectSettings.ForceFullBake, failedBakeExt);
            }
		}
		/// <summary>
		/// Starts over content browser's bake silent command.
		/// </summary>
		public void OnBakeCommand()
		{
			// Opens the bake settings dialog and, only if it is validated, bakes every selected
			// item.
			BakeSettings dlg = new BakeSettings();
			dlg.ShowDialog();

			if (dlg.Validate == true)
				OnBakeSilentCommand();
		}

		/// <summary>
		/// Fonction de base permettant de lancer la routine jusqu'a la fonction de conversion Bake
		/// </summary>
		public void OnBakeSilentCommand()
		{
			// Aucune Plateforme de sortie n'est definie dans les preferences
			if (Editor.m_ProjectSettings.GlobalSettings.PlatformSettingsList.Count <= 0)
			{
				// Checked before the loop, so an empty platform list stops all selected items at
				// once.
				MessageBox.Show("Cannot bake: There are no output platforms defined.\nSee the 'Baking' section in the project settings.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			// Pour chaque item selectionne (bakable) on lance la routine de conversion
			foreach (ContentBrowserItem assetItem in ContentBrowser.Instance.ViewModel.SelectedItems)
			{
				// Routine de conversion
				assetItem.OnBakeSilent();
			}

		}

        /// <summary>
        /// Collects paths with one of targetExtensions from selected folders (searched recursively,
        /// stored as purified virtual paths) and from selected files (stored as AbsolutePath).
        /// Folder files are matched by lowercasing their extension and comparing exactly, so the
        /// targets must be lowercase with a leading dot. Selected files are compared ignoring case.
        /// Distinct removes only exact duplicate strings.
        /// </summary>
        static List<string> _PopulateAllFilesFromSelectedItems(List<string> targetExtensions)
        {
            var outPaths = new List<string>();

            foreach (ContentBrowserItem currentFolder in ContentBrowser.Instance.ViewModel.SelectedFolders)
            {
                string folderPath = currentFolder.AbsolutePath;
                if (Directory.Exists(folderPath))
                {
                    foreach (var file in Directory.EnumerateFiles(folderPath, "*.*", System.IO.SearchOption.AllDirectories))
                    {
                        foreach (var targetExt in targetExtensions)
                        {
                            if (Path.GetExtension(file).ToLower() == targetExt)
                            {
                                string virtualPath = EditorBackend.PurifyPath(file);
                                outPaths.Add(virtualPath);
                                break;
                            }
                        }
                    }
                }
            }

            foreach (ContentBrowserItem currentFile in ContentBrowser.Instance.ViewModel.SelectedItems)
            {
                string filePath = currentFile.AbsolutePath;
                var currentExt = Path.GetExtension(filePath).ToLower();
                foreach (var targetExt in targetExtensions)
                {
                    if (currentExt.Equals(targetExt, StringComparison.OrdinalIgnoreCase))
                    {
                        outPaths.Add(filePath);
                        break;
                    }
                }
            }

            outPaths = outPaths.Distinct().ToList();
            return outPaths;
        }

        /// <summary>
        /// Gathers textures, meshes, animations, fonts and particle effects from the selection
        /// using each resource type's supported extensions. When a folder is selected it asks for
        /// confirmation first, then queues BuildMultiAsset on the PK thread without waiting. Each
        /// gather pass re-enumerates the selected folder trees.
        /// </summary>
        public void OnBuildAssetsCommand()
        {
            bool hasToIncludeSubFolders = ContentBrowser.Instance.ViewModel.SelectedFolders.Count > 0;          
            var bitmapExtensions = Editor.m_ProjectSettings.GlobalSettings.ResourcesTypes[(int)EResourceType.Texture].SupportedExtensions;
            var meshExtensions = Editor.m_ProjectSettings.GlobalSettings.ResourcesTypes[(int)EResourceType.Mesh].SupportedExtensions;
            var animExtensions = Editor.m_ProjectSettings.GlobalSettings.ResourcesTypes[(int)EResourceType.Animation].SupportedExtensions;
            var fontExtensions = Editor.m_ProjectSettings.GlobalSettings.ResourcesTypes[(int)EResourceType.Font].SupportedExtensions;
            var particlesExtensions = Editor.m_ProjectSettings.GlobalSettings.ResourcesTypes[(int)EResourceType.ParticleEffect].SupportedExtensions;

            var bitmaps = _PopulateAllFilesFromSelectedItems(bitmapExtensions);
            var meshes = _PopulateAllFilesFromSelectedItems(meshExtensions);
            var anims = _PopulateAllFilesFromSelectedItems(animExtensions);
            var fonts = _PopulateAllFilesFromSelectedItems(fontExtensions);
            var particles = _PopulateAllFilesFromSelectedItems(particlesExtensions);

            // Example: 3 textures and 1 font give 4, so the prompt reads "4 assets will be built".
            int totalNumberOfFiles = bitmaps.Count + meshes.Count + anims.Count + fonts.Count + particles.Count;
            if (totalNumberOfFiles > 0)
            {
                if (hasToIncludeSubFolders)
                {
                    string question = "At least one directory is selected,\n" + totalNumberOfFiles + " asset" + (totalNumberOfFiles > 1 ? "s" : "") + " will be built. Do you want to continue?";
                      if (hasToIncludeSubFolders == false || MessageBoxResult.Yes == MessageBox.Show(question, "Import whole folders", MessageBoxButton.YesNo, MessageBoxImage.Warning))
                        {
                            // The arguments are passed as bitmaps, anims, meshes, fonts,
                            // particles, which differs from the order they were gathered in.
                            DispatcherHelper.PKThread.BeginInvoke(EditorBackend.BuildMultiAsset, bitmaps, anims, meshes, fonts, particles);
                        }                        
                    }
                else
                {
                     DispatcherHelper.PKThread.BeginInvoke(EditorBackend.BuildMultiAsset, bitmaps, anims, meshes, fonts, particles);
                }
            }
        }

        /// <summary>
        /// Walks the folder tree recursively and, for every file, calls GetDependencies
        /// synchronously on the PK thread. All results go into the one shared dictionary.
        /// </summary>
        void _RecursiveAddFolderItems(string physicalFolderPath, Dictionary<string, CDependencyEntryDesc> dependencies)
        {
            if (System.IO.Directory.Exists(physicalFolderPath))
            {
                foreach (var file in System.IO.Directory.EnumerateFiles(physicalFolderPath))
                {
                    string virtualPath = EditorBackend.PhysicalToVirtual.Invoke(file);
                    DispatcherHelper.PKThread.Invoke(EditorBackend.GetDependencies, virtualPath, dependencies, Editor.m_ProjectSettings.GlobalSettings.CacheFolderPath);
                }

                foreach (var directory in System.IO.Directory.EnumerateDirectories(physicalFolderPath))
                {
                    _RecursiveAddFolderItems(directory, dependencies);
                }
            }
        }

		/// <summary>
		/// Exports a package of the selection's dependencies. The project file comes first, then
		/// for each dependency its existing thumbnail followed by the entry itself. Project and
		/// thumbnail keys are lowercased; dependency keys are kept exactly as GetDependencies wrote
		/// them.
		/// </summary>
		private void OnExportToPackage()
		{
			string projectPath = ContentBrowser.Instance.ViewModel.ProjectLocalSettings.ProjectPath;

            Dictionary<string, CDependencyEntryDesc> dependencies = new Dictionary<string, CDependencyEntryDesc>();

			foreach (var selectedFolder in ContentBrowser.Instance.ViewModel.SelectedFolders)
			{
                _RecursiveAddFolderItems(selectedFolder.AbsolutePath, dependencies);
			}

			foreach (var selectedItem in ContentBrowser.Instance.ViewModel.SelectedItems)
			{
                DispatcherHelper.PKThread.Invoke(EditorBackend.GetDependencies, selectedItem.VirtualPath, dependencies, Editor.m_ProjectSettings.GlobalSettings.CacheFolderPath);
                
            }


            {
                Dictionary<string, CDependencyEntryDesc> listFinal = new Dictionary<string, CDependencyEntryDesc>();
                if (System.IO.File.Exists(projectPath))
                {
                    string virtualPath = EditorBackend.PhysicalToVirtual.Invoke(projectPath);

                    if (String.IsNullOrEmpty(virtualPath) == false)
                        listFinal[virtualPath.ToLower()] = new CDependencyEntryDesc(virtualPath, projectPath);
                }
                foreach (var item in dependencies)
                {
                    string thumbnail = ContentBrowserItem.GetThumbnailPath(item.Key);
                    string physicalThumbnail = HHTools.Utils.UTPath.NormalizePath(Editor.m_ProjectSettings.RootProjectFolder + "/" + thumbnail);
                    if (System.IO.File.Exists(physicalThumbnail))
                    {
                        listFinal[thumbnail.ToLower()] = new CDependencyEntryDesc(thumbnail, physicalThumbnail);
                    }

                    listFinal[item.Key] = item.Value;
                }
                Package.Export(Editor.m_ProjectSettings, listFinal, null);
            }
		}

        void OnOpenFileLocation()
        {
            // Explorer's /select switch opens the containing folder with the item highlighted.
            // GetFullPath resolves the pack-relative AbsolutePath against the process's current
            // directory.
            var proc = new Process()
                {
                    StartInfo = { FileName = "explorer.exe", Arguments = "/select,\"" + Path.GetFullPath(AbsolutePath) + "\"" }
                };

            proc.Start();
        }

		void OnDeletePermanentCommand()
		{
			Delete(true);
		}

		void OnDeleteCommand()
		{
			Delete(false);
		}

		/// <summary>
		/// For a file, the folder is created in its Parent, so a file item needs a Parent here.
		/// </summary>
		public void OnNewFolderCommand()
		{
			ContentBrowserItem itemToCreate = this;
			if (!itemToCreate.IsDirectory)
			{
				itemToCreate = Parent;
			}

			ContentBrowser.Instance.ViewModel.OnNewFolder(itemToCreate.AbsolutePath);
		}

		/// <summary>
		/// For a folder, every file beneath it is checked, recursively; files without a virtual
		/// path mapping are skipped.
		/// </summary>
		public static bool IsItemOpenedInEditor(ContentBrowserItem it)
		{
			if (it.IsDirectory)
			{
				foreach (string file in System.IO.Directory.EnumerateFiles(it.AbsolutePath, "*.*", System.IO.SearchOption.AllDirectories))
				{
					string virtualPath = EditorBackend.PhysicalToVirtual.Invoke(file);
					if (String.IsNullOrEmpty(virtualPath) == false && ContentBrowser.Instance.ResourceFileIsOpen(virtualPath))
						return true;
				}
			}
			else
			{
				if (ContentBrowser.Instance.ResourceFileIsOpen(it.VirtualPath))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Files are renamed through the name dialog. Folders are renamed by replacing the last
		/// occurrence of FileName in AbsolutePath and moving the tree. Example: "Content/FX/Smoke"
		/// renamed to "Fog" becomes "Content/FX/Fog". The editor check has already run, so
		/// MoveToFolder is told to skip it.
		/// </summary>
		public void OnRenameCommand()
		{
			if (IsItemOpenedInEditor(this))
			{
				MessageBox.Show((IsDirectory ? "A file in \"" : "\"") + VirtualPath + "\" is already opened,\nPlease close it before moving !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			IsRenaming = true;
			if (IsFile == true)
			{
				if (_ProcessResourceAndAttachedMetaFiles_Dialog("Rename : Enter new name", this, ResourceProcessType.Move, FileName) == false)
				{
					MessageBox.Show("Can't rename asset file : " + FileName, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
			else if (IsDirectory == true)
			{
				string absolutePath = AbsolutePath;
				int nameStartIndex = absolutePath.LastIndexOf(FileName);
				if (nameStartIndex == -1)
				{
					MessageBox.Show("You can't rename this folder!");
				}
				else
				{
					HHTools.Controls.NewNameDialog dlg = null;

					dlg = new HHTools.Controls.NewNameDialog("Rename : Enter new name");
					dlg.NewName = FileName;
					dlg.InfoText = "In : " + Path.GetDirectoryName(AbsolutePath).Replace('\\', '/');

					dlg.ShowDialog();

					if (dlg.IsCanceled == false)
					{
						absolutePath = absolutePath.Remove(nameStartIndex, FileName.Length).Insert(nameStartIndex, dlg.NewName);
						MoveToFolder(absolutePath, true, true, false);
					}
				}

			}
			IsRenaming = false;
		}

        /// <summary>
        /// The third argument asks to overwrite an existing destination. FileMoveDelegate and
        /// CloneAndClearROFlag ignore it, while MoveFile honours it.
        /// </summary>
        public delegate void ProcessFileResourceDelegate(string src, string dst, bool overwriteIfExisting);

        /// <summary>
        /// File.Move throws if the destination exists, which the callers catch as a failed step.
        /// </summary>
        public void FileMoveDelegate(string src, string dst, bool ov)
        {
            System.IO.File.Move(src, dst);
        }

		/// <summary>
		/// Inline rename with no dialog. Empty or unchanged names are ignored, and failures are
		/// reported by the shared process method.
		/// </summary>
		public void OnRenameCommandWithString(object argument)
		{
			string firstParam = argument as string;
			if (!String.IsNullOrEmpty(firstParam) && firstParam != FileName)
			{
				if (IsItemOpenedInEditor(this))
				{
					MessageBox.Show((IsDirectory ? "A file in \"" : "\"") + VirtualPath + "\" is already opened,\nPlease close it before moving !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				IsRenaming = true;
				_ProcessResourceAndAttachedMetaFiles(this, ResourceProcessType.Move, firstParam);
				IsRenaming = false;
			}
		}

		/// <summary>
		/// File.Copy without overwrite throws when the destination exists. Resetting the attributes
		/// to Normal makes a copy of a read-only source writable, and a failure to do so is
		/// ignored.
		/// </summary>
		private static void CloneAndClearROFlag(string src, string dst, bool ov)
		{
			System.IO.File.Copy(src, dst);

			try
			{
				System.IO.File.SetAttributes(dst, FileAttributes.Normal);
			}
			catch
			{
				// Failed to remove read-only attributes
			}

		}

		private void OnCloneCommand()
		{
			// The dialog is prefilled with FileUtils.FindNextValidFileNameIncrement applied to the
			// current path.
			if (_ProcessResourceAndAttachedMetaFiles_Dialog("Clone : Enter name of copy", this, ResourceProcessType.Clone, FileUtils.FindNextValidFileNameIncrement(AbsolutePath, false)) == false)
			{
				MessageBox.Show("Can't copy asset file : " + FileName, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void OnEditCommand()
		{
			ContentBrowser.Instance.OpenResourceFile(VirtualPath);
		}

		private void OnCopyReferenceCommand()
		{
			// Textures and meshes copy the bare virtual path; every other type gets "/Resource"
			// appended. Example: "FX/fire.pkfx" becomes "FX/fire.pkfx/Resource".
			string reference = VirtualPath;
			if (ResourceTypeID == EResourceType.Mesh)
			{
				reference = VirtualPath;
			}

			else if (ResourceTypeID != EResourceType.Texture)
			{
				reference += "/Resource";
			}

			Clipboard.SetText(reference);
		}
		/// <summary>
		/// Creates the destination folder if needed and, when overwriting, deletes an existing
		/// destination before the move.
		/// </summary>
		public static void MoveFile(string src, string dst, bool overwriteIfExisting)
		{
			string parentDir = Path.GetDirectoryName(dst);
			if (!Directory.Exists(parentDir))
			{
				Directory.CreateDirectory(parentDir);
			}

			if (overwriteIfExisting)
			{
				if (System.IO.File.Exists(dst))
				{
					FileOperations.DeleteFileOrFolder(dst, false);
				}
			}

			System.IO.File.Move(src, dst);
		}

		/// <summary>
		/// Moves a file or folder (recursive) to an absolute path
		/// </summary>
		/// <param name="folderPath"></param>
		/// <param name="isRename"></param>
		/// <param name="overwriteIfExisting"></param>
		/// <param name="failIfOpenedInEditor"></param>
		/// <returns></returns>
		public bool MoveToFolder(string folderPath, bool isRename, bool overwriteIfExisting, bool failIfOpenedInEditor = true)
		{
			// For folders with isRename, folderPath is the complete new path; otherwise the item
			// goes into folderPath under its own name. A folder whose target matches its current
			// path ignoring case gets a case-only rename through a temporary directory. Otherwise
			// the target folder is created, each child is moved recursively, and the source folder
			// is deleted only if every child move reported success.
			if (failIfOpenedInEditor && IsItemOpenedInEditor(this))
			{
				MessageBox.Show((IsDirectory ? "A file in \"" : "\"") + VirtualPath + "\" is already opened,\nPlease close it before moving !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}

			// Recursive if folder
			if (IsDirectory)
			{
				string itemPath = "";
				if (isRename == true)
				{
					itemPath = folderPath;
				}
				else
				{
					itemPath = folderPath + "/" + FileName;
				}

				string absolutePath = AbsolutePath;
	
				// check if path is the same
				if (absolutePath.ToLower() == itemPath.ToLower())
				{	
					try
					{
						if (isRename)
						{
							Random r = new Random();
							string tmpPath;
							do
							{
								// Example: renaming "Content/FX/smoke" to "Content/FX/Smoke" moves
								// it through "Content/FX/Smoke_12345" first.
								tmpPath = itemPath + '_' + r.Next();
							} while (Directory.Exists(tmpPath));

							Directory.Move(absolutePath, tmpPath);
							Directory.Move(tmpPath, itemPath);
						}
						else
						{
							Directory.Move(absolutePath, itemPath);
						}
					}
					catch (Exception e)
					{
						System.Console.WriteLine(e.Message);
						return false;
					}

					return true;
				}

				itemPath = itemPath + "/";
	
				try
				{
					if (!Directory.Exists(itemPath))
					{
						Directory.CreateDirectory(itemPath);
					}
				}
				catch (Exception e)
				{
					System.Console.WriteLine(e.Message);
					return false;
				}

				bool delete = true;
				foreach (ContentBrowserItem item in Items)
				{
					// Children are moved without an editor check and without isRename, so each
					// keeps its own name under the new folder.
					delete &= item.MoveToFolder(itemPath, false, overwriteIfExisting, false);
				}

				if (delete)
				{
					try
					{
						FileOperations.DeleteFileOrFolder(absolutePath, false);
					}
					catch (Exception e)
					{
						System.Console.WriteLine(e.Message);
					}
				}

			}
			// Otherwise move file
			else
			{
				string dstPath = folderPath + '/' + FileName + Extension;

				bool moved = true;
				try
				{
					// The main file moves first. AbsolutePath still reports the old location
					// afterwards, because VirtualPath is not updated here, so the side files are
					// located from the source path below.
					MoveFile(AbsolutePath, dstPath, overwriteIfExisting);
				}
				catch
				{
					moved = false;
				}

				if (!moved || ProcessAttachedMetaFiles(MoveFile, AbsolutePath, dstPath) == false)
				{
					MessageBox.Show("Can't move asset file : " + FileName, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
					return false;
				}
			}
			return true;
		}

		private void OnToNodalEditorCommand()
		{
			// When a base object is loaded, its file path is used instead of the item's virtual
			// path.
			string pathRef = VirtualPath; //we should use the path to the resource file

			if (HHBaseObject != null)
			{
				pathRef = HHBaseObject.File.Path;
			}

			Editor.m_ProjectSettings.AddRecentFile(pathRef);
			NodalEditorManager.Instance.AddWorkspaceIFN(pathRef);
		}
		#endregion
		#endregion
		#region Texture Converter and Thumbnail Source Management

		/// <summary>
		/// Reading the texture starts an asynchronous load when none is cached and returns the
		/// current value, possibly null. NotifyTextureLoaded raises "TextureSource" once the image
		/// arrives, so bindings read it again.
		/// </summary>
		public BitmapSource TextureSource
		{
			get
			{
				// We check
				ReloadThumbnailIFN(false);

				return GetTextureSource();
			}
            set
            {
                this.SetValue(TextureSourceProperty, value);
            }
		}


        public static readonly DependencyProperty TextureSourceProperty =
            DependencyProperty.Register("TextureSource", typeof(BitmapSource), typeof(ContentBrowserItem), new PropertyMetadata(null as BitmapSource));

        private BitmapSource GetTextureSource()
        {
            return (BitmapSource)this.GetValue(TextureSourceProperty);
        }

		public Visibility PreviewVisibility
		{
			get
			{
				// Folders never show a preview. Files are hidden until a texture has been stored.
				if (IsDirectory)
				{
					// FOLDERS ARE HIDING THE PREVIEW
					return Visibility.Collapsed;
				}
				else
				{
					//  WE DO NOT FORCE RELOAD HERE
					ReloadThumbnailIFN(false);

					// IF WE HAVE NO PREVIEW... WE HIDE THE PREVIEW GRID...
					if (GetTextureSource() == null)
					{
						return Visibility.Collapsed;
					}					
				}

				return Visibility.Visible;
			}
		}

		/// <summary>
		/// Set by NotifyTextureLoaded when the image is missing or failed to load.
		/// </summary>
		public bool PreviewNotFound = false;

		// Field tracking whether we are already loading the thumb. Useful in case
		// NotifyTextureLoaded is called from something else than the MainWindow's
		// OnTimerEvent.
		private bool m_LoadingTexture = false;

		/// <summary>
		/// Width of this item's thumbnail.
		/// </summary>
		public double VisualThumbnailWidth { get; set; }

		/// <summary>
		/// Height of this item's thumbnail.
		/// </summary>
		public double VisualThumbnailHeight { get; set; }

		public double VisualThumnbailHighlightBorderThickness { get; set; }

		public int ForceInCache = 0;

		/// <summary>
		/// ALWAYS USE THIS FUNCTIOIN TO GET A CORRECT THUMBNAIL QUERY PATH !!!
		/// </summary>
		public string ThumbnailPath
		{
			get
			{
				// Items without a virtual path have no thumbnail path, and _LaunchReload then
				// takes its not-found branch.
				if (String.IsNullOrEmpty(VirtualPath))
					return null;
				
				return GetThumbnailPath(VirtualPath);
			}
		}

		public static bool IsThumbnailPath(string path)
		{
			// Both tests are case-sensitive, and only .pkfx and .fbx thumbnails are recognised.
			return (path.Contains(Editor.m_ProjectSettings.GlobalSettings.ThumbnailsFolderPath) && (path.EndsWith(".pkfx.png") || path.EndsWith(".fbx.png")));
		}

		/// <summary>
		/// Removes a leading CacheFolderPath, so cache outputs and their sources share one
		/// thumbnail. Example: with "Cache/" as prefix, "Cache/Meshes/rock.pkmm" becomes
		/// "Meshes/rock.pkmm". The StartsWith test is case-sensitive.
		/// </summary>
		public static string StrippedCachePath(string inPath)
		{
			string proj_cache_path = Editor.m_ProjectSettings.GlobalSettings.CacheFolderPath;

			if (String.IsNullOrEmpty(proj_cache_path) == false && inPath.StartsWith(proj_cache_path))
			{
				int proj_cache_path_length = proj_cache_path.Length;
				inPath = inPath.Substring(proj_cache_path_length, inPath.Length - proj_cache_path_length);	// STRIP FROM THE CACHE FODLER PREFIX
			}

			return inPath;
		}

		/// <summary>
		/// Looks for the thumbnail in the thumbnail folder first. If the path has no virtual
		/// mapping or that file is absent, it returns the path with ".png" appended, without
		/// checking that this file exists. Example fallback: "X/fire.pkfx" becomes
		/// "X/fire.pkfx.png".
		/// </summary>
		public static string FindPhysicalThumbnailPath(string inPhysicalPath)
		{
			string physicalPath = null;

			string virtualPath = EditorBackend.PhysicalToVirtual.Invoke(inPhysicalPath);

			if (String.IsNullOrEmpty(virtualPath) == false)
			{
				// WE STRIP THE CACHE PATH LATER.
				// THE VIRTUAL PATH IS NEVER CONTAINING IT
				string strippedInPath = StrippedCachePath(virtualPath);

				string thumbnailVirtualPath = Editor.m_ProjectSettings.GlobalSettings.ThumbnailsFolderPath + strippedInPath + ".png";
				physicalPath = EditorBackend.VirtualToPhysical.Invoke(thumbnailVirtualPath);

				if (System.IO.File.Exists(physicalPath) == false)
				{
					physicalPath = null;
				}
			}

			if (String.IsNullOrEmpty(physicalPath))
			{
				physicalPath = inPhysicalPath + ".png";
			}

			return physicalPath;
		}

		public static string GetThumbnailPath(string inPath)
		{
			// STRIP FROM THE CACHE FODLER PREFIX
			inPath = StrippedCachePath(inPath);

			// Joined with no separator, so any needed slash must already be part of
			// ThumbnailsFolderPath. Example: "FX/fire.pkfx" becomes ThumbnailsFolderPath +
			// "FX/fire.pkfx.png".
			return Editor.m_ProjectSettings.GlobalSettings.ThumbnailsFolderPath + inPath + ".png";
		}

		public static string GetCachePath(string inPath, string extension)
		{
			// Example: "Meshes/rock.fbx" with "pkmm" becomes CacheFolderPath + "Meshes/rock.pkmm".
			inPath = Editor.m_ProjectSettings.GlobalSettings.CacheFolderPath + inPath;
			return Path.ChangeExtension(inPath, extension);
		}

		public static string GetVirtualPathFromThumbnail(string inPath)
		{
			// Removes the last four characters and then the length of ThumbnailsFolderPath without
			// checking either. The input must end in ".png" and start with that folder. A cache
			// prefix stripped by GetThumbnailPath is not restored.
			string res = inPath.Remove(inPath.Length - ".png".Length, ".png".Length);
			string proj_cache_folder = Editor.m_ProjectSettings.GlobalSettings.ThumbnailsFolderPath;

			if (String.IsNullOrEmpty(proj_cache_folder) == false)
				res = res.Remove(0, proj_cache_folder.Length);

			return res;
		}

		public string IconPath { get; set; }

		public Color ObjectTypeHighlightColor { get; set; }

		public System.Windows.Media.SolidColorBrush InfoStatusColor { get; set; }

		public bool IsSyncing { get; set; }		

		/// <summary>
		/// Transparent (alpha 0) when this item's parent is the selected folder, or, with no
		/// explicit selection, the first implicit one. Otherwise a grey overlay at alpha 150. A new
		/// brush is created on every read.
		/// </summary>
		public System.Windows.Media.SolidColorBrush FolderColor
		{
			get
			{
				ContentBrowserViewModel viewModel = ContentBrowser.Instance.ViewModel;
				if ((viewModel.SelectedFolders.Count > 0 && viewModel.SelectedFolder == this.Parent)
					|| (viewModel.SelectedFolders.Count <= 0 && viewModel.ImplicitSelectedFolders.Count > 0 && viewModel.ImplicitSelectedFolders[0] == this.Parent))
				{
					return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 45, 45, 45));
				}
				else
				{
					return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(150, 45, 45, 45));
				}
			}
		}

		/// <summary>
		/// Same selection test as FolderColor, with a black overlay at alpha 80 in the unselected
		/// case.
		/// </summary>
		public System.Windows.Media.SolidColorBrush FolderBackColor
		{
			get
			{
				ContentBrowserViewModel viewModel = ContentBrowser.Instance.ViewModel;
                if ((viewModel.SelectedFolders.Count > 0 && viewModel.SelectedFolder == this.Parent)
					|| (viewModel.SelectedFolders.Count <= 0 && viewModel.ImplicitSelectedFolders.Count > 0 && viewModel.ImplicitSelectedFolders[0] == this.Parent))
				{
					return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 45, 45, 45));
				}
				else
				{
					return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 0, 0, 0));
				}
			}
		}

		public enum VisualStateType { Default, DeselectedInteractively, Selected, SelectedInteractively }
		public VisualStateType VisualState { get; set; }

		public string ThumbnailDescription { get; private set; }

		/// <summary>
		/// Notifies this item that its texture was loaded.
		/// </summary>
		/// <param name="texturePath">Path of the loaded texture.</param>
		/// <param name="textureFound">Status of the load.</param>
		/// <returns>Always returns 'True'.</returns>
		private bool NotifyTextureLoaded(string texturePath, bool textureFound)
		{
			// Runs on the UI thread through the dispatcher. The guard drops a second notification
			// that arrives while one is already being handled.
			if (m_LoadingTexture)
				return true;

			BitmapSource source = null;

			m_LoadingTexture = true;
			if (!String.IsNullOrEmpty(texturePath))
			{
				source = EditorBackend.GetImageResult(texturePath);
			}

			// A preview counts as not found when the loader reported failure or when no image
			// could be fetched from the cache.
			PreviewNotFound = !textureFound;
			string description = AbsolutePath + "\n";
			if (source == null || PreviewNotFound)
			{
				PreviewNotFound = true;
				description += "Preview/thumbnail not found";
			}
			else
			{
				description += "Resource Type : " + ResourceTypeID + "\nSize : " + source.Width + " x " + source.Height + "\nLoaded = " + IsLoaded;
			}
			ThumbnailDescription = description;
			TextureSource = source;
			OnPropertyChanged("TextureSource");
			OnPropertyChanged("ThumbnailDescription");

			// Lets an owner react after the texture and description have both been updated.
			if (UpdateThumbnailNotifier != null)
			{
				UpdateThumbnailNotifier(this);
			}

			m_LoadingTexture = false;

			return true;
		}

		/// <summary>
		/// Runs on a thread-pool thread. It loads the requested image into the native cache or,
		/// failing that, caches the not-found placeholder. The result is then queued to the UI
		/// thread, since the dependency property and PropertyChanged must be updated there.
		/// </summary>
		private void _ProcessResource(object stateInfo)
		{
			ImageLoadQueryDesc thumbnailQuery = (ImageLoadQueryDesc)stateInfo;

			string loadedPath = null;
			bool loadedFound = false;
			// THE RESOURCE IS ACTUALLY GRAPHIC RESOURCE SUPPORTED
			if (!String.IsNullOrEmpty(thumbnailQuery.Path) && EditorBackend.LoadAndCacheNativeImageFromPath(thumbnailQuery))
			{
				loadedPath = thumbnailQuery.Path;
				loadedFound = true;
			}
			// THE RESOURCE IS A NON-GRAPHIC RESOURCE AND WE SHOULD SHOW NOT FOUND
			else
			{
				loadedPath = "Textures/PreviewNotfound.png";
				loadedFound = false;

				// Caching the placeholder lets NotifyTextureLoaded fetch it by the same path. If
				// an image comes back, TextureSource holds it and IsInCache becomes true, which
				// stops further reload requests.
				EditorBackend.LoadAndCacheNativeImageFromPath(new ImageLoadQueryDesc("Textures/PreviewNotfound.png", true));
			}

			DispatcherHelper.UIThread.GetDispatcher().BeginInvoke(new Func<string, bool, bool>(NotifyTextureLoaded), loadedPath, loadedFound);
		}


		public void StartLoadingTexture(ImageLoadQueryDesc query)
		{
			// Each call queues a separate load; repeated calls before a result arrives are not
			// merged.
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(_ProcessResource), query);
		}

		private void _LaunchReload(bool forceReload)
		{
			// Textures load their own file, and other files load their thumbnail. Since
			// ThumbnailPath is non-empty whenever VirtualPath is, the null-path branch runs only
			// for items without a virtual path.
			if (!IsDirectory)
			{
				ThumbnailDescription = VirtualPath + "\nLoading...";
				OnPropertyChanged("ThumbnailDescription");

				// IS A GRAPHIC RESOURCE
				if (ResourceTypeID == EResourceType.Texture)
				{
					StartLoadingTexture(new ImageLoadQueryDesc(VirtualPath, false, forceReload));
				}
				// IS AN ATTACHED THUMBNAIL FROM A 3d scene
				else if (!String.IsNullOrEmpty(ThumbnailPath))
				{
					StartLoadingTexture(new ImageLoadQueryDesc(ThumbnailPath, false, forceReload));
				}
				// IS NOT A GRAPHIC RESOURCE
				else
				{
					StartLoadingTexture(new ImageLoadQueryDesc(null, false, forceReload));
				}
			}
		}        

		// ONLY A PREVIEW FOR ITS DURATION
		public bool IsInCache 
		{
			get
			{
				// True once any texture has been stored, the placeholder included, so getters stop
				// re-queueing loads.
				return GetValue(TextureSourceProperty) != null;
			}
		}     

		public void UnloadThumbnail()
		{
			// Clearing the texture makes the next TextureSource or PreviewVisibility read start a
			// new load.
			TextureSource = null;
		}

		public bool ForceReloadThumbnail()
		{
			// Passes forceReload into the query, and loads even when a texture is already cached.
			_LaunchReload(true);
			return true;
		}

		public bool ReloadThumbnailIFN(bool forced)
		{
			// Loads only when forced or when nothing is cached. The result is true whether or not
			// a load was started.
			if (forced || !IsInCache)
			{
				_LaunchReload(forced);
			}

			return true;
		}

		#endregion texture
	}
}
