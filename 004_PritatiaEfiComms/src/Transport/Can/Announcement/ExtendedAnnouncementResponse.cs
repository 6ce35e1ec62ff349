/*
 * Decodes an announcement reply whose first byte selects a disposition. The remaining bytes are
 * read big-endian into either InterfaceInformation or HardwareInformation, each of which keeps its
 * disposition in the base class.
 */
namespace Pritatia.Efi.Comms.Transport.Can.Announcement
{
    using Pritatia.Efi.Comms.Transport.Can;
    using Pritatia.Efi.IO;
    using Pritatia.Efi.Sdk;
    using System;
    using System.IO;

    public abstract class ExtendedAnnouncementResponse
    {
        /// <summary>
        /// Returns null for null or empty input and for any disposition other than the two handled.
        /// </summary>
        public static ExtendedAnnouncementResponse Parse(byte[] payloadLessSubType)
        {
            if (payloadLessSubType == null || payloadLessSubType.Length == 0)
            {
                return null;
            }

            var reader = new CoreTypeReader(new MemoryStream(payloadLessSubType), PlatformTarget.BigEndian);
            var announceDispo = (AnnouncementDisposition)reader.ReadByte();

            switch (announceDispo)
            {
                case AnnouncementDisposition.InterfaceInformation:
                    // C# evaluates arguments left to right, so the fields are read in the order
                    // listed: product, major, minor, then the 16-bit version.
                    return new InterfaceInformation(
                        reader.ReadProduct(),
                        reader.ReadByte(),
                        reader.ReadByte(),
                        reader.ReadUInt16()
                    );

                case AnnouncementDisposition.HardwareInformation:
                    return new HardwareInformation(
                        reader.ReadProduct(),
                        reader.ReadUInt16(),
                        reader.ReadUInt16()
                    );

                default: break;
            }

            return null;
        }

        public ExtendedAnnouncementResponse(AnnouncementDisposition dispo)
        {
            this.Disposition = dispo;
        }

        public AnnouncementDisposition Disposition { get; }
    }

    public class HardwareInformation : ExtendedAnnouncementResponse
    {
        internal HardwareInformation(
            Products product,
            ushort hardwareVersion,
            ushort flags
            ) : base(AnnouncementDisposition.HardwareInformation)
        {
            this.Product = product;
            this.HwVersion = hardwareVersion;
            this.Flags = flags;
        }

        public Products Product { get; set; }

        public ushort HwVersion { get; set; }

        public ushort Flags { get; set; }

        public override string ToString()
        {
            // Flags are shown in hex with at least two digits. A value of 5 prints 0x05 and 0x1234
            // prints 0x1234.
            return $"{this.Product} (hw:{this.HwVersion} flags:0x{this.Flags:x2})";
        }
    }

    public class InterfaceInformation : ExtendedAnnouncementResponse
    {
        internal InterfaceInformation(
            Products product,
            byte major,
            byte minor,
            ushort httVersion
        ) : base(AnnouncementDisposition.InterfaceInformation)
        {
            this.Product = product;
            // Only major and minor are set, and ToString(2) below prints them as "major.minor".
            this.FirmwareVersion = new Version(major, minor);
            this.HttVersion = httVersion;
        }

        public Products Product { get; set; }

        public Version FirmwareVersion { get; set; }

        public ushort HttVersion { get; set; }

        public override string ToString()
        {
            return $"{this.Product}" +
                $"(v:{this.FirmwareVersion.ToString(2)} htt:{this.HttVersion})";
        }
    }
}
