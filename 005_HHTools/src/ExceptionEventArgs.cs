using System;

namespace HHTools
{
    /// <summary>
    /// Carries the exception of a failed value write (PropertyItem.ValueError).
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }

        public ExceptionEventArgs(Exception ex)
        {
            Exception = ex;
        }
    }
}
