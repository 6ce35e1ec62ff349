/*
 * Declares dirty and existence flags that database-backed objects carry.
 */
namespace Pritatia.Efi.Database
{
    public interface IDbObject
    {
        bool Dirty { get; set; }
        bool Exists { get; set; }
    }
}
