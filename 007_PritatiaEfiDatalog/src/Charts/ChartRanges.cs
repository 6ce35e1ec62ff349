/*
 * Limits on chart line weight, from 1 to 10.
 */
namespace Pritatia.Efi.Datalog.Charts
{
    public static class ChartRanges
    {
        public const int LineWeightMin = 1;
        public const int LineWeightMax = 10;
    }
}
