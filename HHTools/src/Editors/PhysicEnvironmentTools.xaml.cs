/*
 * Panel that edits a base object's physics environment and backdrop, reading and writing its
 * entries through a dynamic reference. Construction lists the .hbo files under
 * Levels/PhysicsEnvironments and preselects the object's current backdrop, but only if it is in
 * the shared "Backdrops" list of the BaseEditor module config. Selection handlers write the chosen
 * paths back into "BackdropPath" and "PhysicEnvironmentFullPath". Dropping Model items from the
 * content browser adds their virtual paths to the shared list, and a remove button takes one out.
 * After each change the list is assigned back to its config entry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using HHTools.File;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for PhysicEnvironmentTools.xaml
    /// </summary>
    public partial class PhysicEnvironmentTools : DockPanel
    {
        /// <summary>
        /// Declared dynamic so the string indexer and Value are resolved at run time on whatever
        /// object was passed in.
        /// </summary>
        private dynamic NativeEditor;

        public HHBaseObject m_Container { get; set; }

        public PhysicEnvironmentTools(HHBaseObject ed)
        {
            NativeEditor = ed;

            // Physics
            {
                List<FileItem> Files = new List<FileItem> ();

                EditorBackend.PopulateFiles("Levels/PhysicsEnvironments", Files);

                // Directories are dropped first, so the name match below only ever finds files.
                Files = Files.Where (it => !it.IsDirectory).ToList ();

                m_PhysicsEnvironements = new List<FileItem>();

                foreach(FileItem Item in Files) {
                    if(Item.Extension == ".hbo") {
                        // FindLast returns the last file with the same ShortName. If two .hbo
                        // entries share a ShortName, both resolve to that one entry, and the
                        // Contains check adds it only once.
                        FileItem HboItem = Files.FindLast(c => c.ShortName == Item.ShortName);

                        if(!m_PhysicsEnvironements.Contains(HboItem)) {
                            m_PhysicsEnvironements.Add(HboItem);
                        }
                    }
                }
            }

            // Background
            {
                String Current = NativeEditor["BackdropPath"].Value;
                List<string> Backdrops = HHTools.BaseObjects.ModuleConfigManager.ModulesConfig["BaseEditor"]["Backdrops"].Value;

                // A backdrop that is not in the configured list is not preselected, and
                // m_CurrentBackdrop stays null.
                if (Backdrops.Contains (Current)) {
                    m_CurrentBackdrop = Current;
                }
            }

            InitializeComponent();

            // These auto-properties raise no change notifications, so they are filled before
            // DataContext is set. Values assigned later would not reach the bindings.
            DataContext = this;

            List<PropertyItem> Items = new List<PropertyItem> ();

            Items.Add (HBOProperties.BuildPropertyItem ("BackgroundColor", ed ["BackgroundColor"]));
        }

        public List<FileItem> m_PhysicsEnvironements { get; set; }
        public String m_CurrentBackdrop { get; set; }
        public FileItem m_CurrentSource { get; set; }

        private void OnBackdropChanged(object sender, SelectionChangedEventArgs e) {
            // Only the first newly selected item is used. A selected item that is not a string is
            // written as null.
            if (e.AddedItems.Count > 0) {
                string _o = e.AddedItems [0] as string;

                NativeEditor ["BackdropPath"].Value = _o;
            }
        }

        private void OnSourceChanged(object sender, SelectionChangedEventArgs e) {
        }

        private void OnEnvironmentChanged(object sender, SelectionChangedEventArgs e) {
            FileItem _Item = PhysicsEnvironments.SelectedItem as FileItem;

            if (_Item != null) {
                // The stored path is the folder path with "/PhysicEnvironment" appended; for
                // example, FullPath "Levels/PhysicsEnvironments/Cave" becomes
                // "Levels/PhysicsEnvironments/Cave/PhysicEnvironment".
                NativeEditor ["PhysicEnvironmentFullPath"].Value = _Item.FullPath + "/PhysicEnvironment"; 
            }
        }

        private void OnRebuild(object sender, RoutedEventArgs e) {
            FrameworkElement Check = sender as FrameworkElement;
            // The clicked element's Tag carries the FileItem. An importer settings window built
            // from it then opens without blocking this panel.
            FileItem _Item = Check.Tag as FileItem;

            ImporterConfig _Config = new ImporterConfig (_Item);
            ImporterSettings _IWindow = new ImporterSettings (_Config);

            _IWindow.Show ();
        }

        private void OnRemovePath(object sender, RoutedEventArgs e) {
            FrameworkElement Check = sender as FrameworkElement;

            List<string> _List = HHTools.BaseObjects.ModuleConfigManager.ModulesConfig ["BaseEditor"] ["Backdrops"].Value;

            // The Tag holds the backdrop path. The list is then assigned back to the config entry
            // so that entry's setter sees the change.
            _List.Remove (Check.Tag as string);

            HHTools.BaseObjects.ModuleConfigManager.ModulesConfig ["BaseEditor"] ["Backdrops"].Value = _List;
        }

        private void OnBackdropsDragOver(object sender, System.Windows.DragEventArgs e) {
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem))) {
                ContentBrowserItem _Item = (ContentBrowserItem)e.Data.GetData(typeof(ContentBrowserItem));

                List<string> _List = HHTools.BaseObjects.ModuleConfigManager.ModulesConfig ["BaseEditor"] ["Backdrops"].Value;

                // A copy is offered only for Model resources whose virtual path is not already
                // listed; every other drag shows no effect.
                if (
                    _Item.ResourceTypeID == HHTools.Resources.EResourceType.Model &&
                    !_List.Contains(_Item.VirtualPath)
                ) {
                    e.Effects = System.Windows.DragDropEffects.Copy;
                    return;
                }
            }

            e.Effects = System.Windows.DragDropEffects.None;
        }

        private void OnBackdropsDrop(object sender, System.Windows.DragEventArgs e) {
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem))) {
                ContentBrowserItem _Item = (ContentBrowserItem)e.Data.GetData(typeof(ContentBrowserItem));

                if (_Item.ResourceTypeID == HHTools.Resources.EResourceType.Model) {
                    List<string> _List = HHTools.BaseObjects.ModuleConfigManager.ModulesConfig ["BaseEditor"] ["Backdrops"].Value;

                    // The item's VirtualPath is appended, and the list is then assigned back to
                    // the config entry, as in removal.
                    _List.Add (_Item.VirtualPath);

                    HHTools.BaseObjects.ModuleConfigManager.ModulesConfig ["BaseEditor"] ["Backdrops"].Value = _List;
                }
            }
        }

        private void OnResetBackdrop(object sender, RoutedEventArgs e) {
            // Writing an empty path clears the object's backdrop.
            NativeEditor ["BackdropPath"].Value = "";
        }
    }
}
