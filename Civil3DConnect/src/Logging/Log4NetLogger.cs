/*
 * Sends connector log calls to log4net and then tells subscribers. The static constructor runs
 * once: it configures log4net from an XML resource embedded in the assembly, gets the "C3DQuadri"
 * logger and records the OS version. Each `Log` call picks the log4net level from the entry type
 * and then raises `EventLogged`.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using log4net;
using log4net.Config;
using System.Reflection;
using Brimeto.Quadri.ConnectorCommon.Logging;

namespace Civil3DConnect.Logging
{
    [ExcludeFromCodeCoverage]
    internal class Log4NetLogger : ILogger
    {
        /// <summary>
        /// This must match the manifest resource name of the embedded config file exactly, or no
        /// stream is found.
        /// </summary>
        private const string Log4NetConfigFile = "Civil3DConnect2025.log4net.xml";

        private static readonly ILog s_log;

        static Log4NetLogger()
        {
            using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Log4NetConfigFile);
            // Writes the result that `XmlConfigurator.Configure` returns to the console.
            Console.WriteLine(XmlConfigurator.Configure(stream));

            s_log = LogManager.GetLogger("C3DQuadri");
            s_log.Info($"OSVersion {Environment.OSVersion}");
        }

        public event LogEventDelegate EventLogged;

        public void Log(string message, LogEntryType level, System.Exception exception = null)
        {
            switch (level)
            {
                case LogEntryType.Debug:
                    s_log.Debug(message, exception);
                    break;
                case LogEntryType.Error:
                    s_log.Error(message, exception);
                    break;
                case LogEntryType.Warning:
                    s_log.Warn(message, exception);
                    break;
                // Info, and any entry type without its own case, goes to Info.
                default:
                    s_log.Info(message, exception);
                    break;
            }

            // Raised after the log4net write and only when a handler is attached. Handlers get the
            // message and level but not the exception.
            EventLogged?.Invoke(message, level);
        }
    }
}
