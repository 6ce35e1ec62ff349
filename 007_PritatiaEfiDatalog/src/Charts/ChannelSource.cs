/*
 * Identifies a datalog channel source by product, serial, firmware major and minor, record id and
 * index, with value equality, a cached hash and a fixed 16-byte binary layout. ChannelSource holds
 * such an identifier, the product, serial and version taken from it, and an observable list of
 * channels of one sample type. Adding a channel records its position in a lookup cache keyed by
 * channel id, and TryFind consults that cache before scanning the list. Disposing the source
 * disposes each channel and empties both the list and the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts
{
    public class DatalogChannelSourceIdentifier : IEquatable<DatalogChannelSourceIdentifier>
    {
        /// <summary>
        /// Named values 0 to 4 for the Index slot, with CompareMaxIndices giving their count of
        /// five.
        /// </summary>
        public const int PrimarySourceIndex = 0; 
        public const int Compare1SourceIndex = 1;
        public const int Compare2SourceIndex = 2;
        public const int Compare3SourceIndex = 3;
        public const int Compare4SourceIndex = 4;
        public const int CompareMaxIndices = 5;

        /// <summary>
        /// The hash is computed once and reused, which holds because every field it reads is
        /// get-only and set only in constructors.
        /// </summary>
        private bool _hashed = false;
        private int _hash = 0;

        public Products Product { get; }

        public SerialNumber Serial { get; }

        public byte Major { get; }

        public byte Minor { get; }

        public ushort RecordId { get; }

        public short Index { get; }

        /// <summary>
        /// Leaves the serial at 0 and Major, Minor, RecordId and Index at their default of 0.
        /// </summary>
        public DatalogChannelSourceIdentifier(Products product)
            : this(product, (SerialNumber)0ul)
        {
        }

        public DatalogChannelSourceIdentifier(Products product, SerialNumber serial)
        {
            Product = product;
            Serial = serial;
        }

        /// <summary>
        /// Copies all six identifying fields, so the copy equals the original; the hash cache is
        /// not copied and is recomputed on demand.
        /// </summary>
        public DatalogChannelSourceIdentifier(DatalogChannelSourceIdentifier other)
        {
            RecordId = other.RecordId;
            Major = other.Major;
            Minor = other.Minor;
            Product = other.Product;
            Serial = other.Serial;
            Index = other.Index;
        }

        /// <summary>
        /// The version parts are cast to byte, so only their low eight bits are kept.
        /// </summary>
        public DatalogChannelSourceIdentifier(Products product, FirmwareVersion version, SerialNumber serial, ushort logid, short index) : this(product, serial)
        {
            Major = (byte)version.Major;
            Minor = (byte)version.Minor;
            RecordId = logid;
            Index = index;
        }

        public override bool Equals(object obj)
        {
            bool equals = false;
            if(obj is DatalogChannelSourceIdentifier other)
            {
                equals = Equals(other);
            }
            return equals;
        }

        /// <summary>
        /// Equality needs all six fields to match, while ToString shows only product, serial and
        /// record id, so two unequal identifiers can print the same text.
        /// </summary>
        public bool Equals(DatalogChannelSourceIdentifier other)
        {
            if (other == null) return false;
            return this.RecordId == other.RecordId
                && this.Major == other.Major
                && this.Minor == other.Minor
                && this.Product == other.Product
                && this.Serial == other.Serial
                && this.Index == other.Index;
        }

        /// <summary>
        /// Example: RecordId 3 and Index 1 give (3 &lt;&lt; 16) | 1 = 196609, which is then XORed
        /// with the serial's hash, the product value and (Major &lt;&lt; 8) | Minor, e.g. 517 for
        /// major 2 and minor 5.
        /// </summary>
        public override int GetHashCode()
        {
            if(!_hashed)
            {
                _hash = (RecordId << 16) | Index;
                _hash = _hash ^ Serial.GetHashCode();
                _hash = _hash ^ ((int)Product);
                _hash = _hash ^ ((Major << 8) | Minor);
                _hashed = true;
            }

            return _hash;
        }

        public override string ToString()
        {
            return $"{Product}-{Serial}[{RecordId}]";
        }

        public byte[] GetBytes()
        {
            byte[] bytes = new byte[16];
            WriteBytes(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// Writes exactly 16 little-endian bytes from offset: product in 2 bytes at 0, serial in 8
        /// at 2, record id in 2 at 10, major at 12, minor at 13 and index in 2 at 14. The buffer
        /// must hold offset + 16 bytes, or creating the stream throws.
        /// </summary>
        public void WriteBytes(byte[] buffer, int offset)
        {
            var stream = new System.IO.BinaryWriter(new System.IO.MemoryStream(buffer, offset, 16));
            stream.Write((short)Product);
            stream.Write((ulong)Serial);
            stream.Write(RecordId);
            stream.Write(Major);
            stream.Write(Minor);
            stream.Write(Index);
        }

        /// <summary>
        /// Reads fields at the offsets WriteBytes uses, so bytes must be at least 16 long; the
        /// product handed to the chained constructor is replaced at once.
        /// </summary>
        public DatalogChannelSourceIdentifier(byte[] bytes)
            : this((Products)UInt16.MaxValue)
        {
            Product = PritatiaBitConverter.ToProduct(BitConverter.ToUInt16(bytes, 0));
            Serial = (SerialNumber)(ulong)BitConverter.ToUInt16(bytes, 2);
            RecordId = BitConverter.ToUInt16(bytes, 10);
            Major = bytes[12];
            Minor = bytes[13];
            Index = BitConverter.ToInt16(bytes, 14);           
        }
    }

    public abstract class ChannelSource<TSampleData> : BaseChartItem, IChannelSource, IDisposable
    {
        public ChartData Log { get; set; }

        public DatalogChannelSourceIdentifier Id { get; }

        public ObservableCollection<Channel<TSampleData>> Channels { get; private set; }

        /// <summary>
        /// Maps a channel id to its index in Channels and is filled only from Add events, so
        /// TryFind still checks the sample type and falls back to a full scan.
        /// </summary>
        private Dictionary<uint, int> _lookupCache;

        public Products Product { get; protected set; }

        public FirmwareVersion Version { get; protected set; }

        public SerialNumber SerialNumber { get; protected set; }

        public ChannelSource(DatalogChannelSourceIdentifier id, ChartData parent)
        {
            Id = id;
            Product = id.Product;
            SerialNumber = id.Serial;
            Version = new FirmwareVersion(id.Major, id.Minor, 0);
            Log = parent;
            Channels = new ObservableCollection<Channel<TSampleData>>();
            // Subscribed before any channel exists, so every later Add reaches the lookup cache.
            Channels.CollectionChanged += Channels_CollectionChanged;
            _lookupCache = new Dictionary<uint, int>();
        }

        private void Channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Only Add is handled, and only its first new item; re-adding an id overwrites its
                // index, and other actions leave the cache unchanged.
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems[0] is Channel<TSampleData> series)
                    {
                        if (_lookupCache.ContainsKey(series.Id))
                        {
                            _lookupCache[series.Id] = e.NewStartingIndex;
                        }
                        else
                        {
                            _lookupCache.Add(series.Id, e.NewStartingIndex);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// A channel qualifies only if its CurrentSample is non-null and its exact runtime type is
        /// TSampleData, so subclasses do not match. The cached index is tried first, then channels
        /// are scanned in order and the first match wins; on failure series stays null.
        /// </summary>
        public bool TryFind(uint id, out Channel<TSampleData> series)
        {
            series = null;
            if (_lookupCache.ContainsKey(id))
            {
                if(Channels[_lookupCache[id]].CurrentSample != null)
                {
                    if (Channels[_lookupCache[id]].CurrentSample.GetType() == typeof(TSampleData))
                    {
                        series = Channels[_lookupCache[id]];
                        return true;
                    }
                }
            }

            for (int i = 0; i < Channels.Count; i++)
            {
                var tempSeries = Channels[i];
                if (tempSeries.Id == id)
                {
                    if (tempSeries.CurrentSample != null)
                    {
                        if (tempSeries.CurrentSample.GetType() == typeof(TSampleData))
                        {
                            series = tempSeries;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private bool disposedValue;
        /// <summary>
        /// Cleanup runs once and later calls do nothing; each channel is disposed before the list
        /// is cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _lookupCache.Clear();
                    foreach (var channel in Channels)
                    {
                        channel.Dispose();
                    }
                    Channels.Clear();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
