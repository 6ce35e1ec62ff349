/*
 * Declares a defaults object and a flag for suppressing defaults.
 */
namespace Pritatia.Efi.Database
{
    public interface IDbPreferenceObject
    {
        bool SuppressDefaults { get; set; }

        object Defaults { get; set; }
    }
}
