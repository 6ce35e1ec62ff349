using System;

namespace Pritatia.Efi.Logging
{
    /// <summary>
    /// Optional base class
    /// </summary>
    public abstract class BasePritatiaLogger : IPritatiaLogger
    {
        public BasePritatiaLogger(string ctx)
        {
            _ctx = ctx;
            // A null or empty context adds no separator, so messages have no "name:" prefix.
            if (!String.IsNullOrEmpty(ctx))
            {
                _ctx += ":";
            }
            Level = PritatiaLogLevels.Debug;
        }
        public PritatiaLogLevels Level
        {
            get;
            set;
        }
        public void Debug(string message)
        {
            if (Writes(PritatiaLogLevels.Debug))
            {
                Output("DEBUG:" + _ctx + message);
            }
        }

        /// <summary>
        /// Errors and fatals are always written, whatever Level is set to.
        /// </summary>
        public void Error(string message)
        {
            Output("ERROR:" + _ctx + message);
        }

        public void Fatal(string message)
        {
            Output("FATAL:" + _ctx + message);
        }

        public void Info(string message)
        {
            if (Writes(PritatiaLogLevels.Information))
            {
                Output("INFO:" + _ctx + message);
            }
        }

        /// <summary>
        /// Unlike the other methods, which are gated by their own level, this one compares the
        /// given level against Level; the output prefix is always "LOG:". With Level Off, Debug,
        /// Info, Warning and Log write nothing.
        /// </summary>
        public void Log(PritatiaLogLevels level, string message)
        {
            if (Writes(level))
            {
                Output("LOG:" + _ctx + message);
            }
        }

        public void Warning(string message)
        {
            if (Writes(PritatiaLogLevels.Warning))
            {
                Output("WARN:" + _ctx + message);
            }
        }

        /// <summary>
        /// A message of the given level is written when Level is at or below it, unless Level is
        /// Off.
        /// </summary>
        private bool Writes(PritatiaLogLevels level) => Level != PritatiaLogLevels.Off && Level <= level;

        public abstract void Output(string message);
        private string _ctx;
    }

    /// <summary>
    /// Dead simple
    /// </summary>
    public class ConsoleLogger : BasePritatiaLogger
    {
        public ConsoleLogger(string ctx = null) : base(ctx) { }

        public override void Output(string message)
        {
            System.Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Logger that writes to the debug output
    /// </summary>
    public class DebugLogger : BasePritatiaLogger
    {
        public DebugLogger(string ctx) : base(ctx) { }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="logger"></param>
        /// <returns>Debug logger if logger == null</returns>
        public static IPritatiaLogger SafeLogger(IPritatiaLogger? logger = null)
        {
            if (logger == null)
            {
                logger = new DebugLogger("NULL_LOGGER");
            }
            return logger;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="message"></param>
        public override void Output(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }

    /// <summary>
    /// Provider that hands out debug loggers
    /// </summary>
    public class DefaultLogProvider : IPritatiaLoggerProvider, IDisposable
    {
        public IPritatiaLogger GetLogger(string ctx = null)
        {
            return new DebugLogger(ctx);
        }

        public void Dispose()
        {
            /* we are persisten*/
        }
    }
}
