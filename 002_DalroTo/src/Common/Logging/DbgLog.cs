using System;

namespace DalroTo.Common.Logging
{
    /// <summary>
    /// The debug log of the shared components (localization, object picker), written into the
    /// same DalroTo log file with the source file and line that logged.
    /// </summary>
    public class DbgLog
    {
        public enum LogLevel
        {
            Trace,
            Info,
            Warning,
            Error,
        }

        private static readonly DbgLog m_Instance = new DbgLog();

        private readonly Logger m_Logger = new Logger("DbgLog");

        private bool m_Initialized;

        public static DbgLog GetInstance()
        {
            return m_Instance;
        }

        /// <summary>
        /// Marks the start of a run in the log.
        /// </summary>
        public void Initialize()
        {
            if (!m_Initialized)
            {
                m_Initialized = true;
                m_Logger.Info("Log started, process {0}.", System.Diagnostics.Process.GetCurrentProcess().Id);
            }
        }

        public void Log(LogLevel level, string file, int line, string format, params object[] args)
        {
            string message = string.Format("{0}({1}): {2}", file, line, args.Length > 0 ? string.Format(format, args) : format);
            switch (level)
            {
                case LogLevel.Trace: m_Logger.Trace("{0}", message); break;
                case LogLevel.Info: m_Logger.Info("{0}", message); break;
                case LogLevel.Warning: m_Logger.Warning("{0}", message); break;
                default: m_Logger.Error("{0}", message); break;
            }
        }
    }
}
