/*
 * Owner adds no members; it inherits Tuner's table, fields and ToString unchanged.
 */
namespace Pritatia.Efi.Database.Objects
{
    public class Owner : Tuner
    {
    }
}
