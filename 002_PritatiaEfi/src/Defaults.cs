/*
 * Shared format strings: "F1" shows 3.14159 as 3.1, and the date formats give an abbreviated
 * month, the day and the year.
 */
namespace Pritatia.Efi
{
    public static class Defaults
    {
        public const string NumberFormat = "G";
        public const string ScalarFormatString = "F1";
        public const string DateFormatString = "MMM dd, yyyy";
        public const string DateTimeFormatString = "MMM dd, yyyy (HH:mm)";
    }
}
