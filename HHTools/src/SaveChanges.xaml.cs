/*
 * Lists modified files that belong to the current pack, lets the user choose which ones to save,
 * and then either saves them or discards them. In both cases it removes the matching ".tmp"
 * autosave files. The constructors fill the list before InitializeComponent, so the view binds to
 * a collection that is already filled.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.IO;
using HHTools.Utils;

namespace HHTools
{
    public class SaveItem
    {
        /// <summary>
        /// Tag is an open slot for caller data. Nothing in this dialog reads it.
        /// </summary>
        public object   Tag;

        public SaveItem(HHBaseObjectFile file)
        {
            this.HBOFile = file;
            // Every listed file starts checked for saving.
            this.IsChecked = true;
        }
        public HHBaseObjectFile HBOFile { get; set; }
        public bool IsChecked { get; set; }
    }

    public partial class SaveChanges : Window
    {
        public bool     m_Canceled;
        public SaveChanges(bool autoAddOpenFiles = true)
        {
            this.m_Canceled = true;
            this.DataContext = this;
            this.m_SavesCollection = new ObservableCollection<SaveItem>();

            if (autoAddOpenFiles)
            {
                // With no explicit list, every file the object manager reports as open is a
                // candidate.
                var openedFiles = HHBaseObjectManager.Instance.ListFiles();
                foreach (var elt in openedFiles)
                    AddFileToSaveIFN(elt);
            }
            InitializeComponent();
        }

        public SaveChanges(HHBaseObjectFile file)
        {
            this.m_Canceled = true;
            this.DataContext = this;
            this.m_SavesCollection = new ObservableCollection<SaveItem>();

            AddFileToSaveIFN(file);
            InitializeComponent();
        }

        public SaveChanges(System.Collections.Generic.List<HHBaseObjectFile> files)
        {
            this.m_Canceled = true;
            this.DataContext = this;
            this.m_SavesCollection = new ObservableCollection<SaveItem>();

            foreach (var elt in files)
                AddFileToSaveIFN(elt);

            InitializeComponent();
        }

        /// <summary>
        /// Null or unmodified files are skipped. A file is added only when the manager finds its
        /// pack path and that path equals the editor's current pack.
        /// </summary>
        public void AddFileToSaveIFN(HHBaseObjectFile file)
        {
            if (file != null && file.IsModified == true)
            {
                var filePackPath = HHBaseObjectManager.Instance.FindFilePackPath(file.Path);
                if (filePackPath != null && filePackPath == EditorBackend.GetCurrentPack())
                    m_SavesCollection.Add(new SaveItem(file));
            }
        }

        private void DeleteAutoSaveFileIFP(SaveItem it)
        {
            // The autosave file sits next to the physical file, with ".tmp" added to the full
            // name.
            var autosaveSpatialPath = EditorBackend.VirtualToPhysical(it.HBOFile.Path) + ".tmp";
            if (System.IO.File.Exists(autosaveSpatialPath))
                FileOperations.DeleteFileOrFolder(autosaveSpatialPath, true);
        }

        public ObservableCollection<SaveItem> m_SavesCollection { get; set; }

        public void OnOk(object o, EventArgs e)
        {
            this.m_Canceled = false;
            // Iterating over a ToList copy keeps the loop separate from the bound collection.
            m_SavesCollection.ToList().ForEach(it =>
            {
                if (it.IsChecked)
                {
                    // When a save fails, m_Canceled is set and the return leaves only this item's
                    // lambda. The remaining items are still processed, DialogResult is still true,
                    // and this item's autosave file is kept.
                    if (!it.HBOFile.SaveFile(null, false, false))
                    {
                        this.m_Canceled = true;
                        return;
                    }
                    DeleteAutoSaveFileIFP(it);
                }
                else
                    DeleteAutoSaveFileIFP(it);
            });
            DialogResult = true;
        }

        public void OnNo(object o, EventArgs e)
        {
            this.m_Canceled = false;
            // Declining discards the autosave files of every listed item, checked or not, and
            // reports false with m_Canceled clear.
            m_SavesCollection.ToList().ForEach(it => DeleteAutoSaveFileIFP(it));
            DialogResult = false;
        }
    }
}
