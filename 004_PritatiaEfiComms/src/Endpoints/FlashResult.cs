/*
 * Flash step outcomes; Unknown is -1, so Erased takes zero and the rest count up.
 */
namespace Pritatia.Efi.Comms.Endpoints;

internal enum FlashResult
{
    Unknown = -1,
    Erased,
    EraseFailed,
    AddressSet,
    AddressFailed,
    DataProgrammed,
    DataFailed,
    CrcDone,
    CrcFailed,
    Finished,
    CompleteFailed,
}
