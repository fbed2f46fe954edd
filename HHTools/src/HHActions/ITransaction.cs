/*
 * Disposable transaction exposing its accumulating multi-action and a delay flag.
 */
using System;

namespace HHActions
{
    public interface ITransaction : IDisposable
    {
        IMultiAction AccumulatingAction { get; }
        bool IsDelayed { get; set; }
    }
}
