/*
 * Appends lines to a log file only while LoggerFileName is set, opening the file lazily on the
 * first write and passing every writer access through one lock. Changing the name closes the open
 * writer so the next Log opens the new file. A write failure drops the writer, so the next call
 * tries to open it again.
 */
using System;
using System.IO;
using System.Text;

namespace LandaNix
{
    /// <summary>
    /// 日志。设置了 LoggerFileName 才写入文件。
    /// </summary>
    public static class Logger
    {
        private static readonly object _Lock = new object();
        private static StreamWriter _Writer;
        private static string _LoggerFileName;

        public static string LoggerFileName
        {
            get { return _LoggerFileName; }
            set
            {
                lock (_Lock)
                {
                    // Closed under the lock so no Log call writes to a writer that is being
                    // replaced.
                    CloseWriter();
                    _LoggerFileName = value;
                }
            }
        }

        public static void Log(string message, bool withTime)
        {
            lock (_Lock)
            {
                // A null or empty name turns logging off; messages are dropped, not buffered.
                if (string.IsNullOrEmpty(_LoggerFileName))
                {
                    return;
                }
                try
                {
                    if (_Writer == null)
                    {
                        // Append mode with FileShare.ReadWrite lets the file grow across runs and
                        // be read while open; AutoFlush writes each line out at once.
                        _Writer = new StreamWriter(new FileStream(_LoggerFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8);
                        _Writer.AutoFlush = true;
                    }
                    _Writer.WriteLine(withTime ? DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss.fff] ") + message : message);
                }
                catch (Exception)
                {
                    CloseWriter();
                }
            }
        }

        public static void LogException(Exception e)
        {
            Log(GetExceptionDetails(e), true);
        }

        public static void Flush()
        {
            lock (_Lock)
            {
                if (_Writer != null)
                {
                    _Writer.Flush();
                }
            }
        }

        /// <summary>
        /// Walks the inner-exception chain for at most 11 levels (i from 0 to 10), indenting each
        /// level two more spaces; stack traces are not indented.
        /// </summary>
        public static string GetExceptionDetails(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (e != null && i <= 10)
            {
                string whitespaces = new string(' ', i * 2);
                sb.AppendLine(whitespaces + "Exception: " + e.GetType().FullName);
                sb.AppendLine(whitespaces + "Message: " + e.Message);
                sb.AppendLine(whitespaces + "StackTrace:");
                sb.AppendLine(e.StackTrace);
                e = e.InnerException;
                i++;
            }
            return sb.ToString();
        }

        private static void CloseWriter()
        {
            if (_Writer != null)
            {
                try
                {
                    _Writer.Dispose();
                }
                catch (Exception)
                {
                }
                _Writer = null;
            }
        }
    }
}
