/*
 * Builds the root of a folder browser, with one entry per logical drive, and publishes the chosen
 * folder through change notifications so bound views can follow it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System;
using HHTools.Utils;

namespace HHTools.FolderBrowser
{
    public class BrowserViewModel : ViewModelBase
    {
        private string _selectedFolder;
        public string SelectedFolder
        {
            get { return _selectedFolder; }
            set
            {
                _selectedFolder = value;
                OnPropertyChanged("SelectedFolder");
            }
        }

        public ObservableCollection<FolderViewModel> Folders { get; set; }

        /// <summary>
        /// Each read of this property builds a new command. Its parameter is cast directly to
        /// Environment.SpecialFolder, so a value of any other type throws InvalidCastException.
        /// </summary>
        public DelegateCommand<object> FolderSelectedCommand
        {
            get
            {
                return new DelegateCommand<object>(it =>
                {
                    this.SelectedFolder = Environment.GetFolderPath((Environment.SpecialFolder)it);
                });
            }
        }

        public BrowserViewModel()
        {
            Folders = new ObservableCollection<FolderViewModel>();

            var drives = Environment.GetLogicalDrives().ToList();
            // The trailing backslash is trimmed from each drive string, so "C:\" becomes "C:".
            // Root links every drive entry back to this view model.
            drives.ForEach(it =>
                Folders.Add(new FolderViewModel()
                {
                    Root = this,
                    FolderPath = it.TrimEnd('\\'),
                    FolderName = it.TrimEnd('\\'),
                    FolderIcon = "/ZENDARIX-Tools;component/EmbeddedResources/HardDisk.ico"
                }));
        }
    }
}
