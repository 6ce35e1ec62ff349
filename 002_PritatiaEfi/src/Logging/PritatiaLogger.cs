/*
 * Puts NLog behind the IPritatiaLogger interface. PritatiaLoggerImpl forwards each call to an NLog
 * logger fetched by name. The static PritatiaLogger creates these loggers, converts between the
 * two level enums and maps its Level onto NLog's global threshold, so the level is shared by every
 * logger. Destroy only flushes and shuts down NLog once GetLogger has run at least once.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Diagnostics;

using NLog;
using NLogLevel = NLog.LogLevel;

namespace Pritatia.Efi.Logging
{
    internal class PritatiaLoggerImpl : IPritatiaLogger
    {
        private NLog.Logger _nlogLogger;

        internal PritatiaLoggerImpl(string name)
        {
            _nlogLogger = LogManager.GetLogger(name);
        }

        /// <summary>
        /// Level is not per instance: reading or setting it on any logger goes through the static
        /// PritatiaLogger.Level.
        /// </summary>
        public PritatiaLogLevels Level 
        { 
            get 
            {
                return PritatiaLogger.Level;
            }
            set
            {
                PritatiaLogger.Level = value;
            }
        }

        /// <summary>
        /// The level goes through ToNLogLevel, so a value with no case there is logged at Info.
        /// </summary>
        public void Log(PritatiaLogLevels level, string message)
        {
            _nlogLogger.Log(PritatiaLogger.ToNLogLevel(level), message);
        }

        public void Debug(string message)
        {
            _nlogLogger.Debug(message);
        }

        public void Error(string message)
        {
            _nlogLogger.Error(message);
        }

        public void Fatal(string message)
        {
            _nlogLogger.Fatal(message);
        }

        public void Info(string message)
        {
            _nlogLogger.Info(message);
        }

        public void Warning(string message)
        {
            _nlogLogger.Warn(message);
        }
    }

    public class PritatiaLogger
    {
        private static IPritatiaLogger _internalLogger;
        private static bool _nlogInitialized = false;

        /// <summary>
        /// Gets/sets the current logging level.
        /// </summary>
        public static PritatiaLogLevels Level
        {
            get
            {
                return FromNLogLevel(LogManager.GlobalThreshold);
            }
            set
            {
                // The global threshold filters every NLog logger; for example, setting Warning
                // drops Debug and Info messages everywhere.
                LogManager.GlobalThreshold = ToNLogLevel(value);
            }
        }

        /// <summary>
        /// Converts Pritatia LogLevel to NLog LogLevel
        /// </summary>
        /// <param name="pritatiaLevel"></param>
        /// <returns></returns>
        internal static NLogLevel ToNLogLevel(PritatiaLogLevels pritatiaLevel)
        {
            switch (pritatiaLevel)
            {
                case PritatiaLogLevels.Off:
                    return NLogLevel.Off;
                case PritatiaLogLevels.Debug:
                    return NLogLevel.Debug;
                case PritatiaLogLevels.Information:
                    return NLogLevel.Info;
                case PritatiaLogLevels.Warning:
                    return NLogLevel.Warn;
                case PritatiaLogLevels.Error:
                    return NLogLevel.Error;
                case PritatiaLogLevels.Fatal:
                    return NLogLevel.Fatal;
                default:
                    // Any unlisted value, such as a cast integer, maps to Info.
                    return NLogLevel.Info;
            }
        }

        /// <summary>
        /// Converts NLog LogLevel to Pritatia LogLevel
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private static PritatiaLogLevels FromNLogLevel(NLogLevel level)
        {
            // NLog levels with no branch here, such as Off and Trace, fall through to Information,
            // so setting Level to Off and then reading it back gives Information.
            if (level == NLogLevel.Debug)
            {
                return PritatiaLogLevels.Debug;
            }
            else if (level == NLogLevel.Info)
            {
                return PritatiaLogLevels.Information;
            }
            else if (level == NLogLevel.Warn)
            {
                return PritatiaLogLevels.Warning;
            }
            else if (level == NLogLevel.Error)
            {
                return PritatiaLogLevels.Error;
            }
            else if (level == NLogLevel.Fatal)
            {
                return PritatiaLogLevels.Fatal;
            }

            return PritatiaLogLevels.Information;
        }

        /// <summary>
        /// Returns a loggerto allow for NULL.  If null passed returns a DebugLogger instance.
        /// </summary>
        /// <param name="logger"></param>
        /// <returns></returns>
        public static IPritatiaLogger SafeLogger(IPritatiaLogger logger = null)
        {
            // A new DebugLogger is created on each call with a null argument, so callers need no
            // null checks.
            return logger == null ? new DebugLogger("NULL_LOGGER") : logger;
        }

        /// <summary>
        /// Returns an instance of IPritatiaLogger.  This will attemp to get an instance of NLog Logger.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IPritatiaLogger GetLogger()
        {
            // NoInlining keeps this method a real stack frame, so GetCallingAssembly names the
            // assembly that called GetLogger; the logger is named after that assembly's manifest
            // module.
            var callingAssembly = Assembly.GetCallingAssembly();
            return GetLogger(callingAssembly.ManifestModule.Name);
        }

        /// <summary>
        /// Flush and shutdown NLog
        /// </summary>
        public static void Destroy()
        {
            if(!_nlogInitialized)
            {
                // Flushing before any logger exists is skipped.
                return; // NLog never initialized
            }
            try
            {
                // The flush waits up to 100 ms before shutdown, and any exception is swallowed so
                // teardown never throws to the caller.
                NLog.LogManager.Flush(100);
                NLog.LogManager.Shutdown();
            }
            catch(Exception)
            {
                // eat exceptions
            }
        }

        /// <summary>
        /// Gets an instance of the internal logger
        /// </summary>
        internal static IPritatiaLogger InternalLogger
        {
            get
            {
                // Created on first access with the name "HEfi" and reused after that.
                if(_internalLogger == null)
                {
                    _internalLogger = GetLogger("HEfi");
                }

                return _internalLogger;
            }
        }
        
        /// <summary>
        /// Returns an instance of an IPritatiaLogger with a given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IPritatiaLogger GetLogger(string name)
        {
            // Setting the flag here lets Destroy know that NLog has been used.
            _nlogInitialized = true;
            return new PritatiaLoggerImpl(name);
        }
    }
}
