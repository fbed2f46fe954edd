/*
 * Shared progress window that forwards its settings to the ProgressBarCtrl it contains, with every
 * property reading and writing a matching field on that control. Two bars are driven. The low bar
 * takes a message and a position in one call. The high bar is first initialised with a message and
 * a maximum, which resets its position to 0, and is then moved with ProgressBarHi_SetPos. Closing
 * only hides the window so the single instance can be reused.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace HHTools.Controls
{
    /// <summary>
    /// Interaction logic for ProgressBar.xaml
    /// </summary>
    public partial class ProgressBar : Window
    {
        /// <summary>
        /// Built when the type is first used, together with its contained control.
        /// </summary>
        static ProgressBar _uniqueInstance = new ProgressBar();
        //-----------------------------------------------------------------
        public static ProgressBar Instance
        {
            get
            {
                return _uniqueInstance;
            }
        }
        //-----------------------------------------------------------------
        public ProgressBar()
        {
            InitializeComponent();
            // Every new window starts with the log area and the buttons enabled.
            HasLog = true;
            HasButtons = true;
        }
        //-----------------------------------------------------------------
        public bool Locked
        {
            get
            {
                // Locked is stored inverted as the control's unlocked flag, so setting Locked to
                // true writes false there.
                return !ProgressBarCtrl.m_IsUnlocked;
            }
            set
            {
                ProgressBarCtrl.m_IsUnlocked = !value;
            }
        }
        //-----------------------------------------------------------------
        public bool HasLog
        {
            get
            {
                return (ProgressBarCtrl.m_HasLog);
            }
            set
            {
                ProgressBarCtrl.m_HasLog = value;
            }
        }
        //-----------------------------------------------------------------
        public bool HasButtons
        {
            get
            {
                return (ProgressBarCtrl.m_HasButtons);
            }
            set
            {
                ProgressBarCtrl.m_HasButtons = value;
            }
        }
        //-----------------------------------------------------------------
        public string LowString
        {
            get
            {
                return ProgressBarCtrl.m_StatusLo;
            }
            set
            {
                ProgressBarCtrl.m_StatusLo = value;
            }
        }
        //-----------------------------------------------------------------
        public double LowValue
        {
            get
            {
                return ProgressBarCtrl.m_LoValue;
            }
            set
            {
                ProgressBarCtrl.m_LoValue = value;
            }
        }
        //-----------------------------------------------------------------
        public string HighString
        {
            get
            {
                return ProgressBarCtrl.m_StatusHi;
            }
            set
            {
                ProgressBarCtrl.m_StatusHi = value;
            }
        }
        //-----------------------------------------------------------------
        public double HighValue
        {
            get
            {
                return ProgressBarCtrl.m_HiValue;
            }
            set
            {
                ProgressBarCtrl.m_HiValue = value;
            }
        }
        //-----------------------------------------------------------------
        public double HighMaxValue
        {
            get
            {
                return ProgressBarCtrl.m_HiMaxValue;
            }
            set
            {
                ProgressBarCtrl.m_HiMaxValue = value;
            }
        }
        //-----------------------------------------------------------------
        public void ProgressBarLo_SetPos(string msg, double value)
        {
            LowString = msg;
            LowValue = value;
        }
        //-----------------------------------------------------------------
        public void ProgressBarHi_Init(string msg, double maxVal)
        {
            HighString = msg;
            // The position returns to 0 on each init, so the bar restarts empty against the new
            // maximum.
            HighValue = 0;
            HighMaxValue = maxVal;
        }
        //-----------------------------------------------------------------
        public void ProgressBarHi_SetPos(string msg, double value)
        {
            HighString = msg;
            HighValue = value;
        }
        //-----------------------------------------------------------------
        public void Add_Log_String(string moduleName, string message, SolidColorBrush brush)
        {
        }
        //-----------------------------------------------------------------
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            // Cancelling the close keeps the shared window alive so it can be shown again.
            e.Cancel = true;
        }
    }
}
