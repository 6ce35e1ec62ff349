/*
 * Holds the string tokens for the percentage and arithmetic offset operators as constants.
 */
namespace Pritatia.Efi.Scalars
{
    public class Offsets
    {
        public const string PercentAdd = "+%";
        public const string PercentSubtract = "-%";
        public const string Add = "+";
        public const string Subtract ="-";
        public const string Multiply = "*";
        public const string Divide = "/";

    }
}
