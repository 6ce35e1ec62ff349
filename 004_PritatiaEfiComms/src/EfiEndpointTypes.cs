/*
 * Endpoint category codes stored as uint; zero, the default, is Software.
 */
namespace Pritatia.Efi.Comms;

public enum EfiEndpointTypes : uint
{
    Software          = 0x0,
    Any               = 0x1,
    ECU               = 0x2,
    DashOrHandheld    = 0x3,
    SubTypedDevice    = 0x4,

    Raw = 0x5,
}
