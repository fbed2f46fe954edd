using System;

namespace HHTools
{
    /// <summary>
    /// The arguments of PropertyItem.ValueError, raised when a value write fails.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception ex)
        {
        }
    }
}
