/*
 * Log panel that buffers formatted messages in a locked pending list and appends them in batches
 * to an AvalonEdit editor. AddMessageLog, which can be called from any thread, queues a line and
 * starts a frame counter. RefreshIFN, called repeatedly from outside, advances that counter and,
 * once it passes 100, schedules FlushMessages on the dispatcher. FlushMessages appends every
 * pending line under the same lock, clears the list and scrolls to the end when AutoScroll is on.
 * Syntax colouring comes from an xshd file loaded at construction.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using HHDock;
using HHTools.Utils;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace HHTools.Controls
{
    /// <summary>
    /// Interaction logic for OutputControl.xaml
    /// </summary>
    public partial class OutputControl : UserControl, IOutputLogger
    {
        private LineHighlightRenderer m_LineRenderer;

        public delegate void WriteDelegateType(string module, string message, SolidColorBrush colour);

        /// <summary>
        /// Zero means nothing has been queued since the last flush. AddMessageLog sets it to 1, and
        /// RefreshIFN counts up from there toward the flush threshold.
        /// </summary>
        public int m_NFrames = 0;

        public bool AutoScroll { get; set; }
        //-----------------------------------------------------------------
        private System.Collections.Generic.List<string> m_PendingLines = new System.Collections.Generic.List<string>();
        //-----------------------------------------------------------------
        public OutputControl()
        {
            // Set before InitializeComponent so that bindings in the XAML resolve against this
            // control's own properties.
            DataContext = this;
            InitializeComponent();

            /** Loading the message syntax highlighting of the output panel **/
            try
            {
                ICSharpCode.AvalonEdit.Highlighting.Xshd.XshdSyntaxDefinition xshd;
                using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(AppSettings.ApplicationDirectory + "/Editor/ZENDARIX-Log.xshd"))
                {
                    // With no resolver, the reader does not fetch external entities or DTDs
                    // referenced by the definition file.
                    reader.XmlResolver = null;
                    xshd = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.LoadXshd(reader);
                }
                var xshdHighlighting = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(
                    xshd, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
                _Rtb.SyntaxHighlighting = xshdHighlighting;
            }
            catch (System.Exception)
            {
            }
            // Created whether or not the highlighting loaded, since any load exception is
            // swallowed by the empty catch above.
            m_LineRenderer = new LineHighlightRenderer(_Rtb.TextArea.TextView);

            _Rtb.ScrollToEnd();
        }
        //-----------------------------------------------------------------
        private void _UpdateListView()
        {
            if (AutoScroll)
            {
                _Rtb.ScrollToEnd();
            }
        }
        //-----------------------------------------------------------------
        public void UpdateListView()
        {
            // Posted through the dispatcher so callers off the UI thread can request a scroll.
            Dispatcher.BeginInvoke(new System.Action(_UpdateListView));
        }
        //-----------------------------------------------------------------
        private void OnClearLog(object sender, System.EventArgs e)
        {
            ClearLog();
        }
        //-----------------------------------------------------------------
        public void ClearLog()
        {
            _Rtb.Clear();
        }
        //-----------------------------------------------------------------
        public void RefreshIFN()
        {
            // The counter advances only after AddMessageLog has started it, so while nothing is
            // queued it stays at 0 and no flush is scheduled.
            if (m_NFrames > 0)
            {
                ++m_NFrames;
            }
            // For example, after one message the counter is 1, and 100 further calls bring it to
            // 101. That exceeds 100, so a flush is scheduled and the counter resets.
            if (m_NFrames > 100)
            {
                Dispatcher.BeginInvoke(new System.Action(FlushMessages));
                m_NFrames = 0;
            }
        }
        //-----------------------------------------------------------------
        //-----------------------------------------------------------------
        public void FlushMessages()
        {
            bool lockTaken = false;
            try
            {
                // Uses the same lock as AddMessageLog, so lines added during a flush wait for it
                // and are not dropped by the Clear below.
                Monitor.Enter(m_PendingLines, ref lockTaken);
                if (m_PendingLines.Count > 0)
                {
                    foreach (var line in m_PendingLines)
                    {
                        _Rtb.AppendText(line);
                    }
                    m_PendingLines.Clear();
                    _UpdateListView();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_PendingLines);
                }
            }
            // Reset after every flush, even an empty one, so counting restarts only with the next
            // message.
            m_NFrames = 0;
        }
        //-----------------------------------------------------------------

        //-----------------------------------------------------------------
        public void AddMessageLog(ELogSeverity severity, string module, string message)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(m_PendingLines, ref lockTaken);

                // Each entry is severity, then module in brackets, then the message. It ends in a
                // newline because AppendText adds no separator between entries.
                m_PendingLines.Add(severity.ToString() + " : [ " + module + " ] " + message + "\n");

                // Only the first message after a flush starts the counter, so later messages do
                // not push the flush further out.
                if (m_NFrames == 0)
                {
                    m_NFrames++;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_PendingLines);
                }
            }
        }

        //-----------------------------------------------------------------
        private void AutoScroll_Checked(object sender, RoutedEventArgs e)
        {
            AutoScroll = true;
        }
        //-----------------------------------------------------------------
        private void AutoScroll_Unchecked(object sender, RoutedEventArgs e)
        {
            AutoScroll = false;
        }
        //-----------------------------------------------------------------
    }
}
