/*
 * Runs delegates on one background STA worker thread that loops forever. Callers either queue
 * fire-and-forget tasks, which land in a staging list, or block in Invoke until the worker posts
 * their task to ResultList. Each UpdateLoop pass runs the fire-and-forget tasks, promotes staged
 * ones for the next pass, runs the blocking tasks, and updates and renders the editor backend when
 * nothing is pending. The shared lists are guarded by locking the list objects themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using HHTools.Utils;

namespace HHTools
{
    public class ThreadDispatcher : IHHDispatcher
    {
        public static bool IsUIThreadSuspended()
        {
            var dispatcher = DispatcherHelper.UIThread.GetDispatcher();
            var t = typeof(Dispatcher);
            // Reads the WPF Dispatcher's non-public _disableProcessingCount field by reflection,
            // and any positive count is reported as suspended.
            var frameField = t.GetField("_disableProcessingCount",System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var ret = (int)frameField.GetValue(dispatcher);
            return ret > 0;
        }
        public static bool ProcessDispatcherPendingTasks()
        {
            // Runs the UI thread helper with false inside a Scope, then Sleep(0) yields the time
            // slice, and the result is always true.
            using (new Scope())
                DispatcherHelper.UIThread.Run(false);
            Thread.Sleep(0);
            return true;
        }

        public int InvokeCount = 0;
        public List<HHTask> TaskList = new List<HHTask>();
        /// <summary>
        /// Holds the fire-and-forget tasks due in the current pass, while BTaskListW stages new
        /// ones so that work queued during a pass waits for the next.
        /// </summary>
        public List<HHTask> BTaskList = new List<HHTask>();
        public List<HHTask> BTaskListW = new List<HHTask>();
        public List<HHTask> ResultList = new List<HHTask>();
        /// <summary>
        /// This is static, so task IDs come from one counter shared by all dispatcher instances.
        /// </summary>
        public static int TaskCount = 0;
        public int UpdateEditors = -1;
        public bool IsInvokeRunning = false;

        public ThreadDispatcher()
        {
            //start invoker worker thread
            Thread t = new Thread(() => { while (UpdateLoop()) ; });
            // UpdateLoop always returns true, so the worker never exits, and IsBackground keeps it
            // from holding the process open.
            t.IsBackground = true;
            t.DisableComObjectEagerCleanup();
            t.Priority = ThreadPriority.Normal;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }
        public bool IsNeedToUpdateTasklist()
        {
            bool ret = false;
            lock (TaskList)
            {
                // Only waiting tasks count here, so a pending Invoke or any queued fire-and-forget
                // task suppresses the idle editor update.
                if (TaskList.Where(t => t.IsWaiting == true).Count() > 0)
                    ret = true;
            }
            lock (BTaskList)
                ret |= BTaskList.Count != 0;
            return ret;
        }
        public bool WaitEndOfTasks()
        {
            int interval = 0;
            int iter = 0;

            //wait till controls finished processing if any
            while (true)
            {
                // With interval at 0, iter > interval means the staging list was seen empty, so
                // the loop exits only after both BTaskListW and BTaskList read empty; TaskList is
                // not checked.
                iter = 0;

                lock (BTaskListW)
                    if (BTaskListW.Count <= 0) iter++;

                lock (BTaskList)
                    if (BTaskList.Count <= 0 && iter > interval) break;

                Thread.Sleep(0);
            }

            return true;
        }
        public bool UpdateLoop()
        {
            List<HHTask> taskListC;
            lock (BTaskList)
            {
                // The pending list is copied and cleared, and the copy then runs while BTaskList
                // stays locked; BeginInvoke only locks BTaskListW, so running tasks may queue more
                // work.
                taskListC = new List<HHTask>();
                taskListC.AddRange(BTaskList);
                BTaskList.Clear();

                foreach (var task in taskListC)
                {
                    try
                    {
                        if (task.IsDynamic)
                            task.Result = task.Func.DynamicInvoke(task.Args.ToArray());
                        else
                            task.Result = DirectInvoker.InvokeDirect(task.Func.Method, task.Func.Target, task.Args.ToArray());
                    }
                    catch (Exception ex)
                    {
                        // A failing fire-and-forget task is logged and the loop moves on, because
                        // no caller reads its result.
                        FileLogger.Instance.AddMessageLog(ELogSeverity.Error, "ThreadDispatcher", ex.ToString());
                    }
                }
                lock (BTaskListW)
                {
                    // Promoting staged tasks after the run means a task queued during this pass
                    // runs on the next one.
                    BTaskList.AddRange(BTaskListW);
                    BTaskListW.Clear();
                }
            }
            List<HHTask> taskList;
            lock (TaskList)
            {
                taskList = new List<HHTask>();
                taskList.AddRange(TaskList);
                TaskList.Clear();
                foreach (var task in taskList)
                {
                    try
                    {
                        if (task.IsDynamic)
                            task.Result = task.Func.DynamicInvoke(task.Args.ToArray());
                        else
                            task.Result = DirectInvoker.InvokeDirect(task.Func.Method, task.Func.Target, task.Args.ToArray());
                    }
                    catch (Exception ex)
                    {
                        FileLogger.Instance.AddMessageLog(ELogSeverity.Error, "ThreadDispatcher", ex.ToString());
                        task.Result = null;
                    }
                    if (task.IsWaiting)
                        lock (ResultList) ResultList.Add(task);
                }
            }

            // idle optimisation
            if (UpdateEditors <= 0 && IsNeedToUpdateTasklist() == false)
            {
               // This runs only when UpdateEditors is 0 or below and no work is queued, so tasks
               // just promoted from staging skip rendering for this pass.
               EditorBackend.Update();
               EditorBackend.Render();
            }


            HHTools.Controls.OutputLog.Instance.m_Output.RefreshIFN();

            return true;
        }
        public object QueryResult(HHTask t)
        {
            // Busy-waits with no timeout; if the delegate throws on the worker, the task is still
            // added here with a null result.
            while (true)
            {
                lock (ResultList)
                {
                    foreach (var task in ResultList)
                    {
                        if (task == t)
                        {
                            ResultList.Remove(task);
                            return task.Result;
                        }
                    }
                }
            }
        }
        public object InvokeIFN(Delegate methode, params object[] args)
        {
            // CheckAccess negates the application dispatcher's check, so callers off that thread
            // run the delegate inline while the application thread queues it through Invoke.
            if (CheckAccess())
                return methode.DynamicInvoke(args.ToArray());
            return Invoke(methode, args);
        }
        public object Invoke(Delegate methode, params object[] args)
        {
            HHTools.Utils.PerfTimer timer = new Utils.PerfTimer();
            timer.Start();

            object ret = null;
            //lock UI action
            var t = new HHTask(TaskCount, methode, true, false, args);
            Interlocked.Increment(ref TaskCount);

            lock (TaskList)
            {
                IsInvokeRunning = true;
                TaskList.Add(t);
            }
            // This blocks the caller until the worker has run this exact task instance.
            ret = QueryResult(t);
            IsInvokeRunning = false;
            timer.Stop();

            timer.GetDuration();

            InvokeCount++;
            return ret;
        }
        public object BeginDynamicInvoke(Delegate methode, params object[] args)
        {
            lock (BTaskListW)
            {
                // This is the dynamic variant of BeginInvoke, and both return null at once with no
                // way to read the result.
                BTaskListW.Add(new HHTask(TaskCount, methode, false,true, args));
                Interlocked.Increment(ref TaskCount);
            }
            return null;
        }
        public object BeginInvoke(Delegate methode, params object[] args)
        {
            lock (BTaskListW)
            {
                BTaskListW.Add(new HHTask(TaskCount, methode,false,false,args));
                Interlocked.Increment(ref TaskCount);
            }
            return null;
        }
       
        public bool CheckAccess()
        {
            return !System.Windows.Application.Current.Dispatcher.CheckAccess();
        }
    }
}
