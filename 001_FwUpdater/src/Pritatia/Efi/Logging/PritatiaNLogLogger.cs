/*
 * Wraps an NLog Logger behind IPritatiaLogger. All five level helpers go through the virtual Log,
 * which converts the level before writing. Level reads and sets NLog's global threshold, so it
 * affects every logger and not just this instance. Two static functions map between the two level
 * sets.
 */
namespace Pritatia.Efi.Logging
{
    using NLog;

    public class PritatiaNLogLogger : IPritatiaLogger
    {
        private Logger _nlogLogger;

        /// <summary>
        /// A global threshold: setting it on one instance changes filtering for all loggers.
        /// </summary>
        public PritatiaLogLevels Level
        {
            get { return FromNLogLevel(NLog.LogManager.GlobalThreshold); }
            set { NLog.LogManager.GlobalThreshold = ToNLogLevel(value); }
        }

        public PritatiaNLogLogger(string name)
        {
            _nlogLogger = NLog.LogManager.GetLogger(name);
        }

        /// <summary>
        /// Every helper below calls this method, so overriding it intercepts all messages.
        /// </summary>
        public virtual void Log(PritatiaLogLevels level, string message)
        {
            _nlogLogger.Log(ToNLogLevel(level), message);
        }

        public void Debug(string message)
        {
            Log(PritatiaLogLevels.Debug, message);
        }

        public void Error(string message)
        {
            Log(PritatiaLogLevels.Error, message);
        }

        public void Fatal(string message)
        {
            Log(PritatiaLogLevels.Fatal, message);
        }

        public void Info(string message)
        {
            Log(PritatiaLogLevels.Info, message);
        }

        public void Warning(string message)
        {
            Log(PritatiaLogLevels.Warning, message);
        }


        /// <summary>
        /// Trace and Off have no match and fall through to Info. For example, after Level is set to
        /// Off, reading Level returns Info.
        /// </summary>
        public static PritatiaLogLevels FromNLogLevel(NLog.LogLevel level)
        {
            if (level == NLog.LogLevel.Debug)
            {
                return PritatiaLogLevels.Debug;
            }

            if (level == NLog.LogLevel.Info)
            {
                return PritatiaLogLevels.Info;
            }

            if (level == NLog.LogLevel.Warn)
            {
                return PritatiaLogLevels.Warning;
            }

            if (level == NLog.LogLevel.Error)
            {
                return PritatiaLogLevels.Error;
            }

            if (level == NLog.LogLevel.Fatal)
            {
                return PritatiaLogLevels.Fatal;
            }

            return PritatiaLogLevels.Info;
        }

        /// <summary>
        /// Unknown enum values map to Info.
        /// </summary>
        internal static NLog.LogLevel ToNLogLevel(PritatiaLogLevels pritatiaLevel)
        {
            switch (pritatiaLevel)
            {
                case PritatiaLogLevels.Off:
                    return NLog.LogLevel.Off;
                case PritatiaLogLevels.Debug:
                    return NLog.LogLevel.Debug;
                case PritatiaLogLevels.Info:
                    return NLog.LogLevel.Info;
                case PritatiaLogLevels.Warning:
                    return NLog.LogLevel.Warn;
                case PritatiaLogLevels.Error:
                    return NLog.LogLevel.Error;
                case PritatiaLogLevels.Fatal:
                    return NLog.LogLevel.Fatal;
                default:
                    return NLog.LogLevel.Info;
            }
        }

    }
}
