namespace Pritatia.Efi.Comms.Protocol;

/// <summary>
/// ECU command codes held as uint; the enum mixes command numbers with single-bit protection values
/// and size constants.
/// </summary>
public enum EcuCommands : uint
{
    /// <summary>
    /// Null is zero, the default of any unset EcuCommands value.
    /// </summary>
    Null                         = 0x00000000,
    LogStatus                    = 0x25,
    LogInfo                      = 0x26,
    DeleteLog                    = 0x27,
    EraseLog                     = 0x28,
    ReadLog                      = 0x29,
    // Exo compatible Commands
    FactoryCalibrationRead       = 0x34,
    FactoryCalibrationWrite      = 0x35,
    FactoryCalibrationStore      = 0x36,
    FactoryDiagnosticRead1       = 0x37,
    FactoryDiagnosticRead2       = 0x38,
    FactoryDiagnosticRead3       = 0x39,
    FactoryDiagnosticRead4       = 0x3A,
    FactoryDiagnosticRead5       = 0x3B,
    FactoryDiagnosticSelfTest    = 0x3C,
    FactoryDiagnosticCalibrate   = 0x3D,
    FactoryRESERVED4             = 0x3E,
    FactoryRESERVED5             = 0x3F,
    // Monitor Handheld Commands
    MonitorHeader                = 0x40,
    MonitorRead                  = 0x41,
    CanCommandMonitorLCDHeader   = 0x42,
    MonitorRead4                 = 0x43,
    MonitorRead5                 = 0x44,
    // Controller Identification
    ControllerInfo               = 0x45,
    // Run/Control Commands
    StaticTimingSet              = 0x46,  
    StaticTimingGet              = 0x47,
    StaticTimingClear            = 0x48,
    TpsAutoSetStart              = 0x49,
    TpsAutoSetStop               = 0x4A,
    RtcRead                      = 0x4B,
    RtcWrite                     = 0x4C,
    SetConfigPassword            = 0x4D,
    ClearConfigPassword          = 0x4E,
    /// <summary>
    /// The PROTECT_ values are single bits from 0x01 to 0x40 that can be ORed into a mask, e.g.
    /// config writes plus config reads gives 0x03; PROTECT_FIRMWARE_UPDATES has the same value as
    /// MonitorHeader, so a raw 0x40 maps to either name.
    /// </summary>
    PROTECT_CONFIG_WRITES        = 0x01,
    PROTECT_CONFIG_READS         = 0x02,
    PROTECT_TPS_AUTOSET          = 0x04,
    PROTECT_FIXED_TIMING         = 0x08,
    PROTECT_MONITOR_READS        = 0x10,
    PROTECT_INTERNAL_LOG         = 0x20,
    PROTECT_FIRMWARE_UPDATES     = 0x40,
    PROFILE_NUMBER_READ          = 0x4F,
    CLEAR_FUEL_LEARN             = 0x50,
    RELOAD_PREVIOUS_CONFIG       = 0x51,

    LegacySyncInfo               = 0x52,
    ECU_INFO                     = 0x53,
    EngineShutdown               = 0x64,
    EngineStartup                = 0x65,

    WHOLECONFIG_GETINFO          = 0x6E, // Retrieve info about our current whole config
    WHOLECONFIG_READ             = 0x6F, // Read a segment of the whole config;

    DisplayString                = 0x78,

    /// <summary>
    /// These two are sizes rather than commands: 0x400 is 1024 and 0x100 is 256; cast to an integer
    /// to use them as lengths.
    /// </summary>
    DISPLAY_STRING_SIZE          = 0x400,
    DISPLAY_TITLE_STRING_SIZE    = 0x100,

    // CAN DPv2 Profile
    CAN_COMMAND_HHCONFIG_READ      = 0x100C9,
    CAN_COMMAND_HHCONFIG_WRITE     = 0x100CA,
    CAN_COMMAND_HHCONFIG_CRC       = 0x100CB,

    CAN_COMMAND_LOG_START          = 0xCC,
    CAN_COMMAND_LOG_STOP           = 0xCD,

    CAN_COMMAND_LCD_IO_READ        = 0xD2,
    CAN_COMMAND_LCD_IO_WRITE       = 0xD3,

    /// <summary>
    /// FIRMWARE_OLD fits in a byte, while the other firmware codes use the full 32-bit range; the
    /// uint base lets them compile, as 0xEEEEEEEE exceeds int.MaxValue.
    /// </summary>
    FIRMWARE_OLD                   = 0xEE,
    FIRMWARE_UPDATE                = 0xEEEEEEEE,
    FIRMWARE_FLASHLOAD             = 0xEEEEEEEF,
    FIRMWARE_FLASHBLOCK            = 0xEEEEEEFF,
    FIRMWARE_FLASHEND              = 0xEEEEEEFE,
    FIRMWARE_FLASHOFFSET           = 0xEEEEEFFF,
    FIRMWARE_FLASHPROGRAM          = 0xEEEEEFFE,
}
