/*
 * Provides one shared progress window with a bar, an estimated-time label and a message. TotalTime
 * sets the bar maximum and mirrors it as text in seconds, while Value and Message pass straight
 * through to the bar and the message text. Closing the window only hides it, so the shared
 * instance can be shown again.
 */
using System.Windows;
using System.Windows.Controls;
using HHTools.Utils;

namespace HHTools.Controls
{
    /// <summary>
    /// Logique d'interaction pour LightProgressBar.xaml
    /// </summary>
    public partial class LightProgressBar : Window
    {
        /// <summary>
        /// Built when the type is first used, which creates the window on whatever thread touches
        /// the class first.
        /// </summary>
        static LightProgressBar _uniqueInstance = new LightProgressBar();
        public static LightProgressBar Instance
        {
            get
            {
                return _uniqueInstance;
            }
        }

        public LightProgressBar()
        {
            InitializeComponent();
        }

        public double TotalTime
        {
            get
            {
                return _Progress.Maximum;
            }
            set
            {
                _Progress.Maximum = value;
                _EstimatedTime.Text = value + " s";
            }
        }

        public double Value
        {
            get
            {
                return _Progress.Value;
            }
            set
            {
                _Progress.Value = value;
            }
        }

        public string Message
        {
            get
            {
                return _Message.Text;
            }
            set
            {
                _Message.Text = value;
            }
        }

        //-----------------------------------------------------------------
        public void Reset()
        {
            Value = 0;
            // Setting the maximum to 1 also rewrites the time label to "1 s".
            TotalTime = 1;
            Message = "";
        }
        //-----------------------------------------------------------------
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            // Cancelling the close keeps the window object alive for later Show calls.
            e.Cancel = true;
        }
    }
}
