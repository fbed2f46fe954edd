/*
 * Runs queued delegates and editor events on the WPF UI thread from a background-priority timer
 * with a zero interval. BeginInvoke from any thread appends to a write list, and each Run moves
 * that list into BTaskList at its end. A queued task therefore runs on the following Run, where it
 * is moved into BTaskListToExec and invoked. SendEvent builds ordered event declarations that the
 * outermost Run hands to registered editors, and particle trace reports queued through
 * AddParticleTraceReport are applied to their editor on the same pass. DispatcherHelper picks
 * between this dispatcher and the worker ThreadDispatcher. ActionsRunning's counter must be zero
 * for events to be processed, while Scope and BlockedScope raise the worker's UpdateEditors
 * counter for their lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Media.Animation;
using System.Dynamic;
using System.ComponentModel;
using HHTools.File;
using HHTools.Editors;
using ICSharpCode.AvalonEdit;
using HHTools;
using HHTools.Utils;

namespace HHTools
{
    public class CustomUIDispatcher : IHHDispatcher
    {
        /// <summary>
        /// Static, so constructing another CustomUIDispatcher replaces the dispatcher used by every
        /// instance's CheckAccess, Invoke and GetDispatcher.
        /// </summary>
        public static Dispatcher _UIThread = null;
        /// <summary>
        /// Id handed to the next HHTask by BeginInvoke; shared by all instances, read and then
        /// incremented with Interlocked.
        /// </summary>
        public static int TaskCount = 0;

        /// <summary>
        /// Write list: BeginInvoke appends here from any thread under its lock, and Run moves its
        /// contents into BTaskList at the end of each pass.
        /// </summary>
        public List<HHTask> BTaskListW;
        /// <summary>
        /// Tasks moved here by the previous Run; the next Run transfers them to BTaskListToExec and
        /// invokes them.
        /// </summary>
        public List<HHTask> BTaskList;
        /// <summary>
        /// Tasks being executed. Nested Run calls add to it too, and only the outermost Run clears
        /// it, so the Executed flag is what keeps a task from running twice.
        /// </summary>
        public List<HHTask> BTaskListToExec = new List<HHTask>();

        DispatcherTimer DispatcherTimer;

        public class SEventMessage
        {
            /// <summary>
            /// Filled in the constructor when the object already exists, or later by OnObjectNotify
            /// once the asynchronous lookup completes; null until then.
            /// </summary>
            private HHBaseObject BaseObject = null;
            public string ObjectName;
            public string Message;
            public uint MsgTypeID;

            /// <summary>
            /// Returns the resolved object, or null while it is still unresolved.
            /// </summary>
            public HHBaseObject GetObject()
            {
                if (BaseObject != null)
                {
                    return BaseObject;
                }
                if (string.IsNullOrEmpty(ObjectName))
                {
                    return BaseObject;
                }
                return null;
            }

            public SEventMessage(uint msgID, string objName, string msg)
            {
                ObjectName = objName;
                Message = msg;
                MsgTypeID = msgID;

                // Known objects are taken directly from the registry; otherwise creation is
                // requested and OnObjectNotify stores the result when it arrives, so GetObject may
                // return null until then.
                if (HHBaseObjectManager.BaseObjects.ContainsKey(ObjectName))
                {
                    BaseObject = HHBaseObjectManager.BaseObjects[ObjectName];
                }
                else
                {
                    AsyncBaseObjectResult Result = new AsyncBaseObjectResult();
                    Result.ObjectNotifier = OnObjectNotify;
                    HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(ObjectName, Result);
                }
            }

            void OnObjectNotify(AsyncBaseObjectResult res)
            {
                BaseObject = res.Object;
            }
        }

        /// <summary>
        /// One editor event: a SendEvent call with msgID 1 opens it, and follow-up messages are
        /// attached to it. Executed marks it as sent, superseded or padding, so processing skips
        /// it.
        /// </summary>
        public class SEventDeclaration
        {
            public string FullPathEditor;
            public bool Executed;
            public List<SEventMessage> Messages;
            /// <summary>
            /// Order id of the opening message; a follow-up message must carry this id plus one to
            /// be attached.
            /// </summary>
            public uint MsgOrderID;

            public SEventDeclaration(string fullPathEditor, uint msgOrderID)
            {
                MsgOrderID = msgOrderID;
                Executed = false;
                FullPathEditor = fullPathEditor;
                Messages = new List<SEventMessage>();
            }
        }

        /// <summary>
        /// When order ids arrive in sequence, the declaration with order id N sits at index N -
        /// _CurrentProcessMSGID; SendEvent's padding and follow-up lookup depend on that layout.
        /// </summary>
        List<SEventDeclaration> EventsToProcess = new List<SEventDeclaration>();
        /// <summary>
        /// Order id that index 0 of EventsToProcess stands for; advanced by the list's count
        /// whenever ProcessEventsIFN clears it.
        /// </summary>
        uint _CurrentProcessMSGID = 0;

        public CustomUIDispatcher(Dispatcher current)
        {
            _UIThread = current;
            BTaskList = new List<HHTask>();
            BTaskListW = new List<HHTask>();

            // Background priority with a zero interval keeps the timer ticking whenever
            // higher-priority UI work allows, so Run is driven continuously once Start is called.
            DispatcherTimer = new DispatcherTimer(DispatcherPriority.Background);
            DispatcherTimer.Tick += dispatcherTimer_Tick;
            DispatcherTimer.Interval = new TimeSpan(0, 0, 0);
        }

        public void Start()
        {
            DispatcherTimer.Start();
        }

        public Dispatcher GetDispatcher()
        {
            return _UIThread;
        }

        public bool CheckAccess()
        {
            return _UIThread.CheckAccess();
        }

        /// <summary>
        /// Synchronous and sent straight to the WPF dispatcher, bypassing the task lists that
        /// BeginInvoke feeds, so it does not wait behind queued tasks.
        /// </summary>
        public object Invoke(Delegate methode, params object[] args)
        {
            return _UIThread.Invoke(methode, args);
        }

        /// <summary>
        /// RunIFP skips the pass when a Run is already in progress; Sleep(0) then yields the rest
        /// of the time slice.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, object e)
        {
            RunIFP();
            Thread.Sleep(0);
        }

        /// <summary>
        /// Queues rather than invokes: the task runs on the UI thread during the Run after the next
        /// list swap. The call returns null at once, so the caller gets no result.
        /// </summary>
        public object BeginInvoke(Delegate methode, params object[] args)
        {
            lock (BTaskListW)
            {
                BTaskListW.Add(new HHTask(TaskCount, methode, false, false, args));
                Interlocked.Increment(ref TaskCount);
            }
            return null;
        }

        /// <summary>
        /// Number of Run calls currently in progress; nested calls use it to skip the event phase
        /// and leave BTaskListToExec alone.
        /// </summary>
        static int _UpdateDeps = 0;
        /// <summary>
        /// Tasks transferred for execution but not yet invoked.
        /// </summary>
        static int _NbPendingTasks = 0;


        /// <summary>
        /// True once every transferred task has been invoked; tasks still waiting in BTaskListW or
        /// BTaskList are not counted.
        /// </summary>
        public bool IsReady()
        {
            if (_NbPendingTasks <= 0) return true;
            return false;
        }

        /// <summary>
        /// Spins, yielding the time slice, until both the write list and BTaskList are empty;
        /// Counter records the first check so both are tested in one iteration. Tasks already moved
        /// to BTaskListToExec are not waited on, and only Run empties these lists.
        /// </summary>
        public bool WaitEndOfTasks()
        {
            int Counter;
            while (true)
            {
                Counter = 0;
                lock (BTaskListW)
                {
                    if (BTaskListW.Count <= 0) ++Counter;
                }

                lock (BTaskList)
                {
                    if (BTaskList.Count <= 0 && Counter > 0) break;
                }

                Thread.Sleep( 0 );
            }
            return true;
        }

        /// <summary>
        /// Callable from any thread; only the newest report queued before the next pass is applied.
        /// </summary>
        public static void AddParticleTraceReport(string resourcePath, string report, string mediumList)
        {
            lock (_ParticleTraceReportList)
            {
                _ParticleTraceReportList.Add(new STraceReportMessage(resourcePath, report, mediumList));
            }
        }

        /// <summary>
        /// msgID 1 opens a new declaration for fullPathEditor; any other msgID is a follow-up
        /// attached to the declaration whose order id is one less.
        /// </summary>
        public void SendEvent(string fullPathEditor, uint msgID, string objName, string msg, uint msgOrderID)
        {
            lock (EventsToProcess)
            {
                if (msgID == 1)
                {
                    // A newer opening message supersedes earlier unsent declarations for the same
                    // editor by marking them executed.
                    foreach (SEventDeclaration Event in EventsToProcess)
                    {
                        if (Event.FullPathEditor == fullPathEditor && Event.MsgOrderID < msgOrderID)
                        {
                            Event.Executed = true;
                        }
                    }

                    // Example: with _CurrentProcessMSGID 10, an empty list and msgOrderID 13, Idx
                    // is 3, so placeholders for ids 10, 11 and 12 are added as already executed
                    // and the new declaration lands at index 3.
                    int Idx = (int)(msgOrderID - _CurrentProcessMSGID);
                    // When Idx does not exceed the count, no padding is needed and the declaration
                    // is appended.
                    if(Idx <= EventsToProcess.Count)
                    {
                        EventsToProcess.Add(new SEventDeclaration(fullPathEditor, msgOrderID));
                    }
                    else
                    {
                        while (EventsToProcess.Count < Idx)
                        {
                            EventsToProcess.Add(new SEventDeclaration(string.Empty, _CurrentProcessMSGID + (uint)EventsToProcess.Count) { Executed = true });
                        }
                        EventsToProcess.Add(new SEventDeclaration(fullPathEditor, msgOrderID));
                    }
                }
                else
                {
                    // Example: with _CurrentProcessMSGID 10 and the declaration for id 13 at index
                    // 3, a follow-up carrying id 14 gives Idx 3 and matches. Messages that miss
                    // the range or the id check are dropped.
                    int Idx = (int)msgOrderID - ((int)_CurrentProcessMSGID + 1);
                    if(Idx >= 0 && Idx < EventsToProcess.Count && EventsToProcess[Idx].MsgOrderID == (msgOrderID - 1))
                    {
                        EventsToProcess[Idx].Messages.Add(new SEventMessage(msgID, objName, msg));
                    }
                }
            }
        }

        /// <summary>
        /// Sends pending declarations to their editors, then empties the list. While ActionsRunning
        /// reports actions in progress it returns at once and the events wait for a later pass.
        /// </summary>
        void ProcessEventsIFN(bool processEvents)
        {
            // The Scope raises the worker's UpdateEditors counter for the whole pass when a worker
            // thread exists.
            using (Scope Scope = new Scope())
            {
                if ( !ActionsRunning.None() )
                {
                    return;
                }

                lock (EventsToProcess)
                {
                    foreach (SEventDeclaration Event in EventsToProcess)
                    {
                        // Process open editor/object event only !
                        if (!Event.Executed && AbstractEditorManager.m_RegisteredEditors.ContainsKey(Event.FullPathEditor))
                        {
                            List<SEventMessage> Msgs = Event.Messages;
                            // Any message whose object is being or has been destroyed cancels the
                            // whole declaration; messages whose object is still unresolved do not.
                            bool Abort = false;
                            foreach(SEventMessage Msg in Msgs)
                            {
                                var obj = Msg.GetObject();
                                if(obj != null)
                                {
                                    Abort = obj.IsDestroying || obj.IsDestroyed;
                                    if (Abort) break;
                                }
                            }

                            if(Abort)
                            {
                                Event.Executed = true;
                            }
                            else
                            {
                                // Editors that are not BaseEditor instances get nothing, but the
                                // declaration is still marked executed.
                                BaseEditor Editor = AbstractEditorManager.m_RegisteredEditors[Event.FullPathEditor] as BaseEditor;
                                if (Editor != null)
                                {
                                    Editor.SendEvent(Event);
                                }
                                Event.Executed = true;
                            }
                        }
                    }

                    // Advancing by the count keeps order ids mapped to indices after the clear:
                    // processing ids 10 to 13 gives a new base of 14. Unsent declarations, such as
                    // those for editors that are not open, are discarded here.
                    _CurrentProcessMSGID += (uint)EventsToProcess.Count;
                    EventsToProcess.Clear();
                }
            }
        }

        /// <summary>
        /// Raw particle trace report queued for the UI pass; its text stays unparsed until
        /// ProcessTraceReportsIFP.
        /// </summary>
        public struct STraceReportMessage
        {
            public STraceReportMessage(string resourcePath, string report, string mediumList)
            {
                ResourcePath = resourcePath;
                Report = report;
                MediumList = mediumList;
            }

            public string ResourcePath;
            public string Report;
            public string MediumList;
        }

        /// <summary>
        /// Shared across threads; every access takes its lock.
        /// </summary>
        static List<STraceReportMessage> _ParticleTraceReportList = new List<STraceReportMessage>();

        /// <summary>
        /// Applies only the last queued report and discards the rest. The report is
        /// newline-separated: a name line, three count lines (source pages, source particles, hit
        /// particles), then one field per line as name|type|value. At least five lines are needed
        /// to parse anything; otherwise the counts stay "0".
        /// </summary>
        public static void ProcessTraceReportsIFP()
        {
            lock (_ParticleTraceReportList)
            {
                if (_ParticleTraceReportList.Count > 0)
                {
                    {
                        STraceReportMessage Msg = _ParticleTraceReportList[_ParticleTraceReportList.Count - 1];

                        if (!string.IsNullOrEmpty(Msg.ResourcePath))
                        {
                            // Reports for a resource without an open ParticleEditor are dropped by
                            // the Clear below.
                            ParticleEditor Editor = AbstractEditorManager.FindFromResourcePath(Msg.ResourcePath) as ParticleEditor;
                            if (Editor != null)
                            {
                                List<FieldReportData> SrcReportData = new List<FieldReportData>();
                                // src page count / particle / hitcount
                                string srcPageCount = "0";
                                string srcParticleCount = "0";
                                string hitParticleCount = "0";
                                if (!string.IsNullOrEmpty(Msg.Report))
                                {
                                    string[] ReportSplitted = Msg.Report.Split('\n');
                                    List<string> Report = ReportSplitted.ToList<string>();

                                    // Example: the five lines n, 2, 150, 40 and m_Pos|Float3|0
                                    // give the counts "2", "150" and "40" and one field entry.
                                    if (Report.Count >= 5)
                                    {
                                        string Name = Report[0];
                                        srcPageCount = Report[1];
                                        srcParticleCount = Report[2];
                                        hitParticleCount = Report[3];

                                        // remove 4 firsts
                                        Report.RemoveAt(0);
                                        Report.RemoveAt(0);
                                        Report.RemoveAt(0);
                                        Report.RemoveAt(0);

                                        foreach (string Line in Report)
                                        {
                                            if (!string.IsNullOrEmpty(Line))
                                            {
                                                FieldReportData SourceRptData = new FieldReportData();
                                                string[] Datas = Line.Split('|');
                                                // A non-empty line with fewer than three parts still
                                                // adds an entry with default values.
                                                if (Datas.Count() > 2)
                                                {
                                                    //"m_Name|PersistentString|Scene_/root/root/medium"
                                                    SourceRptData.FieldName = Datas[0];
                                                    SourceRptData.RealType = Datas[1];
                                                    SourceRptData.Value = Datas[2];
                                                }

                                                SrcReportData.Add(SourceRptData);
                                            }
                                        }
                                    }
                                }

                                List<string> Lines = null;
                                // A null medium list is passed on as null lines, while an empty
                                // string yields one empty line.
                                if (Msg.MediumList != null)
                                {
                                    string[] MediumListSplitted = Msg.MediumList.Split('\n');
                                    Lines = MediumListSplitted.ToList<string>();
                                }

                                // RefreshReport receives the parsed fields and medium lines before
                                // the three counts are set.
                                Editor.ToolTraceReport.RefreshReport(ref SrcReportData, ref Lines);
                                Editor.ToolTraceReport.SourcePageCount = srcPageCount;
                                Editor.ToolTraceReport.SourcePageParticleCount = srcParticleCount;
                                Editor.ToolTraceReport.HitParticleCount = hitParticleCount;
                            }
                        }
                    }
                    _ParticleTraceReportList.Clear();
                }
            }
        }

        // Ret true if processed
        public bool RunIFP()
        {
            // Returns false without doing anything when called from inside a running Run, for
            // example from a task that Run is invoking.
            if (_UpdateDeps > 0) return false;
            return Run(true);
        }

        /// <summary>
        /// Only the outermost call processes events and, when processEvents is true, updates
        /// modules and applies trace reports. Every call then invokes the tasks in BTaskList and
        /// finally moves newly queued BeginInvoke tasks into BTaskList for the next call. The
        /// finally block restores _UpdateDeps even when a task throws.
        /// </summary>
        public bool Run(bool processEvents)
        {
            // Counted before the check, so a Run started from a task or from another thread sees a
            // value above 1 and skips the event phase.
            Interlocked.Increment(ref _UpdateDeps);
            try
            {

            if (_UpdateDeps <= 1)
            {
                ProcessEventsIFN(true);

                if (processEvents)
                {
                    foreach (var module in UpdatableModule.UpdatableModules)
                    {
                        module.UpdateIFN();
                    }

                    ProcessTraceReportsIFP();
                }
            }

            // Locks are taken in the order BTaskList, BTaskListToExec, BTaskListW; taking them in
            // another order elsewhere could deadlock with this block.
            lock (BTaskList)
            {
                lock (BTaskListToExec)
                {
                    if (BTaskList.Count > 0)
                    {
                        using (new Scope())
                        {
                            _NbPendingTasks += BTaskList.Count;
                            BTaskListToExec.AddRange(BTaskList);
                            BTaskList.Clear();

                            // Iterating a copy lets a nested Run, started by an invoked task, add
                            // to BTaskListToExec without breaking this loop.
                            var removedItemIndices = new List<HHTask>(BTaskListToExec);
                            foreach (var item in removedItemIndices)
                            {
                                if (!item.Executed)
                                {
                                    // Set before invoking, so a nested Run that finds this task in
                                    // BTaskListToExec does not invoke it again.
                                    item.Executed = true;

                                    // Non-dynamic tasks go through DirectInvoker with the
                                    // delegate's method and target; dynamic ones use
                                    // Delegate.DynamicInvoke.
                                    if (item.IsDynamic == false)
                                        item.Result = DirectInvoker.InvokeDirect(item.Func.Method, item.Func.Target, item.Args.ToArray());
                                    else
                                        item.Result = item.Func.DynamicInvoke(item.Args.ToArray());

                                    Interlocked.Decrement(ref _NbPendingTasks);
                                }
                            }
                        }   
                    }

                    // Only the outermost Run clears the executed list; nested calls leave it so
                    // the outer loop's Executed bookkeeping stays in place.
                    if(_UpdateDeps == 1)
                    {
                        BTaskListToExec.Clear();
                    }

                    // Moving the write list last means tasks queued during this pass, including
                    // those queued by the tasks just run, wait for the next Run.
                    lock (BTaskListW)
                    {
                        BTaskList.AddRange(BTaskListW);
                        BTaskListW.Clear();
                    }
                }
            }

            }
            finally
            {
                Interlocked.Decrement(ref _UpdateDeps);
            }
            return true;
        }
    }

    /// <summary>
    /// What the engine worker and the UI queue have in common: calls run on their thread.
    /// </summary>
    public interface IHHDispatcher
    {
        object Invoke(Delegate methode, params object[] args);
        /// <summary>
        /// CustomUIDispatcher queues the call and returns null, so a result is only available
        /// through Invoke.
        /// </summary>
        object BeginInvoke(Delegate methode, params object[] args);
    }

    /// <summary>
    /// Chooses between the UI dispatcher and the worker ThreadDispatcher. PKThread stays null
    /// unless CreateDispatcher is called with threaded mode.
    /// </summary>
    public static class DispatcherHelper
    {
        public static ThreadDispatcher PKThread;

        public static bool m_IsThreaded = false;

        public static void CreateDispatcher( bool isThreaded )
        {
            m_IsThreaded = isThreaded;

            if (isThreaded)
            {
                PKThread = new ThreadDispatcher();
            }
        }

        /// <summary>
        /// Starts only the UI dispatcher's timer; no worker thread is started here.
        /// </summary>
        public static void Start()
        {
            UIThread.Start();
        }

        /// <summary>
        /// The thread that runs the engine: the worker in threaded mode, else the UI thread.
        /// </summary>
        public static IHHDispatcher HHDispatcher
        {
            get { return m_IsThreaded ? (IHHDispatcher)PKThread : UIThread; }
        }

        /// <summary>
        /// The dispatcher of the calling thread (the engine worker or the UI thread).
        /// </summary>
        public static IHHDispatcher GetCurrentDispatcher()
        {
            return PKThread != null && PKThread.CheckAccess() ? (IHHDispatcher)PKThread : UIThread;
        }

        /// <summary>
        /// The static initializer reads Application.Current, so a WPF Application must exist before
        /// DispatcherHelper is first used.
        /// </summary>
        public static CustomUIDispatcher UIThread = new CustomUIDispatcher(Application.Current.Dispatcher);
    }

    /// <summary>
    /// Counts actions in progress; while the count is non-zero, CustomUIDispatcher holds back
    /// editor events.
    /// </summary>
    public static class ActionsRunning
    {
        private static int m_Interlocked = 0;

        public static void IncrementInterlocked()
        {
            Interlocked.Increment(ref m_Interlocked);
        }

        public static void DecrementInterlockedIFP()
        {
            // Skips the decrement when the count is already zero, so an unmatched call does not
            // push it below zero.
            if (m_Interlocked > 0)
            {
                DecrementInterlocked();
            }
        }

        public static void DecrementInterlocked()
        {
            Interlocked.Decrement(ref m_Interlocked);
        }

        /// <summary>
        /// Blocks the caller, repeatedly calling ThreadDispatcher.ProcessDispatcherPendingTasks,
        /// until every increment has been matched by a decrement.
        /// </summary>
        public static void WaitForNone()
        {
            while (!None())
            {
                ThreadDispatcher.ProcessDispatcherPendingTasks();
            }
        }

        public static bool None()
        {
            return m_Interlocked == 0;
        }
    }

    /// <summary>
    /// Holds the worker's UpdateEditors counter up between construction and Dispose and does
    /// nothing without a worker thread. Only Dispose lowers the counter, so the Scope must be
    /// disposed, as in a using block.
    /// </summary>
    public sealed class Scope : IDisposable
    {
        public Scope()
        {
            if (DispatcherHelper.PKThread != null)
            {
                Interlocked.Increment(ref DispatcherHelper.PKThread.UpdateEditors);
            }
        }

        ~Scope()
        {
        }

        public void Dispose()
        {
            if (DispatcherHelper.PKThread != null)
            {
                Interlocked.Decrement(ref DispatcherHelper.PKThread.UpdateEditors);
            }
        }
    }

    /// <summary>
    /// Works like Scope, except the increment runs through a synchronous Invoke on the worker
    /// thread, so the constructor blocks until the worker executes it; the decrement in Dispose
    /// runs directly on the caller's thread.
    /// </summary>
    public sealed class BlockedScope : IDisposable
    {
        public BlockedScope()
        {
            if (DispatcherHelper.PKThread != null)
            {
                DispatcherHelper.PKThread.Invoke(new Func<string, bool>(IncUpdateEditors), new object[] { "flute" });
            }
        }

        ~BlockedScope()
        {
        }

        /// <summary>
        /// The string argument is ignored; it only gives the method the Func&lt;string, bool&gt;
        /// shape used by the constructor.
        /// </summary>
        public bool IncUpdateEditors(string unused)
        {
            Interlocked.Increment(ref DispatcherHelper.PKThread.UpdateEditors);
            return true;
        }

        public void Dispose()
        {
            if (DispatcherHelper.PKThread != null)
            {
                Interlocked.Decrement(ref DispatcherHelper.PKThread.UpdateEditors);
            }
        }
    }
}
