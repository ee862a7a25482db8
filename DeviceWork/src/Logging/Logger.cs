using System;

namespace Logging
{
    /// <summary>
    /// Static entry point of the product's log; every message is handed on to NLog.
    /// </summary>
    public static class Logger
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetLogger("Belrinia");

        public static void Info(string message)
        {
            log.Info(message);
        }

        public static void Error(string message)
        {
            log.Error(message);
        }

        public static void Error(Exception exception, string message)
        {
            log.Error(exception, message);
        }
    }
}
