namespace Pritatia.Efi.Comms.Transport;

/// <summary>
/// Broadcast command codes stored as short, numbered contiguously from Announcement at zero to
/// FirmwareUnMute at seven.
/// </summary>
public enum BroadcastCommands : short
{
    Announcement = 0x00,
    AnnouncementRequest = 0x01,
    Shutdown = 0x02,
    StartStatus = 0x03,
    StopStatus = 0x04, 
    SendStatus = 0x05,
    FirmwareMute = 0x06,
    FirmwareUnMute = 0x07
}
