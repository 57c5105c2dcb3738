/*
 * Exposes one shared log4net logger through static methods for each severity level; Initialize
 * loads log4net settings from the application's XML configuration, so call it before logging for
 * output to follow that configuration.
 */
namespace DotNetLibraries.Logging
{
	using log4net;
	using log4net.Config;
    using System;
	
	public static class Logger
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(Logger));
	
		public static void Initialize()
		{
			XmlConfigurator.Configure();
		}

        public static void LogDebug(string message)
        {
			_log.Debug(message);
		}

        public static void LogError(string message)
        {
			_log.Error(message);
		}

        public static void LogFatal(string message)
        {
            _log.Fatal(message);
        }

        public static void LogInfo(string message)
        {
			_log.Info(message);
		}

        public static void LogWarn(string message)
        {
			_log.Warn(message);
		}

        /// <summary>
        /// Logs at Error level, passing the exception to log4net so its details appear with the
        /// message.
        /// </summary>
        public static void LogException(string message, Exception ex)
        {
			_log.Error(message, ex);
		}
	}
}
