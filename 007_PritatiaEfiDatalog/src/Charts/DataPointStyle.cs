/*
 * Marker shapes for data points; Circle is the only one defined.
 */
namespace Pritatia.Efi.Datalog.Charts
{
    public enum DataPointStyle
    {
        Circle
    }
}
