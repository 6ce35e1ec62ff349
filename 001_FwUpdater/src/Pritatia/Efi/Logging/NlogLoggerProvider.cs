/*
 * Sets up NLog's global configuration. The main constructor writes Info to Fatal events to a
 * rolling file under the user profile's .pritatia\logs folder. With the listener enabled, it also
 * sends each of those events through a method-call target to the static LogMethod. LogMethod
 * raises LogMessage on the one instance that enabled the listener. The parameterless constructor
 * sends output to an attached debugger instead. Each construction replaces
 * LogManager.Configuration, so the last instance built decides where logs go.
 */
namespace Pritatia.Efi.Logging
{
    using NLog;
    using NLog.Config;
    using NLog.Targets;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class NlogLoggerProvider : IPritatiaLoggerProvider, IDisposable
    {
        public delegate void LogMessageHandler(DateTimeOffset timestamp, LogLevel level, string categoty, string message);
        public event LogMessageHandler LogMessage;


        /// <summary>
        /// The instance that LogMethod forwards to; it is set only by the listener-enabled
        /// constructor.
        /// </summary>
        static NlogLoggerProvider _provider = null;

        public bool ListenerEnabled { get; }

        public NlogLoggerProvider(string logFileName, bool enableListener = false)
        {
            var config = new LoggingConfiguration();
            var fileTarget = new FileTarget("fileTarget")
            {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Path.Combine(".pritatia", "logs", logFileName)),

                MaxArchiveFiles = 5,
                ArchiveAboveSize = 262144, // 256K
                ArchiveEvery = FileArchivePeriod.Day,

                Layout = "${date:format=yyMMdd HH\\:mm\\:ss.fff}|${level}|${logger}|${message}",

                ForceManaged = false,
                KeepFileOpen = false,
                ConcurrentWrites = true,
            };

            config.AddTarget(fileTarget);

            //levels https://github.com/NLog/NLog/wiki/Log-levels
            // can filter ${logger} property
            config.AddRule(LogLevel.Info, LogLevel.Fatal, "fileTarget");

            if (enableListener)
            {
                var methodTarget = new MethodCallTarget("LogMethod")
                {
                    ClassName = typeof(NlogLoggerProvider).AssemblyQualifiedName,
                    MethodName = "LogMethod",
                };

                methodTarget.Parameters.Add(new MethodCallParameter("${level}"));
                methodTarget.Parameters.Add(new MethodCallParameter("${logger}"));
                methodTarget.Parameters.Add(new MethodCallParameter("${message}"));

                SimpleConfigurator.ConfigureForTargetLogging(methodTarget, LogLevel.Info /*minlevel*/);
                config.AddTarget(methodTarget);
                config.AddRule(LogLevel.Info, LogLevel.Fatal, "LogMethod");

                // A second listener-enabled instance throws here, before it can take over
                // _provider.
                if (_provider != null)
                {
                    throw new Exception("Intended to be a singleton");
                }

                _provider = this;
                ListenerEnabled = true;
            }

            // Replaces the global configuration, including one set by any earlier instance.
            LogManager.Configuration = config;
        }

        IEnumerable<LogLevel> AllLevels => LogLevel.AllLevels;

        // target bound to this method by name
        public static void LogMethod(string level, string categoty, string message)
        {
            if (_provider == null)
            {
                // Events that arrive before a listener instance exists are dropped.
                return;
            }

            // The stamp is the time of forwarding, not the time NLog recorded the event.
            var stamp = DateTimeOffset.Now;

            // Parses the rendered level text, such as "Info", back into an NLog LogLevel.
            var lvel = LogLevel.FromString(level);

            _provider.LogMessage?.Invoke(stamp, lvel, categoty, message);
            return;
        }

        public NlogLoggerProvider()
        {
            var config = new LoggingConfiguration();
            var debugTarget = new DebuggerTarget("debugTarget")
            {
                Layout = "${date:format=yyMMdd HH\\:mm\\:ss.fff}|${level}|${logger}|${message}",
            };

            config.AddTarget(debugTarget);

            //levels https://github.com/NLog/NLog/wiki/Log-levels
            // can filter ${logger} property
            config.AddRule(LogLevel.Info, LogLevel.Fatal, "debugTarget");

            LogManager.Configuration = config;
        }

        public IPritatiaLogger GetLogger(string ctx = null)
        {
            // Each call creates a new wrapper; all of them share the global configuration set
            // above.
            return new PritatiaNLogLogger(ctx);
        }

        public void Dispose()
        {
            try
            {
                // Waits up to 25 milliseconds for pending writes, then shuts NLog down.
                LogManager.Flush(25);
                LogManager.Shutdown();
            }
            catch (Exception)
            {
            }

        }
    }
}
