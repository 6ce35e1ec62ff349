/*
 * Small conversion helpers. DateCode unpacks a packed year-month-day firmware date into a
 * DateTime. Utility formats booleans, flag enums, exceptions, revisions and versions as text, and
 * maps some product codes onto others. StreamPositionMarker saves a stream's position and puts it
 * back when disposed, for use in a using block.
 */
using System;
using System.Text;

using Pritatia.Efi.Calibration;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi
{
    public class DateCode
    {
        /// <summary>
        /// Helper used to convert firmware version dates.
        /// </summary>
        private static int ToDecimal( int bdcNumber, int base10Digits )
        {
            int currDecValue = 0;
            int multiplyer = 1;

            // Reads base10Digits BCD nibbles, lowest first, and weights each one by a power of
            // ten: 0x1234 with 4 digits gives 4 + 30 + 200 + 1000 = 1234. Nibbles above 9 are not
            // rejected, so 0x1A gives 10 + 10 = 20.
            for(int i=0; i<base10Digits; i++)
            {
                int val = bdcNumber >> (i * 4);

                val = val & 0xf;

                currDecValue += (val * multiplyer);

                multiplyer = multiplyer * 10;
            }

            return currDecValue;
        }

        /// <summary>
        /// Recasts the Firmware Version to a DateTime value.  The version must be in it's berifile form and must contain a build date.
        /// 
        /// See ToDecimal.
        /// </summary>
        public static DateTime ToDateTime( UInt32 datecode )
        {
            // The upper 16 bits hold the year as four BCD digits, the next byte holds the month
            // and the low byte the day. For example, 0x19991231 gives 1999-12-31.
            int year = ((int)datecode & unchecked((int)0xFFFF0000)) >> 16;
            int month = ((int)datecode & 0x0000FF00) >> 8;
            int day = ((int)datecode & 0x000000FF);

            DateTime d = DateTime.MinValue;

            // An impossible date, such as month 0 or 0x13, makes the DateTime constructor throw,
            // and DateTime.MinValue is returned.
            try
            {
                d = new DateTime( ToDecimal( year, 4 ), ToDecimal( month, 2 ), ToDecimal( day, 2 ) );
            }
            catch
            { }

            return d;
        }
    }

    public static class Utility
    {
        public static string BoolToString( bool abool )
        {
            if ( abool )
            {
                return "T";
            }
            else
            {
                return "F";
            }
        }

        /// <summary>
        /// Maps the listed variant codes onto another product code, with Unknown becoming
        /// Dominator. Any code not listed is returned unchanged.
        /// </summary>
        public static Products NormalizeProduct( Products product )
        {
            if (product == Products.Unknown)
            {
                return Products.Dominator;
            }
            else if (product == Products.TerminatorXMax)
            {
                return Products.TerminatorX;
            }
            else if ( product == Products.Invalid32 )
            {
                return Products.Invalid;
            }
            else if (product == Products.TestProduct32)
            {
                return Products.TestProduct;
            }
            else if (product == Products.TermX4ConnGen2)
            {
                return Products.TermX2ConnGen2;
            }
            else
            {
                return product;
            }
        }

        public static string BoolToString( bool? nullableBool )
        {
            if ( nullableBool == null )
            {
                return "?";
            }

            return BoolToString( (bool)nullableBool );
        }

        public static string ToString( Enum flags )
        {
            // Zero is reported as "None" without looking up names, even when the enum has a
            // zero-valued member.
            if( Convert.ToInt64( flags ) == 0 )
            {
                return "None";
            }

            long flagsN = Convert.ToInt64( flags );
            string names = "";
            foreach( var name in Enum.GetNames( flags.GetType() ) )
            {
                if( Enum.TryParse( flags.GetType(), name, out var flag ) )
                {
                    long fval = Convert.ToInt64( flag );
                    // A name is listed when all of its bits are set, so a member equal to A|B
                    // appears next to A and B. Zero-valued names are skipped, and bits that match
                    // no name are left out.
                    if( fval != 0 && fval == (flagsN & fval) )
                    {
                        names += $"{name} | ";
                    }
                }
            }

            if ( String.IsNullOrEmpty( names ) )
            {
                // If no name matched, for example when only undefined bits are set, the value is
                // shown in hex.
                return $"Unknown flags{flagsN:x}";
            }
            else
            {
                // Removes the trailing " | " separator, which is three characters.
                return names.Remove(names.Length - 3);
            }
        }

        public static string ToString( Exception e )
        {
            var sb = new StringBuilder();
            if( e != null )
            {
                sb.AppendLine( "msg:" + e.Message );
                // Only the first inner exception's message is shown; deeper inner exceptions are
                // not walked.
                if( e.InnerException != null )
                {
                    sb.AppendLine( $"\tinner:{e.InnerException.Message}" );
                }
                sb.AppendLine( "\tstack:" );
                sb.Append( e.StackTrace );
            }
            else
            {
                sb.Append( "NULL Exception!" );
            }

            return sb.ToString();
        }

        public static string GetString( string str, string dfltStr = null )
        {
            // Null and empty both fall back to the default, and a null default becomes
            // String.Empty, so the result is never null.
            if ( !String.IsNullOrEmpty( str ) )
            {
                return str;
            }
            else
            {
                return dfltStr ?? String.Empty;
            }
        }

        public static string AppendIfNotPresent( string str, string appendage )
        {
            // str must be non-null. The appendage is added only when str does not already end with
            // it.
            if ( !str.EndsWith( appendage ) )
            {
                return str + appendage;
            }

            return str;
        }

        public static string ToString( CalibrationRevision rev, string calName = null )
        {
            string revstrn = null;
            // A calName replaces the calibration id. A null rev with no calName gives "!(Invalid
            // Revision)". A rev named "Base" gives "<id>: Base", and an unnamed one gives "<id>:
            // (<revision id>)".
            if( String.IsNullOrEmpty( calName ) )
                revstrn = rev?.CalibrationId.ToString();
            else
                revstrn = calName;

            if( rev == null )
                revstrn += "!(Invalid Revision)";
            else if( String.IsNullOrEmpty( rev.Name ) )
                revstrn += $": ({rev.RevisionId})";
            else
                revstrn += ": " + rev.Name;
            return revstrn;
        }

        public static bool IsXNull( object a, object b )
        {
            // True when exactly one argument is null; two nulls or two objects give false.
            return ( a == null && b != null ) || ( a != null && b == null );
        }
        
        /// <summary>
        /// Converts an efidiag version expressed a system.version to the format displayed on the command main prompt.
        /// rtm, dev, beta
        /// </summary>
        public static string ToString( Version v )
        {
            // v must be non-null. A Version built from major and minor only has a Build of -1,
            // which prints as -1 here.
            return $"{v.Major}.{v.Minor}.{v.Build}-{PritatiaBitConverter.ToReleaseType( v.Revision )}";
        }
    }

    /// <summary>
    /// Saves the stream position at construction and restores it in Dispose, so reads inside a
    /// using block leave the caller's position unchanged.
    /// </summary>
    public class StreamPositionMarker : IDisposable 
    {
        private Int64 _priorPosition = 0;
        System.IO.Stream _stream;

        /// <summary>
        /// The chained constructor saves the old position before this seek, so disposal returns to
        /// the old position, not to position.
        /// </summary>
        public StreamPositionMarker( System.IO.Stream stream, Int64 position ) : this( stream )
        {
            _stream.Position = position;
        }

        public StreamPositionMarker( System.IO.Stream stream )
        {
            _stream = stream;
            _priorPosition = stream.Position;
        }

        public void Dispose()
        {
            _stream.Position = _priorPosition;
            // After this the marker holds no stream, so Dispose must be called only once.
            _stream = null;
        }
    }
}
