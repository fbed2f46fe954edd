using System.Windows.Controls;

namespace HHTools.Controls.Timeline
{
    /// <summary>
    /// Status-bar timeline of an editor: play/speed control on the left, animation tracks filling
    /// the rest.
    /// </summary>
    public class TimelineControl : DockPanel
    {
        public AnimationTracks m_AnimationTimeline = new AnimationTracks();

        public TimelineControl()
        {
            TimeControl time = new TimeControl();
            DockPanel.SetDock(time, Dock.Left);
            Children.Add(time);
            Children.Add(m_AnimationTimeline);
        }
    }
}
