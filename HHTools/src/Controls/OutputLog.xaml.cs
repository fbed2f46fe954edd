/*
 * Dock window that hosts an OutputControl and exposes it through a single shared instance. Other
 * code reaches the log panel through Instance.m_Output.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using HHDock;
using ICSharpCode.AvalonEdit.Rendering;
using HHTools.Utils;
using ICSharpCode.AvalonEdit.Document;

namespace HHTools.Controls
{
    /// <summary>
    /// Interaction logic for OutputLog.xaml
    /// </summary>
    public partial class OutputLog : DockWindow
    {
        /// <summary>
        /// Built on first use of the type, which creates the whole window and its log control at
        /// that moment.
        /// </summary>
        static OutputLog _uniqueInstance = new OutputLog();
        //-----------------------------------------------------------------
        public static OutputLog Instance
        {
            get
            {
                return _uniqueInstance;
            }
        }
        //-----------------------------------------------------------------
        public OutputLog()
        {
            InitializeComponent();
        }
        //-----------------------------------------------------------------
        public OutputControl m_Output
        {
            get
            {
                return _OutputCtrl;
            }
        }
    }
    //-----------------------------------------------------------------
}
