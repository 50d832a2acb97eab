using System;
using System.IO;

namespace DalroTo.Common
{
    /// <summary>
    /// Writes the trace of every DalroTo component into one log file. Each line carries the time,
    /// the level, the component and the class the logger was created for.
    /// </summary>
    public class BaseLogger
    {
        private static readonly object m_Lock = new object();

        private static string m_LogFileName = Path.Combine(Path.GetTempPath(), "DalroTo.log");

        private readonly string m_Component;
        private readonly string m_ClassName;

        /// <summary>
        /// The file all loggers write to.
        /// </summary>
        public static string LogFileName
        {
            get { return m_LogFileName; }
            set { m_LogFileName = value; }
        }

        public BaseLogger(string component, string className)
        {
            m_Component = component;
            m_ClassName = className;
        }

        public void Trace(string format, params object[] args)
        {
            Write("TRACE", format, args);
        }

        public void Info(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public void Warning(string format, params object[] args)
        {
            Write("WARNING", format, args);
        }

        public void Error(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        public void Error(Exception exception)
        {
            Write("ERROR", "{0}", exception);
        }

        /// <summary>
        /// Formats the message and appends it to the log file. A message that does not fit its
        /// arguments is written as it is; a log file that cannot be written is skipped, logging
        /// never throws to its caller.
        /// </summary>
        protected void Write(string level, string format, params object[] args)
        {
            string message = format ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(message, args);
                }
                catch (FormatException)
                {
                    message = message + " " + string.Join(" ", args);
                }
            }

            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-7} [{2}] {3}: {4}",
                DateTime.Now, level, m_Component, m_ClassName, message);
            lock (m_Lock)
            {
                try
                {
                    File.AppendAllText(m_LogFileName, line + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
