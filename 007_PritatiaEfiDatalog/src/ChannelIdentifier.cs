/*
 * Identifies one logged channel by product, serial number, record id and channel number. It acts
 * as an immutable key with value equality over all four fields. The hash code is computed on first
 * request and then reused, which holds because every property is get-only.
 */
using System;

namespace Pritatia.Efi.Datalog
{
    public class ChannelIdentifier : IEquatable<ChannelIdentifier>
    {
        private bool _hashed;
        private int _hash;
        public ChannelIdentifier(ChannelIdentifier other) {
            Product = other.Product;
            Serial = other.Serial;
            Channel = other.Channel;
            RecordId = other.RecordId;
        }

        /// <summary>
        /// If the source's record id is wider than a byte, the explicit cast keeps only its low
        /// eight bits.
        /// </summary>
        public ChannelIdentifier(Charts.DatalogChannelSourceIdentifier source, uint channel) {
            Product = source.Product;
            Serial = source.Serial;
            Channel = channel;
            RecordId = (byte)source.RecordId;
        }

        public ChannelIdentifier(Efi.Sdk.Products product, SerialNumber serial, uint channel, byte rec) {
            Product = product;
            Serial = serial;
            Channel = channel;
            RecordId = rec;
        }

        public override bool Equals(object obj) {
            var c = false;
            if (obj is ChannelIdentifier o) {
                c = Equals(o);
            }
            return c;
        }

        public bool Equals(ChannelIdentifier other) {
            if (other == null) {
                return false;
            }

            return RecordId == other.RecordId
                && Product == other.Product
                && Serial == other.Serial
                && Channel == other.Channel;
        }

        /// <summary>
        /// XORs the four fields, so equal identifiers always hash alike, but different ones can
        /// collide. For example, record 0 with channel 1 and record 1 with channel 0 both give 1
        /// before product and serial are mixed in.
        /// </summary>
        public override int GetHashCode() {
            if (!_hashed) {
                _hash = RecordId;
                _hash ^= (int)Channel;
                _hash ^= Serial.GetHashCode();
                _hash ^= (int)Product;
                _hashed = true;
            }
            return _hash;
        }

        public Efi.Sdk.Products Product { get; }

        public byte RecordId { get; }

        public SerialNumber Serial { get; }

        public uint Channel { get; }
        
        /// <summary>
        /// There is no separator between record id and channel text, so record 3 is followed
        /// directly by whatever ChannelBitConverter renders for the channel.
        /// </summary>
        public override string ToString() {
            return string.Format("{0}-{1}-{2}{3}", Product, Serial, RecordId, ChannelBitConverter.ToString(Channel));
        }
    }
}
