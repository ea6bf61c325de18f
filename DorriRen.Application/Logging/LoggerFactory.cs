using System.Diagnostics;
using System.Runtime.CompilerServices;
using NLog;

namespace DorriRen.Application.Logging
{
    public static class LoggerFactory
    {
        /// <summary>
        /// Each read makes a new lookup, naming the logger after the calling class: the class of
        /// the frame that reads this property, which is why it is never inlined.
        /// </summary>
        public static ILogger Logger
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => LogManager.GetLogger(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
        }
    }
}
