/*
 * Exposes the named elements of its XAML layout as simple properties: two progress bars (hi and
 * lo) with their values and maxima, two status texts, the visibility of a log panel and a button
 * panel, and the embedded output control.
 */
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Controls
{
    /// <summary>
    /// Interaction logic for ProgressBarControl.xaml
    /// </summary>
    public partial class ProgressBarControl : UserControl
    {
        public ProgressBarControl()
        {
            InitializeComponent();
        }

        public OutputControl m_OutputCtrl
        {
            get { return _OutputCtrl; }
        }

        public bool m_IsUnlocked
        {
            get { return _stButton.IsEnabled; }
            // Reads and writes the enabled state of the same _stButton panel whose visibility
            // m_HasButtons controls.
            set { _stButton.IsEnabled = value; }
        }

        public bool m_HasLog
        {
            get { return _stLog.Visibility == Visibility.Visible; }
            // False uses Hidden rather than Collapsed, so the panel keeps its layout space.
            set { _stLog.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public bool m_HasButtons
        {
            get { return _stButton.Visibility == Visibility.Visible; }
            set
            {
                _stButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public string m_StatusHi
        {
            get { return _HiStatus.Text; }
            set { _HiStatus.Text = value; }
        }

        public string m_StatusLo
        {
            get { return _LoStatus.Text; }
            set { _LoStatus.Text = value; }
        }

        public string m_RemainingTime
        {
            // A plain stored value; nothing in this class shows it on screen.
            set;get;
        }

        public double m_HiValue
        {
            get { return _PgHi.Value; }
            set { _PgHi.Value = value; }
        }

        public double m_LoValue
        {
            get { return _PgLo.Value; }
            set { _PgLo.Value = value; }
        }

        public double m_HiMaxValue
        {
            get { return _PgHi.Maximum; }
            set { _PgHi.Maximum = value; }
        }

        public double m_LoMaxValue
        {
            get { return _PgLo.Maximum; }
            set { _PgLo.Maximum = value; }
        }
    }
}
