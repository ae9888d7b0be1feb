using log4net;

namespace CA.Common
{
    /// <summary>
    /// Writes to the log4net log that each program configures from its log4net.config.
    /// </summary>
    public class LogService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LogService));

        public static void Error(string message)
        {
            Log.Error(message);
        }
    }
}
