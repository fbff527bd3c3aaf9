using System;
using System.IO;

namespace WatchdogLib
{
    /// <summary>
    /// Writes the watchdog's log to "watchdog_log{suffix}.txt" in a directory, one timestamped line
    /// per call. Shared by the debugger thread and the report windows, so every call takes a lock.
    /// </summary>
    public class FileLogger : Logger
    {
        private readonly string m_file_name;
        private readonly object m_lock = new();
        private string m_file_path;
        private StreamWriter m_writer;

        public FileLogger(string directory, string suffix)
        {
            m_file_name = "watchdog_log" + suffix + ".txt";
            open(directory);
        }

        private void open(string directory)
        {
            Directory.CreateDirectory(directory);
            m_file_path = Path.Combine(directory, m_file_name);
            // FileShare.Read lets the log be copied into a report while it is still open.
            m_writer = new StreamWriter(new FileStream(m_file_path, FileMode.Append, FileAccess.Write, FileShare.Read));
        }

        public string file_path()
        {
            return m_file_path;
        }

        /// <summary>
        /// Moves the log written so far into another directory and goes on writing there.
        /// </summary>
        public void Relocate(string directory)
        {
            lock (m_lock)
            {
                string old_path = m_file_path;
                m_writer.Dispose();
                Directory.CreateDirectory(directory);
                File.Move(old_path, Path.Combine(directory, m_file_name), true);
                open(directory);
            }
        }

        public void write_line(string text = "")
        {
            lock (m_lock)
                m_writer.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {text}");
        }

        public void error_write_line(string text)
        {
            write_line("[ERROR] " + text);
        }

        public void warn_write_line(string text)
        {
            write_line("[WARNING] " + text);
        }

        public void flush()
        {
            lock (m_lock)
                m_writer.Flush();
        }

        public void close()
        {
            lock (m_lock)
                m_writer.Dispose();
        }
    }
}
