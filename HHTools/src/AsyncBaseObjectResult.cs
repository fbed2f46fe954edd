/*
 * Carries the result of an asynchronous object creation. WaitingNewBaseObject passes a fresh
 * result to the file's AsyncNewObject and then blocks in GetObject until SetResult stores the
 * object. SetResult marks completion directly on the calling thread, then calls the optional
 * ObjectNotifier.
 */
using System;
using System.Threading;
using System.Windows;

namespace HHTools
{
    public class AsyncBaseObjectResult
    {
        public Action<AsyncBaseObjectResult> ObjectNotifier;
        public object Tag;

        public bool IsComplete { get; private set; }

        public HHBaseObject Object;

        public void SetResult(HHBaseObject o)
        {
            Object = o;
            IsComplete = true;
            if (ObjectNotifier != null) ObjectNotifier(this);
        }

        public AsyncBaseObjectResult()
        {
            IsComplete = false;
            Object = null;
        }

        public HHBaseObject GetObject()
        {
            while (!IsComplete)
            {              
                // Sleep(0) gives up the rest of the time slice before each pump, so other ready
                // threads get a chance to call SetResult while this loop spins.
                Thread.Sleep(0);
                ThreadDispatcher.ProcessDispatcherPendingTasks();             
            }
            return Object;
        }

        public static HHBaseObject WaitingNewBaseObject(HHBaseObjectFile file, string handlerName, string objectName = null, Point position = default(Point))
        {
            AsyncBaseObjectResult result = new AsyncBaseObjectResult();
            file.AsyncNewObject(file, handlerName, objectName, position, result);
            return result.GetObject();
        }
    }
}
