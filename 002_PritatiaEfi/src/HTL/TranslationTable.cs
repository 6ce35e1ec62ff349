using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pritatia.Efi.IO;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL
{
    /// <summary>
    /// Host translation table of one product and table version: where each parameter lives in its
    /// region, the size of each region, and the channels of the monitor packet.
    /// Payload layout (host order): version byte, reserved byte, UInt16 table version, UInt16
    /// product, UInt16 monitor packet size, UInt32 flags; UInt32 region count, then per region
    /// UInt32 group and UInt32 size; UInt32 translation count, then 15-byte TranslationRecords;
    /// UInt32 channel count, then 8-byte ChannelRecords.
    /// </summary>
    public class TranslationTable : PritatiaSystemObject
    {
        public const byte BinaryFormatVersion = 1;

        private byte[] _raw = new byte[0];
        private Dictionary<uint, TranslationRecord> _translations = new Dictionary<uint, TranslationRecord>();
        private Dictionary<Sdk.Channels, ChannelRecord> _channels = new Dictionary<Sdk.Channels, ChannelRecord>();

        internal TranslationTable() : base(SystemObjectId.TranslationTableOid)
        {
            Regions = new ParameterGroups[0];
            RegionInfo = new Dictionary<ParameterGroups, uint>();
            Channels = new ChannelRecord[0];
        }

        public Products Product { get; private set; }
        public ushort TableVersion { get; private set; }
        public int MonitorPacketSize { get; private set; }
        public TranslationTableFlags Flags { get; private set; }
        public ParameterGroups[] Regions { get; private set; }

        /// <summary>
        /// Size in bytes of each region.
        /// </summary>
        public Dictionary<ParameterGroups, uint> RegionInfo { get; private set; }
        public IEnumerable<TranslationRecord> Translations => _translations.Values;
        public ChannelRecord[] Channels { get; private set; }

        public TranslationRecord Translation(uint id) => _translations[id];
        public TranslationRecord this[Parameters parameter] => Translation((uint)parameter);
        public ChannelRecord Channel(Sdk.Channels channel) => _channels[channel];

        /// <summary>
        /// The channel whose value sits at the given offset of the monitor packet.
        /// </summary>
        public Sdk.Channels ChannelAt(int packetOffset)
        {
            return Channels.FirstOrDefault(c => c.PacketOffset == packetOffset)?.Channel ?? Sdk.Channels.HTL_CH_ID_INVALID;
        }

        public override void Deserialize(Stream input)
        {
            _raw = new byte[input.Length - input.Position];
            input.ReadExactly(_raw);
            var reader = new CoreTypeReader(new MemoryStream(_raw), PlatformTarget.Host);
            var version = reader.ReadByte();
            if (version > BinaryFormatVersion)
            {
                throw new PritatiaObjectDeserializationException($"Unsupported Version:{version}<{BinaryFormatVersion}");
            }
            reader.ReadByte(); // reserved
            TableVersion = reader.ReadUInt16();
            Product = reader.ReadProduct();
            MonitorPacketSize = reader.ReadUInt16();
            Flags = (TranslationTableFlags)reader.ReadUInt32();

            Regions = new ParameterGroups[reader.ReadUInt32()];
            for (int i = 0; i < Regions.Length; i++)
            {
                Regions[i] = (ParameterGroups)reader.ReadUInt32();
                RegionInfo[Regions[i]] = reader.ReadUInt32();
            }
            for (uint n = reader.ReadUInt32(); n > 0; n--)
            {
                var record = new TranslationRecord(reader);
                _translations[record.Id] = record;
            }
            Channels = new ChannelRecord[reader.ReadUInt32()];
            for (int i = 0; i < Channels.Length; i++)
            {
                Channels[i] = new ChannelRecord(reader);
                _channels[Channels[i].Channel] = Channels[i];
            }
        }

        /// <summary>
        /// A table is only ever read from a file, so it is written back as it was read.
        /// </summary>
        public override void Serialize(Stream output)
        {
            output.Write(_raw, 0, _raw.Length);
        }

        public override string ToString() => $"HTT:{Product} v{TableVersion}";
    }
}
