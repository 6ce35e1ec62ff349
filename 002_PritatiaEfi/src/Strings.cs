/*
 * Turns a C-style numeric format into a .NET format string.
 */
using System;

namespace Pritatia.Efi
{
    public static class Strings
    {
        public static string FormatFromC( string cformat )
        {
            string format = "F";
            try
            {
                if( cformat.IndexOf( '.' ) > -1 )
                {
                    // Takes the one character after the first dot, so "%.2f" gives F2 and "%5.3f"
                    // gives F3. Without a dot the result is "#". A non-digit after the dot, a
                    // trailing dot or null input makes this throw, and the catch leaves plain "F".
                    int digits = int.Parse( cformat.Substring( cformat.IndexOf( '.' ) + 1 ).Substring( 0, 1 ) );
                    format += digits.ToString();
                }
                else
                {
                    format = "#";
                }
            }
            catch
            {
            }
            return format;
        }
    }
}
