/*
 * Three availability states; Invalid, being zero, is what an unset value holds.
 */
namespace Pritatia.Efi.Comms;

public enum Availability
{
    Invalid,
    Available,
    Unavailable,
}
