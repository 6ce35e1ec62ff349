/*
 * Dash patterns a chart line can be drawn with.
 */
namespace Pritatia.Efi.Datalog.Charts
{
    public enum ChartLineStyle
    {
        Solid,
        Dot,
        Dash,
        DashDot,
        SmallDot
    }
}
