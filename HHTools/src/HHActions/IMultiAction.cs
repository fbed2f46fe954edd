/*
 * Action that is also a list of actions, with a delay flag.
 */
using System.Collections.Generic;

namespace HHActions
{
    public interface IMultiAction : IAction, IList<IAction>
    {
        bool IsDelayed { get; set; }
    }
}
