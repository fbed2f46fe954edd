/*
 * Displays a particle folder's children as timeline tracks. The control is its own data context,
 * and Refresh tells bindings to re-read the track list after the folder changes.
 */
using System.ComponentModel;
using System.Windows.Controls;
using HHTools.Controls.Timeline;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for SequenceViewer.xaml
    /// </summary>
    public partial class SequenceViewer : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public ParticleFolder Folder { get; set; }
        public ParticleEditor Editor { get; set; }

        /// <summary>
        /// Every read builds a new list copied from Folder.Childs, so later changes to the folder
        /// reach bindings only after Refresh. Folder must be set before this is read.
        /// </summary>
        public System.Collections.Generic.List<ITrack> Tracks {
            get { return new System.Collections.Generic.List<ITrack>(Folder.Childs); }
        }

        public void Refresh()
        {
            OnPropertyChanged("Tracks");
        }

        public SequenceViewer(ParticleFolder folder, ParticleEditor ed)
        {
            Editor = ed;
            Folder = folder;
            // Set before InitializeComponent so that bindings in the markup resolve against this
            // control as they are created.
            this.DataContext = this;
            InitializeComponent();
        }
    }

}
