/*
 * Helpers for fixed-point display formats written as F plus a digit. They build formatted text,
 * check a format, step to the next precision, and turn a format into its digit count or the size
 * of one last-digit step.
 */
using System;
using System.Text.RegularExpressions;

using Pritatia.Efi.Calibration;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Scalars;

namespace Pritatia.Efi.Scalars
{
    public static class ScalarUtility
    {
        public static string FormatScalar( object value, string format, string suffix = null, string prefix = null )
        {
            // The format is wrapped in a composite placeholder: value 3.14159 with format F2 and
            // suffix V gives "3.14 V". The space is added even when the suffix is null.
            string effectiveFormat = "{0:" + format + "}";
            return prefix + String.Format( effectiveFormat, value ) + " " + suffix;
        }

        public static string VerifyScalarFormat( string targetFormat )
        {
            // Accepts F alone, a lone digit 0–4, or F followed by 0–4. Anything else, such as F5
            // or N2, falls back to F1.
            if ( Regex.Match( targetFormat, "^F?[0-4]?$" ).Success )
            {
                return targetFormat;
            }

            return "F1";
        }
        
        public static string NextScalarFormat( string currentFormat )
        {
            string newFormat;
            // Cycles F0→F1→F2→F3→F4→F0. A bare F counts as F2, and any other format starts again
            // at F1.
            switch( currentFormat )
            {
                case "F0":
                    newFormat = "F1";
                    break;
                case "F1":
                    newFormat = "F2";
                    break;
                case "F":
                case "F2":
                    newFormat = "F3";
                    break;
                case "F3":
                    newFormat    = "F4";
                    break;
                case "F4":
                    newFormat    = "F0";
                    break;
                default:
                    newFormat    = "F1";
                    break;
            }

            return newFormat;
        }

        public static int PrecisionDigits( string format, int defaultDigits = 0 )
        {
            int digits = defaultDigits;

            if( !String.IsNullOrEmpty( format ) && format.StartsWith( 'F' ) && format.Length > 1 )
            {
                // If the text after F is not an integer, TryParse sets digits to 0 rather than to
                // defaultDigits. So "Fx" gives 0, while "F" and null give the default.
                int.TryParse(format.Substring(1), out digits);
            }

            return digits;
        }

        public static float LeastSignificantFactor( string format )
        {
            // The default is 1 digit here, so F3 gives 0.001, and F or null give 0.1.
            return (float)( 1.0/Math.Pow(10,PrecisionDigits(format, 1)) );
        }
    }
}
