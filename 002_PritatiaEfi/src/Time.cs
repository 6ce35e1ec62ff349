using System;

namespace Pritatia.Efi
{
    public static class Time
    {
        /// <summary>
        /// Time zero, the Unix epoch in milliseconds.
        /// </summary>
        public const Int64 Bang = 0;
        // sometimes the graphics overlay values end up being negative
        public const Int64 Unknown = Int64.MinValue;

        /// <summary>
        /// The current time as specified by CLR's DateTimeOffset.Now.ToUnixTimeMilliseconds().
        /// </summary>
        public static Int64 Now
        {
            get
            {
                return DateTimeOffset.Now.ToUnixTimeMilliseconds();
            }
        }
        /// <summary>
        /// Converts from the number of milliseconds since unix epoch to a DateTimeOffset value. 
        /// </summary>
        /// <param name="from"></param>
        /// <returns>A DateTimeOffset from the UTC milliseconds.</returns>
        public static DateTimeOffset Then( Int64 from )
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(from);
        }

        /// <summary>
        /// Converts the .Net DateTime to a Efi.Time Integer.
        /// </summary>
        /// <param name="fileTime"></param>
        /// <returns>UTC milliseconds.</returns>
        public static long When( DateTime fileTime )
        {
            // A DateTime of Unspecified kind is treated as local time.
            return new DateTimeOffset( fileTime ).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Parses a database time stamp string to a DateTimeOffset.
        /// </summary>
        /// <param name="dbDateTime"></param>
        /// <returns>The parsed DateTimeOffset.</returns>
        public static DateTimeOffset When( object dbDateTime )
        {
            // Throws if the value is not a string; parsing follows the current culture.
            return DateTimeOffset.Parse( (string)dbDateTime );
        }

        public static Int64 When( Int64 ft )
        {
            // ft is taken as milliseconds since 1601 and scaled to 100 ns ticks; for example 1
            // gives 10000 ticks.
            return DateTimeOffset.FromFileTime( ft * 10000 ).ToUnixTimeMilliseconds();
        }

        public static Int64 When( UInt64 ft )
        {
            // Values above Int64.MaxValue wrap to negative.
            return When( (Int64)ft );
        }
    }
}
