/*
 * Byte-sized device subtype codes; zero doubles as invalid-or-ECU, so an unset value reads as
 * InvalidOrEcu rather than as any peripheral.
 */
namespace Pritatia.Efi.Comms;

public enum EfiEndpointSubTypes : byte
{
    InvalidOrEcu            = 0x0,

    ShiftLight       = 0x1,
    Imu              = 0x2,
    Gps              = 0x3,
    DigitalDashIO_A  = 0x4,
    DigitalDashIO_B  = 0x5,
    Exo              = 0x6,
    Vvt              = 0x7,
    InjectorDrvr8Ch  = 0x8,
    Egt1Channel      = 0x9,
    Egt4Channel      = 0xA,
    Egt8Channel      = 0xB,
    CanBridge        = 0xC,
    TransCtrl        = 0xD,
    TransCtrl_Gm     = 0xE,
    MsdCdi8          = 0xF,
    CanIo            = 0x10,
    MsdNtkWbO2       = 0x11,
    MsdNtk5Ch        = 0x12,
    MsdNtkWbO2Ana    = 0x13,
    Gdi              = 0x14,
    GdiVvt           = 0x15,
    GdiPump          = 0x16,
    GdiDiag          = 0x17,

    WBAFR4           = 0x18,
    Relay4Channel    = 0x19,
    
    /// <summary>
    /// EcuMajor4 and EcuMajor5 sit at 0x40 and 0x50, apart from the contiguous 0x1 to 0x19 run of
    /// peripheral codes.
    /// </summary>
    EcuMajor4        = 0x40,
    EcuMajor5        = 0x50,

    NosMini          = 0x80,
    TestController   = 0xFD,
    IlmorOdo         = 0xFE,

    /// <summary>
    /// 0xFF is the largest value a byte holds, so no subtype code can sit above TestCart.
    /// </summary>
    TestCart         = 0xFF,
    
}
