using System;
using System.IO;

namespace HHTools.Utils
{
    public enum ELogSeverity
    {
        Debug,
        Info,
        Warning,
        Error,
        VERBOSE_LOG,
    }

    /// <summary>
    /// Receives the messages of a long task (upgraders, package import) or of the editor.
    /// </summary>
    public interface IOutputLogger
    {
        void AddMessageLog(ELogSeverity severity, string module, string message);
    }

    /// <summary>
    /// Drops every message.
    /// </summary>
    public class NullLogger : IOutputLogger
    {
        public void AddMessageLog(ELogSeverity severity, string module, string message)
        {
        }
    }

    /// <summary>
    /// Sends errors to the error output and everything else to the info output.
    /// </summary>
    public class Logger : IOutputLogger
    {
        private IOutputLogger m_Info;
        private IOutputLogger m_Error;

        public Logger(IOutputLogger info, IOutputLogger error)
        {
            m_Info = info;
            m_Error = error;
        }

        public void AddMessageLog(ELogSeverity severity, string module, string message)
        {
            (severity == ELogSeverity.Error ? m_Error : m_Info).AddMessageLog(severity, module, message);
        }
    }

    /// <summary>
    /// Appends every message, with its time, severity and module, to the log file
    /// (Editor/Local/Editor.log under the working folder at first use).
    /// </summary>
    public class FileLogger : IOutputLogger
    {
        private static FileLogger s_Instance;
        private readonly object m_Lock = new object();

        public static FileLogger Instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = new FileLogger(Path.Combine(Environment.CurrentDirectory, "Editor", "Local", "Editor.log"));
                return s_Instance;
            }
        }

        private string m_LogFilePath;

        public FileLogger(string logFilePath)
        {
            m_LogFilePath = logFilePath;
        }

        public void AddMessageLog(ELogSeverity severity, string module, string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + severity + "\t" + module + "\t" + message + Environment.NewLine;
            lock (m_Lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(m_LogFilePath));
                    System.IO.File.AppendAllText(m_LogFilePath, line);
                }
                catch (IOException)
                {
                    // The log is best effort: a locked or read-only file loses the line.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
