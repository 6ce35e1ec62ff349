namespace Pritatia.Efi.Comms.Endpoints;

internal enum BootloaderFrameId : byte
{
    /// <summary>
    /// Each request id is its response id plus 0x10, e.g. EraseFlash 0x11 answers with 0x1; keep
    /// that pairing when adding steps.
    /// </summary>
    EraseFlash          = 0x11,
    EraseFlashResponse  = 0x1,
    SetOffset           = 0x12,
    SetOffsetResult     = 0x2,
    ProgramData         = 0x13,
    ProgramDataResult   = 0x3, 
    CalculateCrc        = 0x14,
    CalculateCrcResult  = 0x4,
    ProgramRCHW         = 0x15,
    ProgramRCHWResult   = 0x5,
    
    
}
