/*
 * Holds one module's identity and capabilities (product, serial, firmware, hardware and HTT
 * versions, flags, packet sizes, bus id, short ASCII description) and converts it to and from
 * bytes. Serialize writes the version-2 layout with a fixed 24-byte description, and DoDeserialize
 * reads it back while also accepting versions 0 and 1. FromModuleInfo and FromSyncInfo build
 * modules from raw buffers read with PlatformTarget.Module, logging or swallowing parse errors
 * instead of throwing. A module flagged FromDisposition receives the fields of a matching module
 * through CopyTo, which then clears the flag.
 */
using Pritatia.Efi.Sdk;
using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;

using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace Pritatia.Efi.Objects
{
    public class PritatiaModule : PritatiaSystemObject, IEquatable<PritatiaModule>
    {
        /// <summary>
        /// Layout version that Serialize writes; DoDeserialize only warns on a higher version and
        /// still parses it with this layout.
        /// </summary>
        public const ushort CurrentObjectVersion = 2;
        /// <summary>
        /// Byte size of the description field; Serialize keeps at most 23 characters so a zero byte
        /// always fits.
        /// </summary>
        public const int MaxStringSize = 24;

        /// <summary>
        /// Copies from this module into the argument. The target must have the same product,
        /// firmware major and minor, and HTT version, and must still be FromDisposition, otherwise
        /// the same exception is thrown. Other parts of the firmware version may differ and are
        /// overwritten.
        /// </summary>
        internal void CopyTo(PritatiaModule fromDispositionModule)
        {
            if (Product != fromDispositionModule.Product)
            {
                throw new Exception($"Invalid Copy Target:{Product} vs {fromDispositionModule.Product}:{FirmwareVersion} vs {fromDispositionModule.FirmwareVersion} {HttVersion} vs {fromDispositionModule.HttVersion}");
            }
            if (FirmwareVersion.Major != fromDispositionModule.FirmwareVersion.Major)
            {
                throw new Exception($"Invalid Copy Target:{Product} vs {fromDispositionModule.Product}:{FirmwareVersion} vs {fromDispositionModule.FirmwareVersion} {HttVersion} vs {fromDispositionModule.HttVersion}");
            }
            if (FirmwareVersion.Minor != fromDispositionModule.FirmwareVersion.Minor)
            {
                throw new Exception($"Invalid Copy Target:{Product} vs {fromDispositionModule.Product}:{FirmwareVersion} vs {fromDispositionModule.FirmwareVersion} {HttVersion} vs {fromDispositionModule.HttVersion}");
            }
            if (HttVersion != fromDispositionModule.HttVersion)
            {
                throw new Exception($"Invalid Copy Target:{Product} vs {fromDispositionModule.Product}:{FirmwareVersion} vs {fromDispositionModule.FirmwareVersion} {HttVersion} vs {fromDispositionModule.HttVersion}");
            }
            if (!fromDispositionModule.FromDisposition)
            {
                throw new Exception($"Invalid Copy Target:{Product} vs {fromDispositionModule.Product}:{FirmwareVersion} vs {fromDispositionModule.FirmwareVersion} {HttVersion} vs {fromDispositionModule.HttVersion}");
            }

            fromDispositionModule.Description = Description;
            fromDispositionModule.Flags = Flags;
            fromDispositionModule.FirmwareVersion = FirmwareVersion;
            fromDispositionModule.HardwareVersion = HardwareVersion;
            fromDispositionModule.MaximumMonitorPacketSize = MaximumMonitorPacketSize;
            fromDispositionModule.Mtu = Mtu;
            fromDispositionModule.Serial = Serial;
           
            // Clearing the flag makes a second CopyTo into the same target throw.
            fromDispositionModule.FromDisposition = false;
        }

        /// <summary>
        /// Modules created through this public constructor are always FromDisposition, with an
        /// empty description.
        /// </summary>
        public PritatiaModule(Products product, SerialNumber serial, FirmwareVersion fw, ushort htt) : this(true)
        {
            Product = product;
            Serial=serial;
            HttVersion = htt;
            FirmwareVersion = fw;
        }

        internal PritatiaModule(bool fromDisposition=false) : base(SystemObjectId.PritatiaModuleOid)
        {
            // UInt16.MaxValue marks an object version that was never read.
            ObjectVersion = UInt16.MaxValue;
            Product = Products.Invalid;
            HardwareVersion = 0;
            Flags = ModuleInfoFlags.None;
            Serial = (SerialNumber)0ul;
            FirmwareVersion = FirmwareVersion.Invalid;
            MaximumMonitorPacketSize = 512;
            Mtu = 512;
            HttVersion = 0;
            Description = fromDisposition ? string.Empty : "Invalid";
            FromDisposition = fromDisposition;
        }

        public bool FromDisposition { get; internal set; }

        public bool Valid => (Product != Products.Invalid && FirmwareVersion != FirmwareVersion.Invalid);

        public ushort ObjectVersion { get; internal set; }
        public Products Product { get; internal set; }
        public SerialNumber Serial { get; internal set; }
        public FirmwareVersion FirmwareVersion { get; internal set; }
        public ushort HardwareVersion { get; internal set; }
        public ModuleInfoFlags Flags  {get; internal set;}
        public ushort Mtu { get; internal set; }
        public ushort MaximumMonitorPacketSize { get; internal set; }
        public ushort HttVersion { get; internal set; }
        public byte BusId { get; internal set; }
        public string Description { get; internal set; }

        /// <summary>
        /// A plain BinaryReader reads little-endian, unlike FromModuleInfo, which uses a
        /// Module-target reader.
        /// </summary>
        public override void Deserialize(Stream input)
        {
            BinaryReader br = new BinaryReader(input);
            DoDeserialize(br);
        }

        public override void Serialize(Stream output)
        {
            CoreTypeWriter writer = new CoreTypeWriter(output, PlatformTarget.Host);

            // Header layout: version, product, hardware version, flags (2 bytes each), serial (8),
            // firmware (4), monitor packet size, MTU, HTT (2 each), then two zero bytes, 28 bytes
            // in all before the description.
            writer.Write((ushort)CurrentObjectVersion);
            writer.Write((ushort)Product);
            writer.Write((ushort)HardwareVersion);
            writer.Write((ushort)Flags);
            writer.Write((ulong)Serial);
            writer.Write((uint)FirmwareVersion);
            writer.Write((ushort)MaximumMonitorPacketSize);
            writer.Write((ushort)Mtu);
            writer.Write((ushort)HttVersion);
            // The bus id slot and its padding byte are both written as zero.
            writer.WriteByte(0);
            writer.WriteByte(0);

            // ASCII encoding turns non-ASCII characters into '?'.
            byte[] desc = System.Text.Encoding.ASCII.GetBytes(Description);

            byte[] descToWrite = new byte[MaxStringSize];
            int i = 0;
            // Example: "ABC" becomes 41 42 43 followed by 21 zero bytes; a 30-character
            // description keeps 23 characters, and byte 23 is zero.
            while ((i < desc.Length) && (i < MaxStringSize-1))
            {
                descToWrite[i] = desc[i];
                i++;
            }
            descToWrite[i] = 0;

            writer.Write(descToWrite, 0, MaxStringSize);

        }

        /// <summary>
        /// Reads fields in the same order Serialize writes them; the stream must support Length and
        /// Position.
        /// </summary>
        void DoDeserialize(BinaryReader reader)
        {
            ObjectVersion = (ushort)reader.ReadUInt16();
            if (ObjectVersion > CurrentObjectVersion)
            {
                DebugLogger.SafeLogger(null).Warning("unknown format:"+ObjectVersion.ToString()+">"+CurrentObjectVersion.ToString());
            }

            ushort prodId = (ushort)reader.ReadUInt16();
            Product = PritatiaBitConverter.ToProduct((uint)prodId);
            // An unknown product id is logged, and parsing goes on with Product left Invalid.
            if (Product == Products.Invalid)
            {
                DebugLogger.SafeLogger(null).Warning("inval prod:" + prodId.ToString());
            }
            
            HardwareVersion = (ushort)reader.ReadUInt16();
            Flags = (ModuleInfoFlags)reader.ReadUInt16();
            Serial = (SerialNumber)reader.ReadUInt64();
            FirmwareVersion = new FirmwareVersion(reader.ReadUInt32());
            MaximumMonitorPacketSize = (ushort)reader.ReadUInt16();
            Mtu = (ushort)reader.ReadUInt16();

            long remainingBufferLength = reader.BaseStream.Length - reader.BaseStream.Position;
            // The four-byte HTT block is read only for version 1 or later, and only when at least
            // 28 bytes remain, enough for it plus the description. Otherwise HttVersion keeps its
            // constructor value of 0 and the description starts right away.
            if (ObjectVersion > 0 && remainingBufferLength >= PritatiaModule.MaxStringSize+4)
            {
                //older protocol had coupling field with driveid for can bus (bus 7 for lan)
                HttVersion = (ushort)reader.ReadUInt16();
                // Version 2 stores the bus id and one padding byte; version 1 has two bytes that
                // are skipped.
                if (ObjectVersion > 1)
                {
                    BusId = (byte)reader.ReadByte();
                    reader.ReadByte();
                }
                else
                {
                    reader.ReadUInt16();
                }
            }
                       
            byte[] description = new byte[MaxStringSize];
            // If fewer than 24 bytes are available, the rest of the array stays zero, so the scan
            // below stops there.
            reader.Read(description,0, MaxStringSize);

            int i = 0;
            // The description ends at the first control byte or byte of 0x7F or above, not only at
            // a zero; "AB" followed by a zero gives "AB", and 24 printable bytes give all 24.
            for(i=0; i < MaxStringSize; i++)
            {
                if ((description[i] <= 0x1F) || (description[i] >= 0x7F))
                {
                    break;
                }
            }

            Description = System.Text.Encoding.ASCII.GetString(description, 0, i);
        }

        /// <summary>
        /// Read errors, such as a truncated buffer, are logged, and the partly filled module is
        /// still returned, so callers should check Valid.
        /// </summary>
        public static PritatiaModule FromModuleInfo(byte[] buffer, int offset, int length)
        {
            PritatiaModule status = new PritatiaModule(false);
            EndianessReader sr = new EndianessReader(new MemoryStream(buffer, offset, length),PlatformTarget.Module);
            try
            {
                status.DoDeserialize(sr);
            }
            catch (Exception e)
            {
                DebugLogger.SafeLogger(null).Error("Parsing module info:"+length.ToString() + " :v:" + status.ObjectVersion.ToString() + ":"+ e.Message);
            }
            return status;
        }

        /// <summary>
        /// Parses a different layout of seven 32-bit words: serial, date code, firmware, OEM id,
        /// hardware revision, feature mask and product. Errors are swallowed; since Product comes
        /// last, a short buffer leaves Product Invalid and Valid false.
        /// </summary>
        public static PritatiaModule FromSyncInfo(byte[] buffer, int offset, int length)
        {
            PritatiaModule status = new PritatiaModule(false);
            EndianessReader sr = new EndianessReader(new MemoryStream(buffer, offset, length), PlatformTarget.Module);

            try
            {
                // The 32-bit serial is widened to the 64-bit SerialNumber.
                status.Serial = (SerialNumber)(ulong)sr.ReadUInt32();
                // The date code is converted but the result is discarded.
                DateCode.ToDateTime(sr.ReadUInt32());
                status.FirmwareVersion = new FirmwareVersion(sr.ReadUInt32());
                sr.ReadUInt32(); // OemId
                sr.ReadUInt32(); //32 bit value of HW REV
                sr.ReadUInt32(); // Feature mask
                status.Product = PritatiaBitConverter.ToProduct(sr.ReadUInt32());
                status.Description = status.Product.ToString();
                status.MaximumMonitorPacketSize = 832;
            }
            catch
            {
            }
            return status;
        }


        public override string ToString()
        {
            // Example: product, firmware, serial and HTT version, then flags, with "frdisp:"
            // prepended for disposition modules.
            string retString = $"{Product}:{FirmwareVersion}[{Serial}|{HttVersion}] flags:{Flags}";
            if (FromDisposition)
            {
                return "frdisp:" + retString;
            }
            return retString;
        }

        public override bool Equals(object obj) =>obj is PritatiaModule other && Equals (other);
        /// <summary>
        /// Hashes only product and serial, both of which Equals compares, so equal modules always
        /// hash alike.
        /// </summary>
        public override int GetHashCode() => Tuple.Create((UInt64)Product, (UInt64)Serial).GetHashCode();

        public bool Equals(PritatiaModule other)
        {
            // Bus id, flags, description and packet sizes do not affect equality.
            return (other != null) && (Product == other.Product) && (Serial == other.Serial) && (HttVersion == other.HttVersion) && (FirmwareVersion == other.FirmwareVersion);
        }

        /// <summary>
        /// Object.Equals returns true for two nulls, false when only one is null, and otherwise
        /// calls the virtual Equals.
        /// </summary>
        public static bool operator ==(PritatiaModule lhs, PritatiaModule rhs) => Object.Equals(lhs, rhs);
        public static bool operator !=(PritatiaModule lhs, PritatiaModule rhs) => !Object.Equals(lhs, rhs);

    }
}
