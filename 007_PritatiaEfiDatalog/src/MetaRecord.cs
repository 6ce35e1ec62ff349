/*
 * Describes one record type in a log: its id, length, flags and encoding, its source product,
 * serial, firmware and httversion, and its channels. One constructor wraps a native record handle.
 * The others build a monitor-packet description for legacy sources, optionally from a translation
 * table, which can also fill the channel list through InitializeChannelsFromHtt.
 */
using System;

using Pritatia.Efi.HTL;

using Products  = Pritatia.Efi.Sdk.Products;

namespace Pritatia.Efi.Datalog
{
    public class MetaRecord : IDataLogChannelSource
    {
        /// <summary>
        /// The record id, returned as a ushort.
        /// </summary>
        public ushort InstanceId { get => (ushort)Id; }
        public Products Product {get; internal set;}
        public ulong Serial {get; internal set;}

        public FirmwareVersion FirmwareVersion {get; internal set;}
        public ushort HttVersion {get; internal set;}

        public bool ChannelDescriptionsPresent => _channelOriginallyProvided;

        public bool ValidChannels {get; internal set;}
        internal RecordIds Id { get; private set;}
        internal ushort Length {get; private set;}

        public RecordFlags Flags {get; private set;}
        public RecordEncoding Encoding => _encoding;
        
        public ChannelInfo[] Channels {get; internal set;}

        internal IntPtr _recordHandle = IntPtr.Zero;

        /// <summary>
        /// Only this constructor sets ValidChannels to true; the legacy constructors leave it false
        /// and keep a zero handle.
        /// </summary>
        internal MetaRecord(IntPtr recHandle, RecordIds id, ushort length, RecordFlags flags = RecordFlags.None)
        {
            _recordHandle = recHandle;
            Id = id;
            Length = length;
            Flags = flags;
            ValidChannels = true;
            Channels = Array.Empty<ChannelInfo>();
        }
        internal bool _channelOriginallyProvided = false;
        
        /// <summary>
        /// Stays ParseError unless something assigns it.
        /// </summary>
        internal RecordEncoding _encoding = RecordEncoding.ParseError;

        /// <summary>
        /// Id 0, which Record.Valid reads as not valid.
        /// </summary>
        static internal MetaRecord Invalid
        = new MetaRecord(IntPtr.Zero, (RecordIds)(ushort)0, 0);


        /// <summary>
        /// Works only on a record with no channels yet and throws otherwise. It builds one
        /// ChannelInfo per translation-table channel, using that channel's number, type and storage
        /// size and no flags, and returns true whenever it returns.
        /// </summary>
        internal bool InitializeChannelsFromHtt(TranslationTable htt)
        {
            if(Channels.Length != 0)
            {
                throw new PritatiaUnknownException("Why use this method if the datalog contained data!");
            }
            Channels = new ChannelInfo[htt.Channels.Length];
            for(uint i = 0; i < htt.Channels.Length; i++)
            {
                var ck = htt.Channels[i];
                Channels[i] = new ChannelInfo(
                    (uint)ck.Channel,
                    this,
                    ck.Type,
                    ChannelFlags.None,
                    ck.StorageSize
                    );
            }
            return true;
        }

        public override string ToString()
        {
            return $"MRec:{Id.ToString()} bytes:{Length.ToString()} flgs:[{Flags.ToString()}] enc:{Encoding.ToString()} fr:{Product.ToString()} fw:{FirmwareVersion?.ToString()} htt:{HttVersion.ToString()} Ch cnt:{Channels.Length.ToString()}";
        }

        internal MetaRecord(Products legacyProduct, FirmwareVersion fwVersion, UInt64 legacySerial, int monitorPacketSize)
        {
            Id = RecordIds.MonitorPacket;
            Product = legacyProduct;
            Serial = legacySerial;
            FirmwareVersion = fwVersion;
            HttVersion = 0;
            // The packet size is cast to ushort, so it must stay below 65536 to be kept as is.
            Length = (ushort)monitorPacketSize;
            Channels = Array.Empty<ChannelInfo>();
        }

        internal MetaRecord(TranslationTable translationTable, FirmwareVersion fwVersion, UInt64 legacySerial)
        :this(translationTable.Product, fwVersion, legacySerial, translationTable.MonitorPacketSize)
        {
        
            HttVersion = translationTable.TableVersion;
        }
    }
}
