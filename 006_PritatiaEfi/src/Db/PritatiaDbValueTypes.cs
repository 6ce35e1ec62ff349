/*
 * Names the value kinds: unclassified, scalar, enumeration, boolean and table.
 */
namespace Pritatia.Efi.Db
{
    public enum PritatiaDbValueTypes
    {
        Unclassified,
        Scalar,
        Enumeration,
        Boolean,
        Table
    }
}
