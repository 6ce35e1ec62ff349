namespace Pritatia.Efi.Comms.Transport.Can.Announcement;

public enum AnnouncementDisposition : byte
{
    InterfaceInformation = 0x0,
    HardwareInformation = 0x1,
}
