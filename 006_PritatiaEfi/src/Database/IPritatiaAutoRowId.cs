/*
 * Contract for an object exposing a settable, nullable long Id.
 */
namespace Pritatia.Efi.Database
{
    public interface IPritatiaAutoRowId
    {
        long? Id { get; set; }
    }
}
