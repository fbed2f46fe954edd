/*
 * Lets a caller block until an asynchronous merge into a file finishes. WaitingMergeFiles passes a
 * fresh result to the file's AsyncMerge. It then pumps dispatcher tasks until the UI-thread
 * callback queued by OnComplete sets IsComplete. Finally it returns whatever ObjectList holds at
 * that point.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace HHTools
{
    public class AsyncBaseObjectMergeFileResult
    {
        public List<HHBaseObject> ObjectList;

        private bool _IsComplete;

        public bool IsComplete
        {
            get { return _IsComplete; }
            private set
            {
                _IsComplete = value;
            }
        }

        public AsyncBaseObjectMergeFileResult()
        {
            IsComplete = false;
            ObjectList = new List<HHBaseObject>();
        }

        void _OnComplete()
        {
            IsComplete = true;
        }

        public void OnComplete()
        {
            DispatcherHelper.UIThread.BeginInvoke(new Action(_OnComplete));
        }

        public static List<HHBaseObject> WaitingMergeFiles(HHBaseObjectFile file, string humanReadableBlocks)
        {
            AsyncBaseObjectMergeFileResult result = new AsyncBaseObjectMergeFileResult();
            file.AsyncMerge(humanReadableBlocks, result);

            // The flag is only set by a callback queued on the UI dispatcher, so the loop keeps
            // processing pending tasks instead of just waiting.
            while (!result.IsComplete)
            {
                ThreadDispatcher.ProcessDispatcherPendingTasks();
            }

            return result.ObjectList;
        }
    }
}
