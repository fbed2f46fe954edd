/*
 * Shows a single WPF window where the user can view and change the editor backend's threading and
 * CPU instruction-set options. On construction it reads the current state from
 * EditorBackend.GetHardwareFeatures through DispatcherHelper.PKThread and unpacks two bit masks
 * into per-feature supported and enabled fields. Every property setter, and the preset setter,
 * updates those fields and then calls _ValidateValues. That method recomputes the slider position,
 * packs the enabled flags, sends a fresh HardwareFeatures to the backend and refreshes the
 * bindings and control states. Closing the window only hides it, so Pop reuses the same instance
 * with its state intact.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;


namespace HHTools
{
    //----------------------------------------------------------------------------
    //----------------------------------------------------------------------------
    public partial class PerfSettings :
        Window,
        System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Built by the static field initializer, so the backend query and InitializeComponent in
        /// the constructor run when the type is first used. Instance always returns this one
        /// window.
        /// </summary>
        static PerfSettings _uniqueInstance = new PerfSettings();
        public static PerfSettings Instance { get { return _uniqueInstance; } }

        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so bindings on this window re-read the named property, since the
        /// window is its own DataContext. With no subscribers it does nothing. Callers pass names
        /// as strings, so they must match the property names exactly.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        public PerfSettings()
        {
            // Hardware state has to be loaded first, because the checkbox enabling and
            // _ValidateValues below read the supported flags, the enabled flags and the max thread
            // count that this call fills in.
            _GetHardwareFeatures();

            // The lower bound of the thread range is fixed at 1. The cursor start value is
            // overwritten by _ValidateValues at the end of the constructor, which derives it from
            // the loaded count.
            _Threads_MinCount = 1;
            _Threads_Cursor = 1f;

            // These are only starting values. _RefreshUI replaces each one with either LightGray
            // or the dim translucent "#4FFF", depending on the preset and on hardware support.
            _PanelThreadCustomText_Foreground = "LightGray";
            _PanelThreadText_Foreground = "LightGray";
            _PanelCPUText_Foreground = "LightGray";
            _PanelCPUTextSSE2_Foreground = "LightGray";
            _PanelCPUTextSSE4_Foreground = "LightGray";
            _PanelCPUTextCLMUL_Foreground = "LightGray";
            _PanelCPUTextBMI2_Foreground = "LightGray";
            _PanelCPUTextF16C_Foreground = "LightGray";
            _PanelCPUTextFMA_Foreground = "LightGray";
            _PanelCPUTextAVX_Foreground = "LightGray";
            _PanelCPUTextAVX2_Foreground = "LightGray";
            _PanelCPUTextAVX512_Foreground = "LightGray";

            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this window from the start.
            this.DataContext = this;
            InitializeComponent();

            // The named checkboxes exist only after InitializeComponent. SSE2 can never be toggled
            // by the user; every other set can be toggled only when the hardware reports it as
            // supported.
            FeatureCPU_SSE2.IsEnabled = false;
            FeatureCPU_SSE4.IsEnabled = _CPU_SSE4_Supported;
            FeatureCPU_CLMUL.IsEnabled = _CPU_CLMUL_Supported;
            FeatureCPU_BMI2.IsEnabled = _CPU_BMI2_Supported;
            FeatureCPU_F16C.IsEnabled = _CPU_F16C_Supported;
            FeatureCPU_FMA.IsEnabled = _CPU_FMA_Supported;
            FeatureCPU_AVX.IsEnabled = _CPU_AVX_Supported;
            FeatureCPU_AVX2.IsEnabled = _CPU_AVX2_Supported;
            FeatureCPU_AVX512.IsEnabled = _CPU_AVX512_Supported;

            // Runs last because it writes to _ThreadCountText and the other named controls. It
            // also sends the loaded state straight back to the backend.
            _ValidateValues();
        }

        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        public void Pop()
        {
            // Show alone does not bring an already visible window to the front, so Activate
            // follows it to focus the shared instance.
            Show();
            Activate();
        }

        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Hiding and cancelling the close keeps the single window alive for later Pop calls. A
            // WPF window that has really closed cannot be shown again, and Instance would still
            // point at it.
            this.Hide();
            e.Cancel = true;
        }

        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        void OnCancel(object sender, RoutedEventArgs e)
        {
            // Both buttons only close, and so hide, the window. Each setter has already sent its
            // value to the backend through _ValidateValues, so there is nothing to commit or roll
            // back here.
            this.Close();
        }

        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        void OnOk(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        #region Preset.
        HardwarePreset _CurrentPreset;

        /// <summary>
        /// Choosing a preset overwrites the thread options and the enabled CPU flags together, then
        /// calls _ValidateValues once to send the result and refresh the UI. Only Custom leaves the
        /// panels editable afterwards, as decided in _RefreshUI.
        /// </summary>
        public HardwarePreset CurrentPreset
        {
            get
            {
                return _CurrentPreset;
            }

            set
            {
                _CurrentPreset = value;
                switch(_CurrentPreset)
                {
                    // Desktop and Custom share one branch: automatic, pinned threading with
                    // hyperthreads at the full hardware count, and every supported instruction set
                    // enabled. Custom therefore starts from the Desktop values until the user
                    // edits them.
                    case HardwarePreset.Desktop:
                    case HardwarePreset.Custom:
                        {
                            _Threads_Auto = true;
                            _Threads_Pinned = true;
                            _Threads_UseHyperthreads = true;
                            _Threads_Count = _Threads_MaxCount;

                            // Packing the chosen booleans and unpacking them into the enabled
                            // fields copies the whole set in one step. In this branch the enabled
                            // set becomes exactly the supported set.
                            int cpuFlags = _PackCPUFlags(
                                                _CPU_SSE2_Supported,
                                                _CPU_SSE4_Supported, 
                                                _CPU_CLMUL_Supported, 
                                                _CPU_BMI2_Supported, 
                                                _CPU_F16C_Supported, 
                                                _CPU_FMA_Supported, 
                                                _CPU_AVX_Supported, 
                                                _CPU_AVX2_Supported, 
                                                _CPU_AVX512_Supported);
                            _UnpackCPUFlags(cpuFlags,
                                            out _CPU_SSE2,
                                            out _CPU_SSE4,
                                            out _CPU_CLMUL,
                                            out _CPU_BMI2,
                                            out _CPU_F16C,
                                            out _CPU_FMA,
                                            out _CPU_AVX,
                                            out _CPU_AVX2,
                                            out _CPU_AVX512);
                        }
                        break;

                    // Console caps threads at 4 and turns off auto and hyperthreads. On an
                    // 8-thread machine that supports every set, the count becomes 4 and the packed
                    // mask keeps SSE2, SSE4, CLMUL, F16C and AVX: 1+2+4+16+128 = 151.
                    case HardwarePreset.Console:
                        {
                            _Threads_Auto = false;
                            _Threads_Pinned = true;
                            _Threads_UseHyperthreads = false;
                            _Threads_Count = System.Math.Min(4, _Threads_MaxCount);

                            // The literal false values drop BMI2, FMA, AVX2 and AVX512 whatever
                            // the hardware supports. The remaining sets stay on only where
                            // supported.
                            int cpuFlags = _PackCPUFlags(
                                                _CPU_SSE2_Supported,
                                                _CPU_SSE4_Supported,
                                                _CPU_CLMUL_Supported,
                                                false, 
                                                _CPU_F16C_Supported,
                                                false,
                                                _CPU_AVX_Supported,
                                                false,
                                                false);
                            _UnpackCPUFlags(cpuFlags,
                                            out _CPU_SSE2,
                                            out _CPU_SSE4,
                                            out _CPU_CLMUL,
                                            out _CPU_BMI2,
                                            out _CPU_F16C,
                                            out _CPU_FMA,
                                            out _CPU_AVX,
                                            out _CPU_AVX2,
                                            out _CPU_AVX512);
                        }
                        break;

                    // Mobile caps threads at 2, or at the hardware count if that is lower. It
                    // keeps only SSE2 and F16C, each still gated on hardware support.
                    case HardwarePreset.Mobile:
                        {
                            _Threads_Auto = false;
                            _Threads_Pinned = true;
                            _Threads_UseHyperthreads = false;
                            _Threads_Count = System.Math.Min(2, _Threads_MaxCount);

                            int cpuFlags = _PackCPUFlags(
                                                _CPU_SSE2_Supported,
                                                false,
                                                false,
                                                false,
                                                _CPU_F16C_Supported,
                                                false,
                                                false,
                                                false,
                                                false);
                            _UnpackCPUFlags(cpuFlags,
                                            out _CPU_SSE2,
                                            out _CPU_SSE4,
                                            out _CPU_CLMUL,
                                            out _CPU_BMI2,
                                            out _CPU_F16C,
                                            out _CPU_FMA,
                                            out _CPU_AVX,
                                            out _CPU_AVX2,
                                            out _CPU_AVX512);
                        }
                        break;



                }
                // A value that matches no case changes only _CurrentPreset before this runs; the
                // thread and CPU fields keep their old values.
                _ValidateValues();
            }
        }
        #endregion






        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        #region Threads.

        bool _Threads_Auto;
        bool _Threads_Pinned;
        bool _Threads_UseHyperthreads;
        /// <summary>
        /// MinCount is 1, MaxCount is the hardware count from the backend, and Count is the current
        /// choice. The presets and the cursor setter derive Count from those two bounds.
        /// </summary>
        int _Threads_MinCount, _Threads_MaxCount, _Threads_Count;
        /// <summary>
        /// Slider position as a fraction of the range: 0 maps to MinCount and 1 to MaxCount.
        /// _ValidateValues always re-derives it from _Threads_Count, so it snaps to whole thread
        /// counts.
        /// </summary>
        float _Threads_Cursor;


        public bool Threads_Auto
        {
            get
            {
                return _Threads_Auto;
            }

            // Like every setter here, this stores the value and then lets _ValidateValues send the
            // full settings to the backend and refresh the UI. Turning auto on also disables the
            // pinned, hyperthread and slider controls through _RefreshUI.
            set
            {
                _Threads_Auto = value;
                _ValidateValues();
            }
        }

        //----------------------------------------------------------------------------
        public bool Threads_Pinned
        {
            get
            {
                return _Threads_Pinned;
            }

            set
            {
                _Threads_Pinned = value;
                _ValidateValues();
            }
        }

        //----------------------------------------------------------------------------
        public bool Threads_UseHyperthreads
        {
            get
            {
                return _Threads_UseHyperthreads;
            }

            set
            {
                _Threads_UseHyperthreads = value;
                _ValidateValues();
            }
        }

        //----------------------------------------------------------------------------
        public float Threads_Cursor
        {
            get
            {
                return _Threads_Cursor;
            }

            set
            {
                _Threads_Cursor = value;
                // Maps the fraction back to a count, and the cast truncates toward zero. With Min
                // 1, Max 8 and cursor 0.5: 0.5*7+1 = 4.5, which gives 4. _ValidateValues then
                // resets the cursor to (4-1)/7 ≈ 0.43, so the slider snaps to that step.
                _Threads_Count = (int)(_Threads_Cursor * (_Threads_MaxCount - _Threads_MinCount) + _Threads_MinCount);
                _ValidateValues();
            }
        }
        #endregion






        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        #region Processor instruction sets.

        public string _PanelCPUTextSSE2_Foreground { get; set; }
        /// <summary>
        /// Each instruction set has three members. The _Supported flag is set only by
        /// _GetHardwareFeatures at construction. The enabled flag is set by the user or by a
        /// preset. The foreground string colors the set's label.
        /// </summary>
        bool _CPU_SSE2_Supported;
        bool _CPU_SSE2;
        public bool CPU_SSE2
        {
            get
            {
                return _CPU_SSE2;
            }

            set
            {
                // The enabled flag is stored without comparing it to support. What limits user
                // edits is the checkbox's IsEnabled, which the constructor sets from the
                // _Supported flag.
                _CPU_SSE2 = value;
                _ValidateValues();
            }
        }

        //----------------------------------------------------------------------------
        bool _CPU_SSE4_Supported;
        bool _CPU_SSE4;
        public string _PanelCPUTextSSE4_Foreground { get; set; }
        public bool CPU_SSE4
        {
            get
            {
                return _CPU_SSE4;
            }

            set
            {
                _CPU_SSE4 = value;
                _ValidateValues();
            }
        }

        //----------------------------------------------------------------------------
        bool _CPU_CLMUL_Supported;
        bool _CPU_CLMUL;
        public string _PanelCPUTextCLMUL_Foreground { get; set; }
        public bool CPU_CLMUL
        {
            get
            {
                return _CPU_CLMUL;
            }

            set
            {
                _CPU_CLMUL = value;
                _ValidateValues();
            }
        }

        //----------------------------------------------------------------------------
        bool _CPU_BMI2_Supported;
        bool _CPU_BMI2;
        public string _PanelCPUTextBMI2_Foreground { get; set; }
        public bool CPU_BMI2
        {
            get
            {
                return _CPU_BMI2;
            }

            set
            {
                _CPU_BMI2 = value;
                _ValidateValues();
            }
        }

        //----------------------------------------------------------------------------
        bool _CPU_F16C_Supported;
        bool _CPU_F16C;
        public string _PanelCPUTextF16C_Foreground { get; set; }
        public bool CPU_F16C
        {
            get
            {
                return _CPU_F16C;
            }

            set
            {
                _CPU_F16C = value;
                _ValidateValues();
            }
        }

        //----------------------------------------------------------------------------
        bool _CPU_FMA_Supported;
        bool _CPU_FMA;
        public string _PanelCPUTextFMA_Foreground { get; set; }
        public bool CPU_FMA
        {
            get
            {
                return _CPU_FMA;
            }

            set
            {
                _CPU_FMA = value;
                _ValidateValues();
            }
        }

        //----------------------------------------------------------------------------
        bool _CPU_AVX_Supported;
        bool _CPU_AVX;
        public string _PanelCPUTextAVX_Foreground { get; set; }
        public bool CPU_AVX
        {
            get
            {
                return _CPU_AVX;
            }

            set
            {
                _CPU_AVX = value;
                _ValidateValues();
            }
        }

        //----------------------------------------------------------------------------
        bool _CPU_AVX2_Supported;
        bool _CPU_AVX2;
        public string _PanelCPUTextAVX2_Foreground { get; set; }
        public bool CPU_AVX2
        {
            get
            {
                return _CPU_AVX2;
            }

            set
            {
                _CPU_AVX2 = value;
                _ValidateValues();
            }
        }

        //----------------------------------------------------------------------------
        bool _CPU_AVX512_Supported;
        bool _CPU_AVX512;
        public string _PanelCPUTextAVX512_Foreground { get; set; }
        public bool CPU_AVX512
        {
            get
            {
                return _CPU_AVX512;
            }

            set
            {
                _CPU_AVX512 = value;
                _ValidateValues();
            }
        }
        #endregion






        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        public void _ValidateValues()
        {
            // The divisor is MaxCount minus 1; for example, a count of 3 out of 8 gives (3-1)/7 ≈
            // 0.29. If the hardware reports a single thread, the divisor is zero and the float
            // division yields NaN (0/0) instead of throwing.
            _Threads_Cursor = (_Threads_Count - _Threads_MinCount) / (float)(_Threads_MaxCount - _Threads_MinCount);
            // Displays the count next to the slider, for example "4 / 8".
            _ThreadCountText.Text = _Threads_Count.ToString() + " / " + _Threads_MaxCount.ToString();

            int cpuFlags = _PackCPUFlags(_CPU_SSE2, _CPU_SSE4, _CPU_CLMUL, _CPU_BMI2, _CPU_F16C, _CPU_FMA, _CPU_AVX, _CPU_AVX2, _CPU_AVX512);
            // This runs on every change, so each setter or preset reaches the backend right away,
            // before the UI is refreshed.
            _SetHardwareFeatures(_Threads_Count, _Threads_Auto, _Threads_Pinned, _Threads_UseHyperthreads, cpuFlags);

            _RefreshUI();
        }

        //----------------------------------------------------------------------------
        public string _PanelThreadCustomText_Foreground { get; set; }
        /// <summary>
        /// Bound color strings for the panel captions. These auto-properties do not notify on their
        /// own, so _RefreshUI raises PropertyChanged for them after setting them.
        /// </summary>
        public string _PanelThreadText_Foreground { get; set; }
        public string _PanelCPUText_Foreground { get; set; }
        /// <summary>
        /// Setters and presets write backing fields directly and never notify on their own, so this
        /// method re-announces every bound property. It then works out which panels are usable:
        /// only the Custom preset unlocks the thread and CPU panels, and the thread detail controls
        /// also need auto off.
        /// </summary>
        void _RefreshUI()
        {
            OnPropertyChanged("Threads_Auto");
            OnPropertyChanged("Threads_Pinned");
            OnPropertyChanged("Threads_UseHyperthreads");
            OnPropertyChanged("Threads_Cursor");

            OnPropertyChanged("CPU_SSE2");
            OnPropertyChanged("CPU_SSE4");
            OnPropertyChanged("CPU_CLMUL");
            OnPropertyChanged("CPU_BMI2");
            OnPropertyChanged("CPU_F16C");
            OnPropertyChanged("CPU_FMA");
            OnPropertyChanged("CPU_AVX");
            OnPropertyChanged("CPU_AVX2");
            OnPropertyChanged("CPU_AVX512");

            bool isCustom = _CurrentPreset == HardwarePreset.Custom;
            _PanelThreads.IsEnabled = isCustom;
            _PanelCPU.IsEnabled = isCustom;

            // A label is bright only when the preset is Custom and the hardware supports that set.
            // The SSE2 label is always dim, matching its always-disabled checkbox.
            _PanelCPUTextSSE2_Foreground = "#4FFF";
            _PanelCPUTextSSE4_Foreground = (isCustom && _CPU_SSE4_Supported) ? "LightGray" : "#4FFF";
            _PanelCPUTextCLMUL_Foreground = (isCustom && _CPU_CLMUL_Supported) ? "LightGray" : "#4FFF";
            _PanelCPUTextBMI2_Foreground = (isCustom && _CPU_BMI2_Supported) ? "LightGray" : "#4FFF";
            _PanelCPUTextF16C_Foreground = (isCustom && _CPU_F16C_Supported) ? "LightGray" : "#4FFF";
            _PanelCPUTextFMA_Foreground = (isCustom && _CPU_FMA_Supported) ? "LightGray" : "#4FFF";
            _PanelCPUTextAVX_Foreground = (isCustom && _CPU_AVX_Supported) ? "LightGray" : "#4FFF";
            _PanelCPUTextAVX2_Foreground = (isCustom && _CPU_AVX2_Supported) ? "LightGray" : "#4FFF";
            _PanelCPUTextAVX512_Foreground = (isCustom && _CPU_AVX512_Supported) ? "LightGray" : "#4FFF";

            // These notifications must come after the assignments above, or the bindings would
            // read the old colors.
            OnPropertyChanged("_PanelCPUTextSSE2_Foreground");
            OnPropertyChanged("_PanelCPUTextSSE4_Foreground");
            OnPropertyChanged("_PanelCPUTextCLMUL_Foreground");
            OnPropertyChanged("_PanelCPUTextBMI2_Foreground");
            OnPropertyChanged("_PanelCPUTextF16C_Foreground");
            OnPropertyChanged("_PanelCPUTextFMA_Foreground");
            OnPropertyChanged("_PanelCPUTextAVX_Foreground");
            OnPropertyChanged("_PanelCPUTextAVX2_Foreground");
            OnPropertyChanged("_PanelCPUTextAVX512_Foreground");

            // Equivalent to !_Threads_Auto && isCustom. The pinned, hyperthread and slider
            // controls unlock only when threads are set manually on the Custom preset.
            bool customThreaded = _Threads_Auto ? false : isCustom;
            _PanelThreads_Pinned.IsEnabled = customThreaded;
            _PanelThreads_HT.IsEnabled = customThreaded;
            _PanelThreads_Slider.IsEnabled = customThreaded;
            _PanelThreadCustomText_Foreground = customThreaded ? "LightGray" : "#4FFF";
            _PanelThreadText_Foreground = isCustom ? "LightGray" : "#4FFF";
            _PanelCPUText_Foreground = isCustom ? "LightGray" : "#4FFF";

            OnPropertyChanged("_PanelThreadCustomText_Foreground");
            OnPropertyChanged("_PanelThreadText_Foreground");
            OnPropertyChanged("_PanelCPUText_Foreground");
            // Make slider's colors look disabled
            _ThreadCountText.IsEnabled = customThreaded;
            // The slider's track and knob are painted with its own brushes, so disabling the
            // slider does not gray them. New brushes are built on every refresh to show the state.
            _ThreadCountSlider.IsEnabled = customThreaded;
            {
                // Vertical track gradient. The disabled variant keeps the same stops but lowers
                // the alpha (0xDD to 0x88, 0x77 to 0x55) so the track looks faded.
                LinearGradientBrush b = new LinearGradientBrush();
                b.StartPoint = new Point(0, 0);
                b.EndPoint = new Point(0, 1);
                if (customThreaded)
                {
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0xDD, 0x10, 0x10, 0x10), 0.00));
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0xDD, 0x33, 0x33, 0x33), 0.25));
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0xDD, 0x33, 0x33, 0x33), 0.75));
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0x77, 0x80, 0x80, 0x80), 1.00));
                }
                else
                {
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0x88, 0x10, 0x10, 0x10), 0.00));
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0x88, 0x33, 0x33, 0x33), 0.25));
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0x88, 0x33, 0x33, 0x33), 0.75));
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0x55, 0x80, 0x80, 0x80), 1.00));
                }
                // InvalidateVisual requests a redraw so the new brush appears without waiting for
                // another layout pass.
                _ThreadCountSlider._FloatChooser.BackgroundBrush = b;
                _ThreadCountSlider._FloatChooser.InvalidateVisual();
            }
            {
                // Knob fill: a light-to-dark vertical gradient when active, and a flat mid gray
                // when disabled.
                LinearGradientBrush b = new LinearGradientBrush();
                b.StartPoint = new Point(0.5, 0.0);
                b.EndPoint = new Point(0.5, 1);
                if (customThreaded)
                {
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0xFF, 0x77, 0x77, 0x77), 0.00));
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0xFF, 0x44, 0x44, 0x44), 0.50));
                }
                else
                {
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0xFF, 0x66, 0x66, 0x66), 0.00));
                    b.GradientStops.Add(new GradientStop(Color.FromArgb(0xFF, 0x66, 0x66, 0x66), 0.50));
                }
                _ThreadCountSlider._Knob.Fill = b;
                _ThreadCountSlider._Knob.InvalidateVisual();
            }
        }


        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        static void _UnpackCPUFlags(
                                int flags,
                                out bool hasSSE2,
                                out bool hasSSE4,
                                out bool hasCLMUL,
                                out bool hasBMI2,
                                out bool hasF16C,
                                out bool hasFMA,
                                out bool hasAVX1,
                                out bool hasAVX2,
                                out bool hasAVX512)
        {
 
            // Bit layout shared with _PackCPUFlags and the backend masks: SSE2 bit 0, SSE4 1,
            // CLMUL 2, BMI2 3, F16C 4, FMA 5, AVX 7, AVX2 8, AVX512 9. Bit 6 is neither read here
            // nor set there, and any higher bits in the mask are ignored.
            hasSSE2 = (flags & (1 << 0)) != 0;
            hasSSE4 = (flags & (1 << 1)) != 0;
            hasCLMUL = (flags & (1 << 2)) != 0;
            hasBMI2 = (flags & (1 << 3)) != 0;
            hasF16C = (flags & (1 << 4)) != 0;
            hasFMA = (flags & (1 << 5)) != 0;
            hasAVX1 = (flags & (1 << 7)) != 0;
            hasAVX2 = (flags & (1 << 8)) != 0;
            hasAVX512 = (flags & (1 << 9)) != 0;
        }


        //----------------------------------------------------------------------------
        //----------------------------------------------------------------------------
        static int _PackCPUFlags(
                                bool hasSSE2,
                                bool hasSSE4,
                                bool hasCLMUL,
                                bool hasBMI2,
                                bool hasF16C,
                                bool hasFMA,
                                bool hasAVX1,
                                bool hasAVX2,
                                bool hasAVX512)
        {
            // Inverse of _UnpackCPUFlags, so both must use the same bit positions. SSE2, SSE4 and
            // AVX together give 1+2+128 = 131; all false gives 0.
            int flags = 0;
            if (hasSSE2)
            {
                flags |= 1 << 0;
            }
            if (hasSSE4)
            {
                flags |= 1 << 1;
            }
            if (hasCLMUL)
            {
                flags |= 1 << 2;
            }
            if (hasBMI2)
            {
                flags |= 1 << 3;
            }
            if (hasF16C)
            {
                flags |= 1 << 4;
            }
            if (hasFMA)
            {
                flags |= 1 << 5;
            }
            if (hasAVX1)
            {
                flags |= 1 << 7;
            }
            if (hasAVX2)
            {
                flags |= 1 << 8;
            }
            if (hasAVX512)
            {
                flags |= 1 << 9;
            }

            return flags;
        }

        //----------------------------------------------------------------------------
        void _GetHardwareFeatures()
        {
            // The backend is called through DispatcherHelper.PKThread.Invoke, and its object
            // result is cast with as. A result that is not a HardwareFeatures becomes null, and
            // the next line then throws NullReferenceException.
            HardwareFeatures features = DispatcherHelper.PKThread.Invoke(EditorBackend.GetHardwareFeatures) as HardwareFeatures;

            // The max hardware count is read only here. _SetHardwareFeatures sends it back
            // unchanged.
            _Threads_MaxCount = features.Threads_MaxHWCount;

            _Threads_Auto = features.Threads_Auto;
            _Threads_Pinned = features.Threads_Pinned;
            _Threads_UseHyperthreads = features.Threads_UseHyperthreads;
            _Threads_Count = features.Threads_Count;

            int supportedCPUFlags = features.CPUFeatures_Supported;
            int enabledCPUFlags = features.CPUFeatures_Enabled;
            // Two masks fill two sets of fields: the supported flags gate the checkboxes and the
            // presets, and the enabled flags hold the current choices.
            _UnpackCPUFlags(supportedCPUFlags,
                            out _CPU_SSE2_Supported,
                            out _CPU_SSE4_Supported,
                            out _CPU_CLMUL_Supported,
                            out _CPU_BMI2_Supported,
                            out _CPU_F16C_Supported,
                            out _CPU_FMA_Supported,
                            out _CPU_AVX_Supported,
                            out _CPU_AVX2_Supported,
                            out _CPU_AVX512_Supported);
            _UnpackCPUFlags(enabledCPUFlags,
                            out _CPU_SSE2,
                            out _CPU_SSE4,
                            out _CPU_CLMUL,
                            out _CPU_BMI2,
                            out _CPU_F16C,
                            out _CPU_FMA,
                            out _CPU_AVX,
                            out _CPU_AVX2,
                            out _CPU_AVX512);
        }

        //----------------------------------------------------------------------------
        void _SetHardwareFeatures(int threadCount, bool threadAudo, bool threadPinned, bool threadHT, int cpuFlags)
        {
            // A new HardwareFeatures is filled from the current fields on every call, so the
            // backend receives the complete state rather than only the change.
            HardwareFeatures features = new HardwareFeatures();

            features.Threads_MaxHWCount = _Threads_MaxCount;

            features.Threads_Auto = _Threads_Auto;
            features.Threads_Pinned = _Threads_Pinned;
            features.Threads_UseHyperthreads = _Threads_UseHyperthreads;
            features.Threads_Count = _Threads_Count;

            // Only the enabled mask carries data; the supported mask is sent as 0.
            features.CPUFeatures_Supported = 0;
            features.CPUFeatures_Enabled = _PackCPUFlags(   _CPU_SSE2,
                                                            _CPU_SSE4,
                                                            _CPU_CLMUL,
                                                            _CPU_BMI2,
                                                            _CPU_F16C,
                                                            _CPU_FMA,
                                                            _CPU_AVX,
                                                            _CPU_AVX2,
                                                            _CPU_AVX512);

            // Sent through the same DispatcherHelper.PKThread.Invoke route that
            // _GetHardwareFeatures uses for the read.
            DispatcherHelper.PKThread.Invoke(EditorBackend.SetHardwareFeatures, features);
        }
    }
}
