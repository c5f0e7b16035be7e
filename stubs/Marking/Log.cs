// Stand-in for the scoring framework's logging (TALVEVEX.DorsaLin.Log), handing on to log4net.
using log4net;

namespace TALVEVEX.DorsaLin.Log
{
    public interface ILogger
    {
        void Fatal(string message);
        void Info(string message);
        void Debug(string message);
    }

    public static class LoggerClient
    {
        public static ILogger GetLogger(string name)
        {
            return new Log4NetLogger(LogManager.GetLogger(typeof(LoggerClient).Assembly, name));
        }

        private class Log4NetLogger : ILogger
        {
            private readonly ILog _log;
            public Log4NetLogger(ILog log) { _log = log; }
            public void Fatal(string message) { _log.Fatal(message); }
            public void Info(string message) { _log.Info(message); }
            public void Debug(string message) { _log.Debug(message); }
        }
    }
}
