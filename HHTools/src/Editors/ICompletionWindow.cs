using System;

namespace HHTools.Editors
{
    /// <summary>
    /// A completion popup over a text area: its size, the text range it completes and its
    /// closing.
    /// </summary>
    public interface ICompletionWindow
    {
        double Width { get; set; }
        void Close();
        event EventHandler Closed;
        bool CloseAutomatically { get; set; }
        int StartOffset { get; set; }
        int EndOffset { get; set; }
    }
}
