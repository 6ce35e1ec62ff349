namespace Pritatia.Efi.Comms.Transport.Can.Announcement;

public enum AnnouncementDisposition : byte
{
    InterfaceInformation = 0x0,
    HardwareInformation = 0x1,
    /// <summary>
    /// The announcement a module gives by default: its interface information.
    /// </summary>
    Normal = InterfaceInformation,
}
