/*
 * Holds one queued delegate call, including its arguments, whether a caller waits for it, whether
 * it runs dynamically, and the result the worker stores.
 */
using System;
using System.Collections.Generic;

namespace HHTools
{
    public class HHTask
    {
        /// <summary>
        /// Args is a fresh list filled from the params array, so a call with no extra arguments
        /// leaves it empty.
        /// </summary>
        public HHTask(int taskID, Delegate methode, bool isWaiting, bool dyn, params object[] args)
        {
            Args = new List<object>();
            Args.AddRange(args);
            Func = methode;
            IsWaiting = isWaiting;
            IsDynamic = dyn;
            TaskID = taskID;
            Executed = false;
        }
        public bool Executed { get; set; }
        public int TaskID { get; private set; }
        public bool IsWaiting { get; set; }
        public List<object> Args  { get; set; }
        public object Result { get; set; }
        public Delegate Func   { get; set; }
        public bool IsDynamic { get; set; }
    }
}
