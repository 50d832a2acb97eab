using System;

namespace DalroTo.Common.Logging
{
    /// <summary>
    /// The snap-in's logger: writes through BaseLogger into the one DalroTo log file, with the
    /// name of the class or function it was created for.
    /// </summary>
    public class Logger : DalroTo.Common.BaseLogger
    {
        public Logger(string name)
            : base("EVTANEX", name)
        {
        }

        public void Warn(string format, params object[] args)
        {
            Warning(format, args);
        }
    }
}
