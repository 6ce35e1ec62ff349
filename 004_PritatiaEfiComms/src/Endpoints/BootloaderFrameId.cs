namespace Pritatia.Efi.Comms.Endpoints;

internal enum BootloaderFrameId : byte
{
    /// <summary>
    /// Each request id is its response id plus 0x10, e.g. InitReprogramming 0x11 answers with 0x1; keep
    /// that pairing when adding steps.
    /// </summary>
    InitReprogramming   = 0x11,
    EraseFlashResponse  = 0x1,
    SetOffsetAddress    = 0x12,
    SetOffsetResult     = 0x2,
    SendNextDataFrame   = 0x13,
    ProgramDataResult   = 0x3, 
    SendCrc             = 0x14,
    CalculateCrcResult  = 0x4,
    Finish              = 0x15,
    ProgramRCHWResult   = 0x5,
    
    
}
