/*
 * Keeps one shared view-model for the content browser, holding the registered content items, the
 * current selection and the filtered folder, flat-folder and thumbnail collections that the views
 * bind to. Filter changes are queued by QueryFilterChanged, which bumps a counter and resets the
 * updatable module. FilterContentListIFN later consumes that counter: it rebuilds the filtered
 * folder tree from the filter text and resource-type selection, flattens the expanded folders into
 * a list, restores the folder selection by key and pushes the chosen folder's items into the
 * thumbnail and details views. The class also creates folders and assets from templates through
 * name dialogs, launches the import dialogs, and keeps a registry of named routed commands.
 */
using HHTools.Resources;
using HHTools.Utils;
using HHTools.Editors;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace HHTools
{

    public class ContentBrowserViewModel : DependencyObject, INotifyPropertyChanged
    {
        public bool EventLocked = false;

        /// <summary>
        /// The empty delegate means PropertyChanged is never null, so OnPropertyChanged can raise
        /// it without a null check even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        static ContentBrowserViewModel _ViewModel = null;

        /// <summary>
        /// Shared instance, created lazily on first access; the command handlers below go through
        /// it rather than through this.
        /// </summary>
        public static ContentBrowserViewModel ViewModel
        {
            get
            {
                if (_ViewModel == null)
                {
                    _ViewModel = new ContentBrowserViewModel();
                }
                return _ViewModel;
            }
        }

        public List<ContentBrowserItem> DraggedNodes = new List<ContentBrowserItem>();
        public ContentBrowserItemCollection ContentItems;
        /// <summary>
        /// Reentry counter: FilterContentListIFN returns at once while this is above zero, and it
        /// raises the counter itself for the span of its own rebuild.
        /// </summary>
        public int SyncContentBrowserItems;
        ContentBrowserUpdatableModule UpdatableModule;
        public bool IsTreeMode;

        public static DependencyProperty FilteredContentItemsProperty = DependencyProperty.Register("FilteredContentItems", typeof(SortableObservableCollection<ContentBrowserItem>), typeof(ContentBrowserViewModel));

        public SortableObservableCollection<ContentBrowserItem> FilteredContentItems
        {
            get { return (SortableObservableCollection<ContentBrowserItem>)GetValue(FilteredContentItemsProperty); }
            set { SetValue(FilteredContentItemsProperty, value); }
        }

        public static DependencyProperty FilteredContentFoldersFlatProperty = DependencyProperty.Register("FilteredContentFoldersFlat", typeof(SortableObservableCollection<ContentBrowserItem>), typeof(ContentBrowserViewModel));

        public SortableObservableCollection<ContentBrowserItem> FilteredContentFoldersFlat
        {
            get { return (SortableObservableCollection<ContentBrowserItem>)GetValue(FilteredContentFoldersFlatProperty); }
            set { SetValue(FilteredContentFoldersFlatProperty, value); }
        }

        public static DependencyProperty FilteredContentFoldersProperty = DependencyProperty.Register("FilteredContentFolders", typeof(SortableObservableCollection<ContentBrowserItem>), typeof(ContentBrowserViewModel));

        public SortableObservableCollection<ContentBrowserItem> FilteredContentFolders
        {
            get { return (SortableObservableCollection<ContentBrowserItem>)GetValue(FilteredContentFoldersProperty); }
            set { SetValue(FilteredContentFoldersProperty, value); }
        }

        public static DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(int), typeof(ContentBrowserViewModel));

        public int Zoom
        {
            get { return (int)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public ProjectLocalSettings ProjectLocalSettings
        {
            get { return Editor.m_ProjectSettings; }
        }

        public static DependencyProperty AssetTemplatesProperty = DependencyProperty.Register("AssetTemplates", typeof(List<ResourceTemplate>), typeof(ContentBrowserViewModel));

        public List<ResourceTemplate> AssetTemplates
        {
            get { return (List<ResourceTemplate>)GetValue(AssetTemplatesProperty); }
            set { SetValue(AssetTemplatesProperty, value); }
        }

        public static DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(ContentBrowserItemCollection), typeof(ContentBrowserViewModel));

        public ContentBrowserItemCollection SelectedItems
        {
            get { return (ContentBrowserItemCollection)GetValue(SelectedItemsProperty); }
            // SelectedItem is derived from this collection, so replacing the collection also
            // raises a change for SelectedItem.
            set
            {
                SetValue(SelectedItemsProperty, value);
                OnPropertyChanged("SelectedItem");
            }
        }

        public ContentBrowserItemCollection ImplicitSelectedFolders
        {
            get { return m_ImplicitSelectedFolders; }
            set { m_ImplicitSelectedFolders = value; }
        }
        public ContentBrowserItemCollection SelectedFolders
        {
            get { return m_SelectedFolders; }
            set { m_SelectedFolders = value; }
        }

        /// <summary>
        /// Explicit folder selection wins; the first implicitly selected folder is the fallback,
        /// and null means neither list has an entry.
        /// </summary>
        public ContentBrowserItem SelectedFolder
        {
            get
            {
                if (SelectedFolders.Count > 0)
                    return SelectedFolders[0];
                else if (ImplicitSelectedFolders.Count > 0)
                    return ImplicitSelectedFolders[0];
                return null;
            }
        }

        public ContentBrowserItem SelectedItem
        {
            get
            {

                if (SelectedItems.Count > 0)
                {
                    return SelectedItems[0];
                }
                return null;
            }
        }

        public List<CategoryInfo> ResourceInfosCategories
        {
            get { return AbstractResourceType.GlobalResourceInfosCategories; }
        }

        public DelegateCommand NewFolderCommad { get; set; }
        public DelegateCommand ImportResourcesPackCommand { get; set; }
        public DelegateCommand ImportHistoryCommand { get; set; }
        public DelegateCommand ImportFBXCommand { get; set; }
        public DelegateCommand ImportSimulationCommand { get; set; }
        public DelegateCommand ProcessInfosCommand { get; set; }

        ContentBrowserItemCollection m_ImplicitSelectedFolders = new ContentBrowserItemCollection();
        ContentBrowserItemCollection m_SelectedFolders = new ContentBrowserItemCollection();

        /// <summary>
        /// Pending-filter counter. It starts at 1, so the first FilterContentListIFN call performs
        /// a rebuild; zero means there is nothing to do.
        /// </summary>
        public int FilterChangedQuery = 1;

        /// <summary>
        /// Every command is wired to its handler here, and the collections bound by the views are
        /// created empty so that no binding starts from a null collection.
        /// </summary>
        public ContentBrowserViewModel()
        {
            NewFolderCommad = new DelegateCommand(OnNewFolderCommad);
            ImportFBXCommand = new DelegateCommand(OnImportFBX);
            ImportSimulationCommand = new DelegateCommand(OnImportSimulation);
            ImportResourcesPackCommand = new DelegateCommand(OnImportPackage);
            ImportHistoryCommand = new DelegateCommand(OnImportHistory);
            ProcessInfosCommand = new DelegateCommand(OnProcessInfos);
            ContentItems = new ContentBrowserItemCollection();
            FilteredContentItems = new SortableObservableCollection<ContentBrowserItem>(new System.Collections.ObjectModel.ObservableCollection<ContentBrowserItem>());
            SelectedItems = new ContentBrowserItemCollection();
            AssetTemplates = new List<ResourceTemplate>();
            UpdatableModule = new ContentBrowserUpdatableModule();
        }

        /// <summary>
        /// Only raises the change notification; ResourceInfosCategories reads the global category
        /// list on every get.
        /// </summary>
        public void FillResourceCategories()
        {
            OnPropertyChanged("ResourceInfosCategories");
        }

        void RefreshInfos()
        {
            // Produces text such as "FilteredResources : 12 / 40", where 12 is the thumbnail list
            // count and 40 the number of registered entries.
            ResourcesInfos = "FilteredResources : " + FilteredContentItems.Count + " / " + ContentItems.m_RegisteredEntries.Count;
            OnPropertyChanged("ResourcesInfos");
        }

        public string ResourcesInfos { get; set; }

        /// <summary>
        /// Rebuilds the registry, then only queues a filter pass; the filtered views change when
        /// FilterContentListIFN next runs.
        /// </summary>
        public void OnRebuildRegistry()
        {
            ViewModel.ContentItems.ClearAndRebuildRegistry();
            ViewModel.QueryFilterChanged();
            RefreshInfos();
        }

        void OnNewFolderCommad()
        {
            // Does nothing when no folder is selected, explicitly or implicitly.
            if (ViewModel.SelectedFolder != null)
            {
                ViewModel.OnNewFolder(ViewModel.SelectedFolder.AbsolutePath);
            }
        }

        public void OnNewFolder(string folderPath)
        {
            // Normalises to backslashes with a single trailing separator; for example "C:/a"
            // becomes "C:/a/" and then "C:\a\". The double-backslash collapse is run twice so that
            // runs left by the first pass are also reduced.
            string initialPath = (folderPath + "/").Replace('/', '\\').Replace("\\\\", "\\").Replace("\\\\", "\\");
            // Proposes a free name derived from "Folder_0", computed by the file utility, as the
            // dialog's default.
            string defaultName = FileUtils.FindNextValidFileNameIncrement(initialPath + "Folder_0", true);

            HHTools.Controls.NewNameDialog w = new HHTools.Controls.NewNameDialog("New Folder");
            w.NewName = defaultName;
            w.InfoText = "In : " + folderPath.Replace('\\', '/');
            w.ShowDialog();
            if (w.IsCanceled)
                return;

            // The typed name is appended to the normalised parent path; if a directory with that
            // name already exists, the method returns without creating anything or telling the
            // user.
            string newFolderPath = initialPath + w.NewName;
            if (!Directory.Exists(newFolderPath))
            {
                Directory.CreateDirectory(newFolderPath);
            }

        }

        /// <summary>
        /// Copy callback used for the main asset file and for its attached meta files. It creates
        /// the destination directory if needed, copies with the two-argument File.Copy, which does
        /// not overwrite, and then resets the attributes to Normal so the copy is writable. Every
        /// exception is swallowed, so the caller gets no sign of failure from this call.
        /// </summary>
        static void CloneAndClearROFlag(string src, string dst, bool ov)
        {
            try
            {
                string dir = Path.GetDirectoryName(dst);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                System.IO.File.Copy(src, dst);
                System.IO.File.SetAttributes(dst, FileAttributes.Normal);
            }
            catch
            {

            }
        }

        public void OnCreateAsset(ResourceTemplate rTemplate, string folderPath)
        {
            string srcPath = rTemplate.AbsoluteFilePath;
            string ext = rTemplate.Extension;
            EResourceType resType = AbstractResourceType.GetResourceTypeIDFromExtension(ext);
            string assetName = rTemplate.Name;
            string finalPath = "";
            bool open = false;

            // A null, empty or missing target folder ends the method silently, before any dialog
            // appears.
            if (String.IsNullOrEmpty(folderPath))
            {
                return;
            }

            if (!Directory.Exists(folderPath))
            {
                return;
            }

            // The name dialog repeats until the user picks a path that does not exist yet, or
            // confirms overwriting an existing one. Cancelling the dialog, or a resource type with
            // no editor manager, leaves the method with nothing created.
            do
            {
                AbstractEditorManager handler = AbstractEditorManager.GetEditorManagerFromResourceType(resType);
                if (handler == null)
                    return;

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                string initialPath = (folderPath + "/").Replace('/', '\\').Replace("\\\\", "\\").Replace("\\\\", "\\");
                // The default name is built from the template name, an underscore and the
                // extension; the file utility makes it unique within the folder.
                string defaultName = FileUtils.FindNextValidFileNameIncrement(initialPath + rTemplate.Name + "_" + ext, false);

                HHTools.Controls.NewNameDialog w = new HHTools.Controls.NewNameDialog("Create new Asset", true);
                w.NewName = defaultName;
                w.InfoText = "In : " + folderPath.Replace('\\', '/');
                w.ShowDialog();
                if (w.IsCanceled)
                    return;

                open = w.ShouldOpen;
                assetName = w.NewName;
                // The dialog name is taken without its extension, and the template's extension is
                // appended here to form the target file.
                finalPath = initialPath + assetName + ext;

            }
            while (System.IO.File.Exists(finalPath) && MessageBox.Show("Are you sure you want to overwrite :\n" + finalPath, "Info", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes);

            try
            {
                // Attached meta files are copied first, through the same callback. The main file
                // is copied only if that step reports success, and any failure is shown in a
                // message box rather than thrown.
                if (!ContentBrowserItem.ProcessAttachedMetaFiles(CloneAndClearROFlag, srcPath, finalPath))
                {
                    MessageBox.Show("Can't create asset file : " + finalPath, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    try
                    {
                        CloneAndClearROFlag(srcPath, finalPath, false);
                    }
                    catch
                    {
                        MessageBox.Show("Can't create asset file : " + finalPath, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Can't create new asset file : " + finalPath, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // The open request is honoured even if the copy above failed. The file is opened only
            // when the physical path maps to a virtual path, and the open is queued on the UI
            // dispatcher rather than run inline.
            if (open)
            {
                string virtualPath = EditorBackend.PhysicalToVirtual(finalPath);
                if (!string.IsNullOrEmpty(virtualPath))
                    DispatcherHelper.UIThread.GetDispatcher().BeginInvoke(new Action<string>(ContentBrowser.Instance.OpenResourceFile), virtualPath);
            }
        }

        public void OnProcessInfos()
        {
            // Starts resource-info processing for every file under the selected folder's flattened
            // item list, which holds files only; nothing happens without a selected folder or
            // list.
            ContentBrowserItem folder = this.SelectedFolder;
            if (folder != null && folder.FlattenFilteredItemsWithoutFolder != null)
            {
                foreach (ContentBrowserItem item in folder.FlattenFilteredItemsWithoutFolder)
                {
                    item.StartProcessResourcesInfos();
                }
            }
        }
        public void OnImportFBX()
        {
            VistaOpenFileDialog dlg = new VistaOpenFileDialog
            {
                Filter = "Autodesk FBX | *.fbx"
            };
            // The dialog returns a nullable bool; the cast to bool assumes it always yields a
            // value.
            if ((bool)dlg.ShowDialog())
            {
                Editor.ImportFBX(dlg.FileName);
            }
        }

        public void OnImportSimulation()
        {
            // The importer is given the directory that contains the project file, not the project
            // file path itself.
            string projPath = Path.GetDirectoryName(Editor.m_ProjectSettings.ProjectPath);
            ImportHoudiniSim sim = new ImportHoudiniSim(projPath);
            sim.Browse();
        }

        public void OnImportHistory()
        {
            VistaOpenFileDialog dlg = new VistaOpenFileDialog
            {
                Filter = "PopcornFX Package | *.pkah"
            };
            if ((bool)dlg.ShowDialog())
            {
                Editor.ImportHistory(dlg.FileName);
            }
        }

        public void OnImportPackage()
        {
            VistaOpenFileDialog dlg = new VistaOpenFileDialog
            {
                Filter = "PopcornFX Package | *.pkkg"
            };
            if ((bool)dlg.ShowDialog())
            {
                Package.Import(Editor.m_ProjectSettings, dlg.FileName);
            }
        }

        private EResourcePathType ResourceTypeFilter
        {
            get;
            set;
        }

        /// <summary>
        /// Decides whether an item passes the resource-type filter. Directories always pass, and so
        /// does everything when all types or no types are ticked. A texture whose name still has an
        /// inner extension is rejected; for "x/b.c.png", removing ".png" leaves "b.c", whose
        /// extension ".c" is not empty. Anything else passes only if its resource type is selected.
        /// </summary>
        static bool CheckResourceType(ContentBrowserItem it)
        {
            if (it.IsDirectory || ContentBrowser.Instance.ViewModel.IsResourceTypeCheckAll)
                return true;

            if (it.ResourceTypeID == EResourceType.Texture && !String.IsNullOrEmpty(Path.GetExtension(Path.GetFileNameWithoutExtension(it.AbsolutePath))))
                return false;

            if (ContentBrowser.Instance.ViewModel.IsResourceTypeCheckAll || (it.ResourceType != null && it.ResourceType.Selected))
                return true;
            return false;
        }

        /// <summary>
        /// Depth-first: a file counts at once; a directory counts if any of its FilteredItems
        /// contains a file. It reads FilteredItems, so it must run after those lists have been
        /// filled.
        /// </summary>
        static bool ContainsFile(ContentBrowserItem it)
        {
            if (!it.IsDirectory)
                return true;
            else
            {
                foreach (ContentBrowserItem subIt in it.FilteredItems)
                {
                    if (ContainsFile(subIt))
                        return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Prunes each directory's FilteredItems down to children that reach a file. It replaces
        /// the collection before recursing, so the recursion walks the pruned list only.
        /// </summary>
        static void RemoveEmptyFolders(ContentBrowserItem it)
        {
            if (it.FilteredItems != null)
            {
                List<ContentBrowserItem> toAdd = new List<ContentBrowserItem>();
                foreach (ContentBrowserItem subIt in it.FilteredItems)
                {
                    if (ContainsFile(subIt))
                        toAdd.Add(subIt);
                }
                it.FilteredItems = new SortableObservableCollection<ContentBrowserItem>(toAdd);
                foreach (ContentBrowserItem subIt in it.FilteredItems)
                {
                    RemoveEmptyFolders(subIt);
                }
            }
        }

        /// <summary>
        /// Top-level version of the pruning: keeps only the root entries that reach a file and
        /// prunes below each kept one. The result is a new collection; the input is not changed.
        /// </summary>
        static public SortableObservableCollection<ContentBrowserItem> RemoveEmptyFolders_List(SortableObservableCollection<ContentBrowserItem> lstItems)
        {
            SortableObservableCollection<ContentBrowserItem> finalLst = new SortableObservableCollection<ContentBrowserItem>(new System.Collections.ObjectModel.ObservableCollection<ContentBrowserItem>());
            foreach (ContentBrowserItem lstIt in lstItems)
            {
                if (ContainsFile(lstIt))
                {
                    finalLst.Add(lstIt);
                    RemoveEmptyFolders(lstIt);
                }
            }
            return finalLst;
        }

        /// <summary>
        /// Walks the full Items tree depth-first and appends only files that match the lower-cased
        /// regex and the type filter, so the output is flat and contains no directories.
        /// </summary>
        void AddFilteredContent(ContentBrowserItem parent, System.Text.RegularExpressions.Regex r, ref SortableObservableCollection<ContentBrowserItem> lstItems)
        {
            if (parent.IsDirectory)
            {
                foreach (ContentBrowserItem subIt in parent.Items)
                {
                    AddFilteredContent(subIt, r, ref lstItems);
                }
            }
            else
            {
                if (r == null || r.IsMatch(parent.NameRes.ToLower()))
                {
                    if (CheckResourceType(parent))
                    {
                        lstItems.Add(parent);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one level of the filtered tree. Entries are de-duplicated with the DistinctFPath
        /// comparer, then kept if they pass the type check and, when a regex is given, if their
        /// lower-cased NameRes matches. Directories skip the name test so that deeper matches stay
        /// reachable. Each kept directory then gets a new FilteredItems list filled by recursing
        /// into its Items. PLINQ does not keep source order here; the callers sort the result
        /// afterwards.
        /// </summary>
        static public void AddFilteredContentByTypeAndByFilter(List<ContentBrowserItem> src, ref SortableObservableCollection<ContentBrowserItem> lstItems, System.Text.RegularExpressions.Regex r)
        {
            if (r == null)
            {
                foreach (ContentBrowserItem c in src.AsParallel().Distinct(new DistinctFPath()).Where(c => CheckResourceType(c)).ToList<ContentBrowserItem>())
                {
                    lstItems.Add(c);
                }
            }
            else
            {
                foreach (ContentBrowserItem c in src.AsParallel().Distinct(new DistinctFPath()).Where(c => ((r == null || r.IsMatch(c.NameRes.ToLower()) || (c.IsDirectory))) && CheckResourceType(c)).ToList<ContentBrowserItem>())
                {
                    lstItems.Add(c);
                }
            }
            foreach (ContentBrowserItem subIt in lstItems)
            {
                if (subIt.IsDirectory)
                {
                    SortableObservableCollection<ContentBrowserItem> lstIt = new SortableObservableCollection<ContentBrowserItem>(new System.Collections.ObjectModel.ObservableCollection<ContentBrowserItem>());
                    AddFilteredContentByTypeAndByFilter(subIt.Items, ref lstIt, r);
                    subIt.FilteredItems = lstIt;
                }
            }
        }

        public void ForceFilteredContentFolders()
        {
            _FilteredContentFolders();
        }

        /// <summary>
        /// Negative values are first raised to zero, so after this call the counter is always at
        /// least 1 and the next FilterContentListIFN will rebuild.
        /// </summary>
        public void QueryFilterChanged()
        {
            if (FilterChangedQuery < 0)
            {
                FilterChangedQuery = 0;
            }
            FilterChangedQuery++;
            UpdatableModule.Reset();
        }

        private string _summary;

        public string Summary
        {
            get
            {
                return _summary;
            }
            private set
            {
                _summary = value; OnPropertyChanged("Summary");
            }
        }

        public bool SaveOnBake
        {
            get
            {
                if (ProjectLocalSettings != null)
                    return ProjectLocalSettings.SaveOnBake;
                return false;
            }
            set
            {
                if (ProjectLocalSettings != null)
                {
                    ProjectLocalSettings.SaveOnBake = value;
                }
            }
        }

        public bool ShowPackDependencies
        {
            get
            {
                if (ProjectLocalSettings != null)
                    return ProjectLocalSettings.ShowPackDependencies;
                return false;
            }
            set
            {
                // Changing this rebuilds the registry at once, and only when project settings
                // exist.
                if (ProjectLocalSettings != null)
                {
                    ProjectLocalSettings.ShowPackDependencies = value;
                    OnRebuildRegistry();
                }
            }
        }

        /// <summary>
        /// True when every resource type is selected or none is, so an empty selection acts as
        /// "show all". The setter selects or clears every type, raises Selected on each one, and
        /// queues a filter pass.
        /// </summary>
        public bool IsResourceTypeCheckAll
        {
            get
            {
                if (ProjectLocalSettings != null)
                {
                    if (ProjectLocalSettings.GlobalSettings.ResourcesTypes.TrueForAll(c => c.Selected) || ProjectLocalSettings.GlobalSettings.ResourcesTypes.TrueForAll(c => !c.Selected))
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                if (ProjectLocalSettings != null)
                {
                    foreach (AbstractResourceType t in ProjectLocalSettings.GlobalSettings.ResourcesTypes)
                    {
                        t.Selected = value;
                        t.OnPropertyChanged("Selected");
                    }
                    QueryFilterChanged();
                }
            }
        }

        void UpdateSummary()
        {
            // Produces text such as "3 names are selected.".
            Summary = string.Format(("{0} names are selected."), SelectedItems.Count);
        }

        public static readonly DependencyProperty LastLogMessageProperty =
            DependencyProperty.Register("LastLogMessage", typeof(string), typeof(ContentBrowserViewModel),
            new UIPropertyMetadata());

        public string LastLogMessage
        {
            get { return (string)GetValue(LastLogMessageProperty); }
            set { SetValue(LastLogMessageProperty, value); }
        }

        public static readonly DependencyProperty LastLogColorProperty =
            DependencyProperty.Register("LastLogColor", typeof(System.Windows.Media.SolidColorBrush), typeof(ContentBrowserViewModel),
            new UIPropertyMetadata());

        public System.Windows.Media.SolidColorBrush LastLogColor
        {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(LastLogColorProperty); }
            set { SetValue(LastLogColorProperty, value); }
        }

        Dictionary<string, Editors.HHCommand> m_RegisteredCommands = new Dictionary<string, Editors.HHCommand>();

        public Dictionary<string, Editors.HHCommand> RegisteredCommands
        {
            get { return m_RegisteredCommands; }
        }

        /// <summary>
        /// Reports every registered command as executable at all times.
        /// </summary>
        public void OnCanExecuteCommand(object o, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Creates the command the first time a name is seen, owned by DockableEditor. Each call
        /// then attaches the executed handler, if given, and another CanExecute handler to that
        /// shared binding, and adds the binding to the element. Calling it twice for one name
        /// therefore attaches the handlers twice.
        /// </summary>
        public void RegisterCommand(string commandName, FrameworkElement f, System.Windows.Input.ExecutedRoutedEventHandler h)
        {
            Editors.HHCommand cmd = FindCommandIFP(commandName);
            if (cmd == null)
            {
                m_RegisteredCommands.Add(commandName, new Editors.HHCommand(commandName, typeof(Editors.DockableEditor)));
                cmd = FindCommandIFP(commandName);
            }
            if (cmd != null)
            {
                if (h != null)
                    cmd.CommandBinding.Executed += h;
                cmd.CommandBinding.CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(OnCanExecuteCommand);
                f.CommandBindings.Add(cmd.CommandBinding);
            }
        }

        public Editors.HHCommand FindCommandIFP(string commandName)
        {
            if (m_RegisteredCommands.ContainsKey(commandName))
                return m_RegisteredCommands[commandName];
            return null;
        }

        /// <summary>
        /// Inserts the parent's filtered children into the flat list right after the parent,
        /// keeping their order: child i goes to parent index + i + 1. The parent's index is looked
        /// up again on each step. Children are inserted first, and then expanded subfolders with
        /// children are recursed into, so each subtree lands directly below its own folder. A
        /// parent that is not in the list, or has no filtered items, changes nothing.
        /// </summary>
        void RebuildFlatFolder(ContentBrowserItem parent, ref SortableObservableCollection<ContentBrowserItem> allKeys)
        {
            int startIndex = allKeys.IndexOf(parent);
            if (startIndex < 0 || parent.FilteredItems == null)
                return;
            for (int i = 0; i < parent.FilteredItems.Count; ++i)
            {
                startIndex = allKeys.IndexOf(parent);
                if (startIndex >= 0)
                {
                    ContentBrowserItem item = parent.FilteredItems[i];
                    allKeys.Insert(startIndex + i + 1, item);
                }
            }
            for (int i = 0; i < parent.FilteredItems.Count; ++i)
            {
                ContentBrowserItem item = parent.FilteredItems[i];
                if (item.IsDirectory)
                    if (item.IsExpanded && item.FilteredItems != null && item.FilteredItems.Count > 0)
                        RebuildFlatFolder(item, ref allKeys);
            }
        }

        /// <summary>
        /// Works in place on the current flat list and then assigns it back to the dependency
        /// property.
        /// </summary>
        public void ExpandContentBrowserItem(ContentBrowserItem parent)
        {
            SortableObservableCollection<ContentBrowserItem> allKeys = this.FilteredContentFoldersFlat;
            RebuildFlatFolder(parent, ref allKeys);
            this.FilteredContentFoldersFlat = allKeys;
        }

        public void CollapseContentBrowserItem(ContentBrowserItem parent)
        {
            SortableObservableCollection<ContentBrowserItem> allKeys = this.FilteredContentFoldersFlat;
            CollapseContentBrowserItem(parent, ref allKeys);
            this.FilteredContentFoldersFlat = allKeys;
        }

        /// <summary>
        /// Collapses expanded descendants first. It then removes every entry after the parent whose
        /// Level is deeper than the parent's, stopping at the first entry at the same or a
        /// shallower level, which is where the next sibling starts.
        /// </summary>
        void CollapseContentBrowserItem(ContentBrowserItem parent, ref SortableObservableCollection<ContentBrowserItem> allKeys)
        {
            if (parent.FilteredItems != null && parent.IsExpanded)
            {
                foreach (ContentBrowserItem f in parent.FilteredItems)
                {
                    CollapseContentBrowserItem(f, ref allKeys);
                }
            }
            int fidx = allKeys.IndexOf(parent) + 1;
            while (fidx < allKeys.Count && allKeys[fidx].Level > parent.Level)
            {
                allKeys.RemoveAt(fidx);
            }
        }

        /// <summary>
        /// Starts from a copy of the top-level filtered folders and expands each one that is marked
        /// expanded, so the flat list shows what the tree view has open.
        /// </summary>
        void RebuildFlatFolder()
        {
            SortableObservableCollection<ContentBrowserItem> allKeys = new SortableObservableCollection<ContentBrowserItem>(FilteredContentFolders);
            foreach (ContentBrowserItem folderItem in FilteredContentFolders)
            {
                if (folderItem.IsExpanded)
                    RebuildFlatFolder(folderItem, ref allKeys);
            }
            FilteredContentFoldersFlat = allKeys;
        }

        /// <summary>
        /// Rebuilds FilteredContentFolders and the flat list from ContentItems. Tree selection is
        /// cleared first and SelectedItems are marked selected again at the end, since the rebuilt
        /// collections replace the bound ones. It reads ProjectLocalSettings, so project settings
        /// must already be loaded.
        /// </summary>
        void _FilteredContentFolders()
        {
            List<ContentBrowserItem> lstSelectedItems = new List<ContentBrowserItem>();
            foreach (ContentBrowserItem it in SelectedItems)
            {
                lstSelectedItems.Add(it);
            }
            ContentBrowser.Instance.m_DockTreeview._Treeview._Treeview.UnselectAll();
            using (Scope s = new Scope())
            {
                if (ContentItems != null)
                {
                    System.Text.RegularExpressions.Regex r = null;
                    if (ProjectLocalSettings.IsFiltered && !String.IsNullOrEmpty(ProjectLocalSettings.FilterText))
                    {
                        try
                        {
                            // Turns the filter text into a lower-case pattern in which "*" and
                            // spaces become ".*"; for example "fx fire" becomes "fx.*fire". Text
                            // that is not a valid regex leaves r null, so no name filtering is
                            // applied.
                            r = new System.Text.RegularExpressions.Regex(ProjectLocalSettings.FilterText.ToLower().Replace("*", ".*").Replace(" ", ".*"));
                        }
                        catch
                        {
                        }
                    }
                    SortableObservableCollection<ContentBrowserItem> lstItems = new SortableObservableCollection<ContentBrowserItem>(new System.Collections.ObjectModel.ObservableCollection<ContentBrowserItem>());
                    {
                        if (r != null)
                        {
                            AddFilteredContentByTypeAndByFilter(ContentItems, ref lstItems, r);
                            // Empty folders are pruned only when a name filter is active. Without
                            // one, every folder is kept, because directories pass the type check
                            // unconditionally.
                            lstItems = RemoveEmptyFolders_List(lstItems);
                            lstItems.Sort<String>((ContentBrowserItem x) => { return x.FileName + x.Extension; }, ListSortDirection.Ascending);
                            // After the name sort, the descending sort on IsDirectory puts folders
                            // (true) ahead of files. Each top-level item then sorts its own
                            // children.
                            lstItems.Sort<bool>((ContentBrowserItem x) => { return x.IsDirectory; }, ListSortDirection.Descending);
                            foreach (ContentBrowserItem subIt in lstItems)
                            {
                                subIt.Sort();
                            }
                        }
                        else
                        {
                            AddFilteredContentByTypeAndByFilter(ContentItems, ref lstItems, null);
                            lstItems.Sort<String>((ContentBrowserItem x) => { return x.FileName + x.Extension; }, ListSortDirection.Ascending);
                            lstItems.Sort<bool>((ContentBrowserItem x) => { return x.IsDirectory; }, ListSortDirection.Descending);
                            foreach (ContentBrowserItem subIt in lstItems)
                            {
                                subIt.Sort();
                            }
                        }
                    }
                    FilteredContentFolders = lstItems;
                    RebuildFlatFolder();
                }
            }
            foreach (ContentBrowserItem it in SelectedItems)
            {
                it.IsSelected = true;
            }
        }

        public void _FilterContentListThumbs()
        {
            System.Text.RegularExpressions.Regex r = null;
            // Unlike the folder rebuild, an empty filter text still builds a regex here; the empty
            // pattern matches every name.
            if (ProjectLocalSettings.IsFiltered && ProjectLocalSettings.FilterText != null)
            {
                try
                {
                    r = new System.Text.RegularExpressions.Regex(ProjectLocalSettings.FilterText.ToLower().Replace("*", ".*").Replace(" ", ".*"));

                }
                catch
                {
                }
            }

            // Flat thumbnail list taken from all registered entries. It keeps non-directory items
            // with a known type whose type is ticked and whose pack exists and is checked, and it
            // applies the name regex when there is one. The "all or none ticked" shortcut is not
            // applied here.
            FilteredContentItems = new SortableObservableCollection<ContentBrowserItem>(
            from c in ContentItems.m_RegisteredEntries.AsParallel()
            where
            !c.Value.IsDirectory
            && c.Value.ResourceTypeID != EResourceType.None
            && c.Value.ResourceType.Selected
            && c.Value.Pack != null
            && c.Value.Pack.Checked
            && (r == null || r.IsMatch(c.Value.NameRes.ToLower()))
            select c.Value);
            FilteredContentItems.Sort<String>((ContentBrowserItem x) => { return x.FileName + x.Extension; }, ListSortDirection.Ascending);
            FilteredContentItems.Sort<bool>((ContentBrowserItem x) => { return x.IsDirectory; }, ListSortDirection.Descending);
            // Selection is restored by comparing absolute paths against SelectedItems, which costs
            // the number of filtered items times the number of selected items.
            foreach (ContentBrowserItem fit in FilteredContentItems)
            {
                fit.IsSelected = false;
                foreach (ContentBrowserItem sit in SelectedItems)
                {
                    if (sit.AbsolutePath == fit.AbsolutePath)
                    {
                        fit.IsSelected = true;
                    }
                }
                fit.OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Looks for a flat-folder entry whose FullKey equals the key. If none exists, it retries
        /// with the parent path using forward slashes, so a vanished folder falls back to its
        /// nearest visible ancestor; for example "a/b/c" is tried, then "a/b", then "a". It returns
        /// false once the path has no parent left.
        /// </summary>
        bool SelectFolder(string key)
        {
            foreach (ContentBrowserItem fit in FilteredContentFoldersFlat)
            {
                if (fit.FullKey == key)
                {
                    SelectedFolders.Add(fit);
                    return true;
                }
            }
            string p = System.IO.Path.GetDirectoryName(key);
            if (string.IsNullOrEmpty(p))
                return false;
            string upper = p.Replace('\\', '/');
            return SelectFolder(upper);
        }

        /// <summary>
        /// Runs at most one rebuild per queued filter change and does nothing while a rebuild is in
        /// progress. The current selection is remembered as keys before the rebuild because the
        /// rebuilt collections hold new entries.
        /// </summary>
        public void FilterContentListIFN()
        {
            if (SyncContentBrowserItems > 0)
                return;

            if (FilterChangedQuery == 0)
                return;
            if (FilterChangedQuery > 0)
                FilterChangedQuery = -1;
            FilterChangedQuery = 0;
            SyncContentBrowserItems++;
            List<String> currentSelection = new List<string>();
            foreach (ContentBrowserItem it in m_SelectedFolders)
            {
                currentSelection.Add(it.FullKey);
            }
            {
                // Parents of selected items count as selected folders, so the folder holding a
                // selected file stays selected after the rebuild.
                foreach (ContentBrowserItem it in this.SelectedItems)
                {
                    if (!currentSelection.Contains(it.Parent.FullKey))
                        currentSelection.Add(it.Parent.FullKey);
                }
            }

            _FilteredContentFolders();
            SelectedFolders.Clear();
            bool defaultSelection = true;
            foreach (String s in currentSelection)
            {
                if (SelectFolder(s))
                {
                    defaultSelection = false;
                }
            }
            // When no remembered key survives the rebuild, the first flat-folder entry is
            // selected; if the flat list is empty, no folder is selected at all.
            if (defaultSelection)
            {
                SelectedFolders.Clear();
                if (FilteredContentFoldersFlat.Count > 0)
                    SelectedFolders.Add(FilteredContentFoldersFlat[0]);
            }
            if (SelectedFolders != null)
            {
                foreach (ContentBrowserItem it in m_SelectedFolders)
                {
                    it.RefreshFilteredItemIFN(false);
                }
            }
            // The guard is released before the cache rebuild and the view updates below, so a
            // filter pass triggered by them is not blocked.
            RefreshInfos();
            SyncContentBrowserItems--;
            if (SelectedFolder != null)
            {
                this.SelectedFolder.RebuildFlattenFilteredItemsWithoutFolderCache();
            }
            // Both item views are pointed at the selected folder's flattened file list and
            // refreshed; without a folder they get empty collections, so they never show items
            // from the previous folder.
            if (ViewModel.SelectedFolder != null)
            {
                {
                    ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.ItemsSource = ViewModel.SelectedFolder.FlattenFilteredItemsWithoutFolder;
                    ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.Items.Refresh();
                }
                {
                    ContentBrowser.Instance.m_DockDetails._DetailsView._DetailsView.ItemsSource = ViewModel.SelectedFolder.FlattenFilteredItemsWithoutFolder;
                    ContentBrowser.Instance.m_DockDetails._DetailsView._DetailsView.Items.Refresh();
                }
                ContentBrowser.Instance.ForceSelection(ViewModel.SelectedFolder);
            }
            else
            {
                ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.ItemsSource = new SortableObservableCollection<ContentBrowserItem>(new List<ContentBrowserItem>());
                ContentBrowser.Instance.m_DockThumbnails._Thumbnails._Preview.Items.Refresh();
                ContentBrowser.Instance.m_DockDetails._DetailsView._DetailsView.ItemsSource = new SortableObservableCollection<ContentBrowserItem>(new List<ContentBrowserItem>());
                ContentBrowser.Instance.m_DockDetails._DetailsView._DetailsView.Items.Refresh();
            }
        }
    }
}
