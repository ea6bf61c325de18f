using NLog;

namespace DorriRen.Application.Logging
{
    public static class LoggerFactory
    {
        /// <summary>
        /// Each read makes a new lookup, naming the logger after the calling class.
        /// </summary>
        public static ILogger Logger => LogManager.GetCurrentClassLogger();
    }
}
