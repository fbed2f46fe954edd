/*
 * Tracks one editor session and reports usage statistics over HTTP. StartNewSession writes a stats
 * file holding a StatsInfos with Crash set to true, and a timer rewrites it every 30 seconds.
 * TerminateSession clears Crash, sends the session request and deletes the file. If the editor
 * stops without TerminateSession, the file stays with Crash true. CheckForPreviousCrashAndSendIFN
 * later reads that file, reports the session and deletes it. The timer thread and the session
 * methods lock m_StatsInfos.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Timers;
using System.Xml.Serialization;
using System.IO;

using HHTools.Resources;
using HHTools.Helper;

namespace HHTools.WebStats
{
    public class EditorWebStats
    {
        /// <summary>
        /// The finalizer stops the timer and closes the stream but does not delete the file, so the
        /// file remains on disk.
        /// </summary>
        ~EditorWebStats()
        {
            StopTimerIFN();
            CloseFileStreamIFN();
        }

        /// <summary>
        /// The IFN helpers act only when the object exists and then null the field, so calling them
        /// twice does nothing more.
        /// </summary>
        private void CloseFileStreamIFN()
        {
            if (m_FileStream != null)
            {
                m_FileStream.Close();
                m_FileStream = null;
            }
        }
        private void StopTimerIFN()
        {
            if (m_UpdateTimer != null)
            {
                m_UpdateTimer.Stop();
                m_UpdateTimer = null;
            }
        }

        /// <summary>
        /// It returns at once while a session is active, with an open stream or a running timer, so
        /// it never deletes the current session's file.
        /// </summary>
        public void CheckForPreviousCrashAndSendIFN()
        {
            if (m_FileStream != null || m_UpdateTimer != null)
                return;

            m_StatsInfos = null;

            if (System.IO.File.Exists(m_StatsFilePath))
            {
                try
                {
                    // A missing, unreadable or malformed file leaves m_StatsInfos null, so nothing
                    // is reported.
                    using (StreamReader streamReader = new StreamReader(m_StatsFilePath))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(StatsInfos));
                        m_StatsInfos = xmlSerializer.Deserialize(streamReader) as StatsInfos;
                    }
                }
                catch (Exception)
                { }
            }

            // Only a file still marked Crash is reported; any other readable file is deleted
            // without a report.
            if (m_StatsInfos != null && m_StatsInfos.Crash)
            {
                // This sends synchronously on the calling thread, and the request reads the
                // m_StatsInfos just loaded.
                BuildHttpSessionRequest(Editor.UserInfos, Editor.IsDeveloperVersion);
            }

            DeleteStatsFile();
        }
        public void StartNewSession(string packName)
        {
            // The start time is kept so every later SetUtilizationTime call measures from this
            // point.
            m_StartupDate = DateTime.Now;
            m_StatsInfos = new StatsInfos();
            m_StatsInfos.PackName = packName;

            try
            {
                // File.Create truncates any existing file and keeps it open in m_FileStream for
                // the whole session. If creation fails, the session runs with no file and no
                // timer.
                m_FileStream = System.IO.File.Create(m_StatsFilePath);
            }
            catch (Exception)
            { }

            // The first write, with Crash true, happens before the timer starts, so even a crash
            // within the first 30 seconds leaves a file to report.
            WriteStatsFile();

            if (m_FileStream != null && m_FileStream.CanWrite)
            {
                m_UpdateTimer = new System.Timers.Timer();
                // The interval is 30000 ms, so the file is refreshed every 30 seconds. Elapsed
                // runs on a thread-pool thread, which is why the handlers lock m_StatsInfos.
                m_UpdateTimer.Interval = 30000;
                m_UpdateTimer.Elapsed += new System.Timers.ElapsedEventHandler(_TimerUpdate);
                m_UpdateTimer.Start();
            }
        }
        public void TerminateSession()
        {
            if (m_StatsInfos == null)
                return;

            // The timer is stopped before Crash is cleared and the final time is computed.
            StopTimerIFN();

            lock (m_StatsInfos)
            {
                m_StatsInfos.Crash = false;
                // The file is not rewritten here: the cleared flag and final time go only into the
                // request, and the file is deleted just after.
                UpdateStatsFile();
            }

            BuildHttpSessionRequest(Editor.UserInfos, Editor.IsDeveloperVersion);

            DeleteStatsFile();
        }

        /// <summary>
        /// Counts every registered file entry by resource type, skipping Texture entries whose name
        /// ends in ".pkfx". The type's integer value indexes ResourceCount, so it must be below 13.
        /// </summary>
        public void SendPackInfos(string packName)
        {
            PackInfos packInfos = new PackInfos();
            packInfos.Key = packName.GetHashCode();
            foreach (var item in ContentBrowser.Instance.ViewModel.ContentItems.m_RegisteredEntries)
            {
                if (item.Value.IsFile)
                {
                    if (item.Value.ResourceTypeID != EResourceType.Texture || !item.Value.NameRes.EndsWith(".pkfx"))
                        packInfos.ResourceCount[(int)item.Value.ResourceTypeID]++;
                }
            }

            // Counting runs on the caller's thread; only building and sending the request runs in
            // the task.
            Task.Factory.StartNew(() =>
            {
                BuildHttpPackInfosRequest(Editor.UserInfos, Editor.IsDeveloperVersion, packInfos);
            });
        }

        public void IncrementOpenedFX()
        {
            if (m_StatsInfos == null)
                return;

            lock (m_StatsInfos)
            {
                m_StatsInfos.OpenedFX++;
            }
        }

        /// <summary>
        /// Refreshes the usage time and rewrites the whole file under the lock, so
        /// IncrementOpenedFX and TerminateSession cannot change the infos mid-write.
        /// </summary>
        private void _TimerUpdate(object sender, ElapsedEventArgs e)
        {
            if (m_StatsInfos == null)
                return;

            lock (m_StatsInfos)
            {
                UpdateStatsFile();
                WriteStatsFile();
            }
        }

        private void UpdateStatsFile()
        {
            if (m_StatsInfos != null)
            {
                m_StatsInfos.SetUtilizationTime(m_StartupDate);
            }
        }
        private void WriteStatsFile()
        {
            if (m_FileStream != null && m_FileStream.CanWrite)
            {
                try
                {
                    m_FileStream.SetLength(0); // Clear the stream before rewriting to avoid reading ending the file with legacy not overwritten characters
                    // The runtime type is StatsInfos, matching the typeof used when the file is
                    // read back.
                    XmlSerializer xmlSerializer = new XmlSerializer(m_StatsInfos.GetType());
                    xmlSerializer.Serialize(m_FileStream, m_StatsInfos);
                }
                catch (Exception)
                { }
            }
        }
        private void DeleteStatsFile()
        {
            // The stream is closed first because the handle opened by File.Create would make the
            // delete fail.
            CloseFileStreamIFN();

            if (System.IO.File.Exists(m_StatsFilePath))
            {
                try
                {
                    System.IO.File.Delete(m_StatsFilePath);
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Returns the server reply, or null on "KO" or on any exception. An "ID" reply clears the
        /// user ID and retries with the same infos, recursing once for each such reply.
        /// </summary>
        public string BuildHttpRegistrationRequest(HHTools.Helper.RegistrationInfos userInfos, bool isDeveloperVersion)
        {
            try
            {
                EditorHttpRegistrationRequest request = new EditorHttpRegistrationRequest(userInfos, isDeveloperVersion);
                request.FillPostData();
                string response = request.SendAndReceive();

                if (response == "ID")
                {
                    // wrong user ID
                    userInfos.ID = null;
                    return BuildHttpRegistrationRequest(userInfos, isDeveloperVersion);
                }
                else if (response == "KO")
                {
                    // Something went wrong
                    return null;
                }
                else
                {
                    return response;
                }
            }
            catch (Exception)
            { }

            return null;
        }
        /// <summary>
        /// The hardware send is started and its result is not awaited. Only exceptions thrown while
        /// building the request or starting the send are caught.
        /// </summary>
        public void BuildHttpHardwareInfosRequest(HHTools.Helper.RegistrationInfos userInfos, bool isDeveloperVersion)
        {
            try
            {
                HHTools.WebStats.EditorHttpHardwareInfosRequest request = new HHTools.WebStats.EditorHttpHardwareInfosRequest(userInfos, isDeveloperVersion);
                request.FillPostData();
                request.SendAndReceiveAsync();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Sends m_StatsInfos as it stands, so callers must set or load it first.
        /// </summary>
        private void BuildHttpSessionRequest(RegistrationInfos userInfos, bool isDeveloperVersion)
        {
            try
            {
                EditorHttpSessionRequest request = new EditorHttpSessionRequest(userInfos, isDeveloperVersion);
                request.FillPostData(m_StatsInfos);
                // We don't want to treat the received response
                request.SendAndReceive();
            }
            catch (Exception)
            { }
        }
        private void BuildHttpPackInfosRequest(HHTools.Helper.RegistrationInfos userInfos, bool isDeveloperVersion, PackInfos packInfos)
        {
            try
            {
                HHTools.WebStats.EditorHttpPackInfosRequest request = new HHTools.WebStats.EditorHttpPackInfosRequest(userInfos, isDeveloperVersion);
                request.FillPostData(packInfos);
                request.SendAndReceiveAsync();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// XmlSerializer stores its public fields in the stats file. Crash starts true, so any file
        /// written before TerminateSession marks the session as crashed.
        /// </summary>
        public class StatsInfos
        {
            public uint OpenedFX = 0;
            public void SetUtilizationTime(DateTime startTime)
            {
                TimeSpan time = System.DateTime.Now - startTime;

                // Hours are total hours, and minutes and seconds are not zero-padded: 1 day 2 h 5
                // min 7 s gives "26:5:7".
                UtilizationTime = string.Format("{0}:{1}:{2}", (int)time.TotalHours, time.Minutes, time.Seconds);
            }

            public string PackName = "";
            public String UtilizationTime = "";
            public bool Crash = true;
        }

        public class PackInfos
        {
            public int Key;
            /// <summary>
            /// Indexed by the resource type's integer value; its 13 entries match the 13 keys
            /// posted by EditorHttpPackInfosRequest.
            /// </summary>
            public uint[] ResourceCount;

            public PackInfos()
            {
                ResourceCount = new uint[13];
            }

        }

        /// <summary>
        /// The path is relative, so the file is created in the process's current directory.
        /// </summary>
        private string m_StatsFilePath = "statsfile";
        private StatsInfos m_StatsInfos;
        private DateTime m_StartupDate;
        private FileStream m_FileStream;
        private System.Timers.Timer m_UpdateTimer;
    }
}
