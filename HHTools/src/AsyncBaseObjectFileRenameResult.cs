/*
 * Tracks whether a file rename has finished. The code doing the rename calls OnComplete, which
 * queues the flag change on the UI dispatcher. Wait keeps pumping pending dispatcher tasks until
 * that queued change has run.
 */
using System;
using System.Windows;

namespace HHTools
{
    public class AsyncBaseObjectFileRenameResult
    {
        private bool _IsComplete;

        public bool IsComplete
        {
            get { return _IsComplete; }
            private set
            {
                _IsComplete = value;
            }
        }

        public bool Result = false;

        public AsyncBaseObjectFileRenameResult()
        {
            IsComplete = false;
        }

        public void Wait()
        {
            while (!IsComplete)
            {
                ThreadDispatcher.ProcessDispatcherPendingTasks();
            }
        }

        void _OnComplete()
        {
            IsComplete = true;
        }

        public void OnComplete()
        {
            DispatcherHelper.UIThread.BeginInvoke(new Action(_OnComplete));
        }
    }
}
