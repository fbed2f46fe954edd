/*
 * Provides awaiter objects that a blocking caller on the UI thread hands to an asynchronous file
 * operation. The worker fills the awaiter and calls OnComplete, which does not set the flag itself
 * but posts the IsComplete change to the UI dispatcher. GetFile and Wait then loop, pumping
 * pending dispatcher tasks, until that posted change has run. The static helper returns a file
 * already cached in HHBaseObjectManager.BaseObjectFiles, or else starts the manager's creation
 * delegate and blocks on a new awaiter.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace HHTools
{
    public class AsyncBaseObjectFileResult
    {
        public Action<AsyncBaseObjectFileResult> FileNotifier;
        public object Tag = null;

        public HHBaseObjectFile File;
        
        public bool IsComplete { get; private set; }
        public AsyncBaseObjectFileResult()
        {
            File = null;
        }
        public HHBaseObjectFile GetFile()
        {
            // Returns whatever File holds once completion is seen, so the worker must assign File
            // before calling OnComplete.
            while (!IsComplete)
                ThreadDispatcher.ProcessDispatcherPendingTasks();
            return File;
        }

        private void _OnComplete()
        {
            IsComplete = true;
        }

        public void OnComplete()
        {
            // IsComplete changes only on the UI thread, when the UI dispatcher processes the
            // posted call, so a waiter sees it during one of its pumps.
            DispatcherHelper.UIThread.BeginInvoke(new Action(_OnComplete));
        }

        /// <summary>
        /// This method should be called in the main thread
        /// Get (and create if needed) a Base Object File from a name
        /// </summary> 
        public static HHBaseObjectFile BaseObjectFileAndCreateIFN(string filePath, bool enableSerialization)
        {
            if (HHBaseObjectManager.BaseObjectFiles.ContainsKey(filePath))
                return HHBaseObjectManager.BaseObjectFiles[filePath];

            AsyncBaseObjectFileResult awaiter = new AsyncBaseObjectFileResult();

            HHBaseObjectManager.Instance.BaseObjectFileAndCreateIFN(filePath, enableSerialization, awaiter);
            return awaiter.GetFile();
        }
    }

    public class AsyncBaseObjectFileSaveResult
    {
        public Action<AsyncBaseObjectFileSaveResult> FileSavedNotifier;
        public bool IsComplete { get; private set; }
        bool IsSilent;
        
        public bool IsSucceeded;

        public AsyncBaseObjectFileSaveResult(bool isSilent)
        {
            IsSilent = isSilent;
        }

        private void _OnComplete()
        {
            IsComplete = true;
        }

        public void OnComplete(bool succeed)
        {
            // IsSucceeded is set at once, before the posted completion runs, so its value is
            // already final when Wait returns.
            IsSucceeded = succeed;
            DispatcherHelper.UIThread.BeginInvoke(new Action(_OnComplete));
        }
        /// <summary>
        /// This method should be called in the main thread
        /// Wait for the completion
        /// </summary>
        public void Wait()
        {
            while (!IsComplete)
                ThreadDispatcher.ProcessDispatcherPendingTasks();
        }
    }

}
