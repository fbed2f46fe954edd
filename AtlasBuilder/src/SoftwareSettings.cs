/*
 * Keeps the editor's state that does not live in the project file, as a single lazily created
 * instance. The constructor fills in the defaults, then ResetProject picks the atlas size indexes,
 * and their setters push the chosen sizes into ProjectInfos. DockParts clears ModifsSaved after
 * each recorded action, and ResetProject sets it back to true.
 */
using System.Collections.Generic;
using System.ComponentModel;
using FreeImageAPI;
using HHActions;

namespace AtlasBuilder
{
    /// <summary>
    /// The tool's state outside the project file: undo history, current project path, view and
    /// channel toggles, atlas size choices and the last export settings.
    /// </summary>
    public class SoftwareSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private static SoftwareSettings _UniqueInstance;
        public static SoftwareSettings Instance
        {
            get
            {
                if (_UniqueInstance == null)
                {
                    // Reset after the assignment: it reaches ProjectInfos, which reads Instance.
                    _UniqueInstance = new SoftwareSettings();
                    _UniqueInstance.ResetProject();
                }
                return _UniqueInstance;
            }
        }

        private SoftwareSettings()
        {
            ActionManager = new ActionManager();
            XResolutions = new List<int> { 64, 128, 256, 512, 1024, 2048, 4096, 8192 };
            // A separate copy, so the Y list can change without changing the X list.
            YResolutions = new List<int>(XResolutions);
            ShowOverlay = true;
            ShowR = ShowG = ShowB = ShowA = true;
            AutoResize = true;
        }

        public ActionManager ActionManager { get; private set; }
        /// <summary>
        /// The .atl file of the project, null until it is saved or loaded.
        /// </summary>
        public string ProjectPath { get; set; }
        public bool ModifsSaved { get; set; }

        public VisualizerDock VisualizerPannel { get; set; }
        public RectanglesDock InfosPanel { get; set; }

        private bool _ShowOverlay;
        /// <summary>
        /// Only ShowOverlay raises a change event, and the atlas view redraws on it. The channel
        /// and AutoResize flags raise none.
        /// </summary>
        public bool ShowOverlay
        {
            get { return _ShowOverlay; }
            set { _ShowOverlay = value; OnPropertyChanged("ShowOverlay"); }
        }
        public bool ShowR { get; set; }
        public bool ShowG { get; set; }
        public bool ShowB { get; set; }
        public bool ShowA { get; set; }
        public bool AutoResize { get; set; }

        public List<int> XResolutions { get; private set; }
        public List<int> YResolutions { get; private set; }

        private int _XResolutionSelectedIndex;
        /// <summary>
        /// Choosing a size also sets the project's texture width (height for Y).
        /// </summary>
        public int XResolutionSelectedIndex
        {
            get { return _XResolutionSelectedIndex; }
            set
            {
                _XResolutionSelectedIndex = value;
                // The value indexes XResolutions directly, so it must be in 0 to 7; any other
                // value throws from the List. Index 3 gives a width of 512.
                ProjectInfos.Instance.TextureWidth = XResolutions[value];
                OnPropertyChanged("XResolutionSelectedIndex");
            }
        }
        private int _YResolutionSelectedIndex;
        public int YResolutionSelectedIndex
        {
            get { return _YResolutionSelectedIndex; }
            set
            {
                _YResolutionSelectedIndex = value;
                ProjectInfos.Instance.TextureHeight = YResolutions[value];
                OnPropertyChanged("YResolutionSelectedIndex");
            }
        }

        public FREE_IMAGE_FORMAT LastExportedFormat { get; set; }
        public string LastExportedPath { get; set; }

        public void ResetProject()
        {
            // A new project has no path, counts as saved, is 512 by 512 (index 3 in both lists)
            // and has an empty undo history.
            ProjectPath = null;
            ModifsSaved = true;
            XResolutionSelectedIndex = 3;
            YResolutionSelectedIndex = 3;
            ActionManager.Clear();
        }
    }
}
