/*
 * Adds nothing to Tuner, giving the same record a separate type.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi
{
    public class Owner : Tuner
    {

    }
}
