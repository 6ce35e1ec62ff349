/*
 * Numeric ids of functional parameters: zero is Invalid, and the two nitrous stages are 10 and 11.
 */
namespace Pritatia.Efi.Sdk
{
    public static class FunctionalParameters
    {
        public const uint Invalid = 0;
        public const uint ValuesOverTime = 1;
        public const uint NitrousStage1PercentOverTime = 10;
        public const uint NitrousStage2PercentOverTime = 11;
    }
}
