/*
 * Drives a dialog that lets the user pick which fields of a simulation cache to import, the
 * precision of each, and a frame range, while showing live size and point-count estimates against
 * the project's budgets. Each SimCacheItemCheckListItem wraps one field and calls back into the
 * window whenever its type or check state changes, so that RefreshTotalSize and RefreshCheckAll
 * rerun. The frame-range string setters validate their input and then refresh the size estimate
 * and the preview slider range. Ok or Enter confirms only after CheckBudgets passes or the user
 * accepts its warning. The caller then reads IsCanceled, FilteredItems and ExcludedItems.
 */
using System;
using System.IO;

using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.Generic;

using System.Collections.ObjectModel;
using System.Linq;

namespace HHTools.Controls
{
    /// <summary>
    /// One row of the field checklist: holds the field's name, channel count, chosen storage type
    /// and byte size per point, and notifies the owning window so its totals stay current.
    /// </summary>
    public class SimCacheItemCheckListItem : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler  PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public SimCacheItemCheckListItem(NewImportedSimulation ed, SimCacheField value, bool isChecked = true)
        {
            // Editor must be set before TypeID below, because the TypeID setter calls
            // Editor.RefreshTotalSize.
            Editor = ed;

            ItemValue = value.Name;
            // The backing field is written directly so construction neither raises an IsChecked
            // change nor calls RefreshCheckAll.
            _IsChecked = isChecked;

            ChannelCount = value.ChannelCount;

            IsInt = value.IsInt;

            // TypeList holds the names the type picker offers, and TypeID indexes into it. Integer
            // fields offer only int; float fields offer float then half, so index 1 means half
            // precision. Multi-channel fields get the count as a suffix, for example float3 and
            // half3.
            TypeList = new List<string>();
            var suf = value.ChannelCount > 1 ? value.ChannelCount.ToString() : "";

            if (value.IsInt)
            {
                TypeList.Add("int" + suf);
                TypeID = 0;
            }
            else
            {
                TypeList.Add("float" + suf);
                TypeList.Add("half" + suf);
                // Assigning TypeID here also computes ItemSize, which depends on the ChannelCount
                // set above.
                TypeID = value.IsLowPrecision ? 1 : 0;
            }

            ItemVisibility = value.FieldVisibility;
        }

        // Values ////////////////////////////////////////////////////////////
        // Value name
        public string ItemValue { get; set; }
        
        /// <summary>
        /// Bytes per point for this field, recomputed only by the TypeID setter.
        /// </summary>
        public int ItemSize { get; set; }

        public int ChannelCount;

        // Allowed types
        public List<string> TypeList { get; set; }

        public Visibility ItemVisibility { get; set; }

        public bool IsInt;

        int _typeID;
        public int TypeID
        {
            get
            {
                return _typeID;
            }
            set
            {
                _typeID = value;
                // Index 0 (int or float) uses 4 bytes per channel and any higher index (half) uses
                // 2, so a three-channel float is 12 bytes and the same field as half is 6.
                ItemSize = ((value > 0) ? 2 : 4)* ChannelCount;
                Editor.RefreshTotalSize();
            }
        }

        bool _IsChecked;
        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                _IsChecked = value;
                this.OnPropertyChanged("IsChecked");

                // During check-all or uncheck-all, the window's _Updating flag turns this call
                // into a no-op, so the totals are refreshed once afterwards instead of once per
                // item.
                if (Editor != null)
                {
                    Editor.RefreshCheckAll();
                }
            }
        }

        NewImportedSimulation Editor;
        public object Tag = null;
    }


    // **************************************************************************************
    public partial class NewImportedSimulation : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// count is the number of frames in the cache, and the selected range starts as the whole
        /// cache, [0, count - 1].
        /// </summary>
        public NewImportedSimulation(string title, string header, List<SimCacheField> refFields, List<SimCacheFrame> frames, int count)
        {
            this.DataContext = this;
            // Both cancel flags start true, so the dialog reports a cancel unless an Ok path
            // clears them.
            this.IsCanceled = true;
            this.HeaderTitle =title;
            m_Canceled = true;
            this.DataContext = this;

            Fields = refFields;
            Frames = frames;

            m_ItemsCollection = new ObservableCollection<SimCacheItemCheckListItem>();
            // Setting this runs RefreshItemsCollection, which fills the checklist from Fields
            // before the controls exist; RefreshTotalSize copes by skipping the display while
            // _TotalSizeText is still null.
            DisplayHiddenAttributes = false;

            Header = header;
            ChooseRangeMessageString = "Choose frame range to import in [0, " + (count - 1) + "]";
            FramePreviewText = "Frame 0:";

            // Everything after this touches named controls such as _CheckAll and
            // _FramePointCountText, so it must come after InitializeComponent.
            InitializeComponent();

            _Updating = false;
            RefreshCheckAll();
            // Goes through the setter, which fills the point-count text for frame 0.
            FrameSliderCursor = 0;

            StartFrame = 0;
            EndFrame = count - 1;
            DecimationLevel = 0;
            // countFile and EndFrame must be set before the string setters run, since those
            // setters validate against them. Assigning StartFrameString and EndFrameString here
            // also triggers the first size estimate and sets the slider range.
            countFile = count;
            StartFrameString = StartFrame.ToString();
            EndFrameString = EndFrame.ToString();
            DecimationLevelString = DecimationLevel.ToString();
        }

        public void FocusAndSelectAll()
        {
            _TargetFilename.SelectAll();
            _TargetFilename.Focus();
        }

        public string HeaderTitle { get; set; }
        public string ChooseRangeMessageString { get; set; }
        
        ////////////////////////////////////////////////////////////////////////////////
        // PROPERTIES
        ////////////////////////////////////////////////////////////////////////////////
        public string InfoText
        {
            get
            {
                return _InfoText;
            }
            set
            {
                this._InfoText = value;
                // Ok is enabled only while the file name is filled in. Enter also requires the
                // info text.
                this._Ok.IsEnabled = !string.IsNullOrEmpty(_TargetFilenameStr);
                this.OnPropertyChanged("InfoText");
            }
        }

        public string SourceDirectory
        {
            get
            {
                return _SourceDirectoryStr;
            }
            set
            {
                this._SourceDirectoryStr = value;
                this.OnPropertyChanged("SourceDirectory");
            }
        }

        public string TargetDirectory
        {
            get
            {
                return _TargetDirectoryStr;
            }
            set
            {
                this._TargetDirectoryStr = value;
                this.OnPropertyChanged("TargetDirectory");
            }
        }

        public string TargetFilename
        {
            get
            {
                return _TargetFilenameStr;
            }
            set
            {
                _TargetFilenameStr = value;
                this._Ok.IsEnabled = !string.IsNullOrEmpty(_TargetFilenameStr);
                this.OnPropertyChanged("TargetFilename");
            }
        }

        public string StartFrameString
        {
            get { return _startFrameString; }
            set {
                int start;
                if (Int32.TryParse(value, out start))
                {
                    // Out-of-range values are ignored and the previous values stay; for example,
                    // with 100 frames and the end at 50, a start of 60 is rejected.
                    if (start < 0 || start >= countFile || start > this.EndFrame)
                    {
                    }
                    else
                    {
                        this.StartFrame = start;
                        _startFrameString = value;
                        RefreshTotalSize();
                        RefreshFrameRange();
                        OnPropertyChanged("StartFrameString");
                    }
                }
            }
        }

        public string EndFrameString
        {
            get { return _endFrameString; }
            set {
                int end;
                if (Int32.TryParse(value, out end))
                {
                    // As with the start, an end below the start or at or beyond countFile is
                    // ignored.
                    if (end < 0 || end >= countFile || this.StartFrame > end)
                    {
                    }
                    else
                    {
                        this.EndFrame = end;
                        _endFrameString = value;
                        RefreshTotalSize();
                        RefreshFrameRange();
                        OnPropertyChanged("EndFrameString");
                    }
                }
            }
        }

        public string DecimationLevelString
        {
            get { return _decimationLevelString; }
            set
            {
                // The parsed value goes straight into DecimationLevel, and the text is kept and
                // announced only for values of zero or more.
                if (Int32.TryParse(value, out this.DecimationLevel))
                {
                    if (this.DecimationLevel >= 0)
                    {
                        _decimationLevelString = value;
                        OnPropertyChanged("DecimationLevelString");
                    }
                }
            }
        }

        /// <summary>
        /// Both flags are set by RefreshTotalSize and RefreshFrameRange, and CheckBudgets reads
        /// them.
        /// </summary>
        public bool FileHasDecentSize { get; set; }
        public bool FileHasDecentPointCount { get; set; }
        public string FramePreviewText { get; set; }
        /// <summary>
        /// The slider bounds follow StartFrame and EndFrame and are updated by RefreshFrameRange.
        /// </summary>
        public float FrameSliderMinimum { get; set; }
        public float FrameSliderMaximum { get; set; }

        float _frameSliderCursor;
        public float FrameSliderCursor
        {
            get { return _frameSliderCursor; }
            set { 
                _frameSliderCursor = value;
                RefreshFramePreviewText();
                OnPropertyChanged("FrameSliderCursor");
            }
        }

        /// <summary>
        /// Returns true at once when both budgets are met; otherwise it lists each exceeded budget
        /// and returns whether the user answered Yes.
        /// </summary>
        bool CheckBudgets()
        {
            if (FileHasDecentPointCount && FileHasDecentSize)
            {
                return true;
            }
            
            string msg = "";

            if (!FileHasDecentPointCount)
            {
                msg += "Particle count exceeds budget defined in Project Settings -> Import -> Maximum Point Count\n\n";
            }
            if (!FileHasDecentSize)
            {
                msg += "File size exceeds budget defined in Project Settings -> Import -> Maximum File Size\n\n";
            }
            msg += "Are you sure that you want to import this simulation cache ?\n";
            bool confirmed = MessageBox.Show("Warning:\n\n"+msg, "Warnings", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

            return confirmed;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (String.IsNullOrEmpty(_InfoText) || String.IsNullOrEmpty(TargetFilename))
                {
                    return;
                }
                if (CheckBudgets())
                {
                    IsCanceled = false;
                    this.Close();
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape always cancels, whatever has been typed.
                IsCanceled = true;
                this.Close();
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // IsCanceled keeps its initial true value, so the caller sees a cancel.
            this.Close();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckBudgets())
            {
                IsCanceled = false;
                this.Close();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            FocusAndSelectAll();
        }

        private void m_BorderTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// The top and left thumbs put their drag deltas in the first point, and the right and
        /// bottom thumbs put theirs in the second; corner thumbs split x and y between the two
        /// points.
        /// </summary>
        private void m_ThumbSizeTopNWSE_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, e.VerticalChange), new Point(0, 0), this);
        }

        private void m_ThumbSizeTopNS_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(0, e.VerticalChange), new Point(0, 0), this);
        }

        private void m_ThumbSizeTopNESW_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(0, e.VerticalChange), new Point(e.HorizontalChange, 0), this);
        }

        private void m_ThumbSizeLeftWE_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, 0), new Point(0, 0), this);
        }

        private void m_ThumbSizeRightWE_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(0, 0), new Point(e.HorizontalChange, 0), this);
        }

        private void m_ThumbSizeBottomNESW_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(e.HorizontalChange, 0), new Point(0, e.VerticalChange), this);
        }

        private void m_ThumbSizeBottomNS_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(0, 0), new Point(0, e.VerticalChange), this);
        }

        private void m_ThumbSizeBottomNWSE_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ControlsHelper.ResizeWindow(new Point(0, 0), new Point(e.HorizontalChange, e.VerticalChange), this);
        }



        public List<SimCacheField> Fields { get; set; }
        public List<SimCacheFrame> Frames { get; set; }

        /// <summary>
        /// Read by the caller after the window closes, and cleared only by a confirmed Ok or Enter.
        /// </summary>
        public bool IsCanceled;

        /// <summary>
        /// Number of frames in the cache, used as the exclusive upper bound by the frame-range
        /// setters.
        /// </summary>
        int countFile;

        private void RefreshItemsCollection()
        {
            // Snapshots the current rows so each field keeps its check state across rebuilds,
            // while fields not seen before default to checked. A field skipped as hidden is absent
            // from the next snapshot, so it comes back checked.
            List<SimCacheItemCheckListItem> currentBlackList = m_ItemsCollection.ToList();
            m_ItemsCollection.Clear();

            foreach (var value in Fields)
            {
                bool found = true;
                foreach (var item in currentBlackList)
                {
                    if (item.ItemValue == value.Name)
                    {
                        found = item.IsChecked;
                        break;
                    }
                }
                if (!DisplayHiddenAttributes)
                {
                    if ((value.FieldVisibility == Visibility.Hidden || value.FieldVisibility == Visibility.Collapsed))
                    {
                        continue;
                    }

                }
                // Invalid fields are never listed, whatever their visibility.
                if(value.IsValid)
                    m_ItemsCollection.Add(new SimCacheItemCheckListItem(this, value, found));
            }

            RefreshTotalSize();
        }

        System.Windows.Media.SolidColorBrush BrushFromPercentage(float percentage)
        {
            // Clamps at 1 and fades from green at 0 to red at 1; for example, 0.5 gives equal red
            // and green, and 2.0 gives pure red.
            var col = Math.Min(percentage, 1);
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromScRgb(1, col, 1 - col, 0));
        }

        void RefreshFramePreviewText()
        {
            // The slider value is a float and rounding picks the frame, so 3.6 shows frame 4.
            int index = (int)Math.Round(FrameSliderCursor);
            
            this.FramePreviewText = "Frame " + index + ":";
            float pc = Frames[index].ParticleCount;
            var MaxPointCount = (float)Editor.m_ProjectSettings.GlobalSettings.MaxSimCachePointCount;
            var col = BrushFromPercentage(pc / MaxPointCount);

            _FramePointCountText.Inlines.Clear();
            _FramePointCountText.Inlines.Add(new Run("Point count: ") { Foreground = Brushes.White });
            _FramePointCountText.Inlines.Add(new Run(pc.ToString("n0")) { Foreground = col });
            OnPropertyChanged("FramePreviewText");
        }

        void RefreshFrameRange()
        {
            int index = (int)Math.Round(FrameSliderCursor);
            // Change notifications are raised only when a bound actually moves.
            if (this.FrameSliderMinimum != (float)StartFrame)
            {
                this.FrameSliderMinimum = (float)StartFrame;
                OnPropertyChanged("FrameSliderMinimum");
            }
            if (this.FrameSliderMaximum != (float)EndFrame)
            {
                this.FrameSliderMaximum = (float)EndFrame;
                OnPropertyChanged("FrameSliderMaximum");
            }

            // Scans the selected range for the highest particle count, and the strict comparison
            // keeps the first frame that reaches the peak. If every count is zero, peakFrame stays
            // -1 and maxPC stays 0.
            int peakFrame = -1;
            float maxPC = 0;
            for (int i = StartFrame; i <= EndFrame; ++i)
            {
                if (Frames[i].ParticleCount > maxPC)
                {
                    peakFrame = i;
                    maxPC = Frames[i].ParticleCount;
                }
            }
            var MaxPointCount = (float)Editor.m_ProjectSettings.GlobalSettings.MaxSimCachePointCount;
            // The count must be strictly below the budget, so a count equal to it counts as over.
            FileHasDecentPointCount = maxPC < MaxPointCount;
            var col = BrushFromPercentage(maxPC / MaxPointCount);

            _TotalPointCountText.Inlines.Clear();
            _TotalPointCountText.Inlines.Add(new Run("Max point count: ") { Foreground = Brushes.White });
            _TotalPointCountText.Inlines.Add(new Run(maxPC.ToString("n0")) { Foreground = col });

            if (!FileHasDecentPointCount)
                _TotalPointCountText.Inlines.Add(new Run(", Peak reached frame " + peakFrame) { Foreground = Brushes.White });

            


            // Keeps the cursor within the new range; the setter then refreshes the preview text
            // for the clamped frame.
            if (index < StartFrame)
            {
                FrameSliderCursor = StartFrame;
            }
            else if (index > EndFrame)
            {
                FrameSliderCursor = EndFrame;
            }
        }

        /// <summary>
        /// Sums the points stored across every frame in the range, which serves as the multiplier
        /// for the size estimate.
        /// </summary>
        void RefreshAbsolutePointCount()
        {
            m_AbsolutePointCount = 0;
            for (int i = StartFrame; i <= EndFrame; ++i)
            {
                m_AbsolutePointCount += Frames[i].ParticleCount;
            }
        }

        long m_AbsolutePointCount;

        public void RefreshTotalSize()
        {
            long estimatedByteSize = 0;
            int itemCount = 0;
            int selCount = 0;

            RefreshAbsolutePointCount();
            foreach ( SimCacheItemCheckListItem it in m_ItemsCollection)
            {
                ++itemCount;
                if (it.IsChecked)
                {
                    estimatedByteSize += it.ItemSize;
                    ++selCount;
                }
            }

            // Bytes per point times total points: three checked float3 fields (36 bytes) over
            // 100,000 points give 3,600,000 bytes.
            estimatedByteSize *= m_AbsolutePointCount;

            // Skipped while the controls are not yet built, which leaves FileHasDecentSize
            // unchanged.
            if (this._TotalSizeText != null)
            {
                // Adding half a mebibyte before the integer division rounds to the nearest MB, so
                // 3,600,000 bytes becomes 3. The budget check uses this rounded value.
                var size = (estimatedByteSize + 512 * 1024)/(1024*1024);
                var MaxSimCacheFileSizeMb = (float)Editor.m_ProjectSettings.GlobalSettings.MaxSimCacheFileSizeMb;
                FileHasDecentSize = size < MaxSimCacheFileSizeMb;
                var col = BrushFromPercentage((float)size / MaxSimCacheFileSizeMb);
                _TotalSizeText.Inlines.Clear();
                _TotalSizeText.Inlines.Add(new Run("Selected : " + selCount + "/" + itemCount + ", Estimated Size : ") { Foreground = Brushes.White });
                // Above 2 MB the size is shown in MB; otherwise it is shown in KB rounded to the
                // nearest KB, so 1,500 bytes shows as ~1 Kb.
                if (estimatedByteSize > 2 * 1024 * 1024)
                {
                    var smallSize = (estimatedByteSize + 512 * 1024) / (1024 * 1024);
                    _TotalSizeText.Inlines.Add(new Run("~" + smallSize.ToString("n0") + " Mb") { Foreground = col });
                }
                else
                {
                    var smallSize = (estimatedByteSize + 512) / (1024);
                    _TotalSizeText.Inlines.Add(new Run("~" + smallSize.ToString("n0") + " Kb") { Foreground = col });
                }
            }
        }

        /// <summary>
        /// Set while bulk updates or the check-all refresh run, so the item IsChecked setters and
        /// the check-all handlers do not reenter each other.
        /// </summary>
        bool _Updating;
        public void RefreshCheckAll()
        {
            if (!_Updating)
            {
                _Updating = true;
                RefreshTotalSize();
                // Three-state result: all rows checked gives true, none gives false, and a mix
                // gives null. An empty list counts as all checked.
                if (m_ItemsCollection.All(f => f.IsChecked))
                {
                    _CheckAll.IsChecked = true;
                }
                else if (m_ItemsCollection.All(f => !f.IsChecked))
                {
                    _CheckAll.IsChecked = false;
                }
                else
                {
                    _CheckAll.IsChecked = null;
                }
                _Updating = false;
            }
        }
        public string Header { get; set; }
        
        // Integer properties
        public int StartFrame;
        public int EndFrame;
        public int DecimationLevel;

        // String properties
        string _InfoText;
        string _SourceDirectoryStr;
        string _TargetDirectoryStr;
        string _TargetFilenameStr;
        string _startFrameString;
        string _endFrameString;
        string _decimationLevelString;

        bool _displayHiddenAttributes;
        /// <summary>
        /// Changing this rebuilds the checklist, keeping each row's check state by name.
        /// </summary>
        public bool DisplayHiddenAttributes 
        { 
            get{
                return this._displayHiddenAttributes;
            }
            set{
                this._displayHiddenAttributes = value;
                RefreshItemsCollection();
            }
        }
        public bool m_Canceled;
        public ObservableCollection<SimCacheItemCheckListItem> m_ItemsCollection { get; set; }

        /// <summary>
        /// Sets DialogResult, which in WPF closes a window shown with ShowDialog; this path clears
        /// m_Canceled rather than IsCanceled.
        /// </summary>
        public void OnOk(object o, System.EventArgs e)
        {
            m_Canceled = false;
            DialogResult = true;
        }

        /// <summary>
        /// Builds a new field for each checked row, marking half types (TypeID above 0) as low
        /// precision. Fields that have no row, such as hidden ones while DisplayHiddenAttributes is
        /// off, appear in neither this list nor ExcludedItems.
        /// </summary>
        public List<SimCacheField> FilteredItems()
        {
            List<SimCacheField> outList = new List<SimCacheField>();
            m_ItemsCollection.ToList().ForEach(it =>
                {
                    if (it.IsChecked)
                    {
                        var isLowP = it.TypeID > 0;
                        outList.Add(new SimCacheField(it.ItemValue, it.ChannelCount, it.IsInt, isLowP, it.ItemVisibility));
                    }
                }
                );
            return outList;
        }

        /// <summary>
        /// Collects the names of the rows left unchecked.
        /// </summary>
        public List<string> ExcludedItems()
        {
            List<string> outList = new List<string>();
            m_ItemsCollection.ToList().ForEach(it =>
            {
                if (!it.IsChecked)
                {
                    outList.Add(it.ItemValue);
                }
            }
            );
            
            return outList;
        }


        private void OnUncheckAll(object sender, RoutedEventArgs e)
        {
            // Items are cleared under _Updating so their setters skip RefreshCheckAll, and the
            // size is recomputed once at the end.
            if (!_Updating)
            {
                _Updating = true;
                foreach (SimCacheItemCheckListItem it in m_ItemsCollection)
                {
                    it.IsChecked = false;
                }
                _Updating = false;
                RefreshTotalSize();
            }
        }

        private void OnCheckAll(object sender, RoutedEventArgs e)
        {
            if (!_Updating)
            {
                // Same bulk pattern as OnUncheckAll, but checking every row.
                _Updating = true;
                foreach (SimCacheItemCheckListItem it in m_ItemsCollection)
                {
                    it.IsChecked = true;
                }
                _Updating = false;
                RefreshTotalSize();
            }
        }
    }
}
