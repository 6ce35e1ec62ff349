/*
 * Holds one record read from a log: its meta description, its timestamp and its payload bytes.
 */
using System;


namespace Pritatia.Efi.Datalog
{
    public class Record
    {
        private readonly ulong _timestamp;

        public MetaRecord Meta { get; private set;}

        internal Record(MetaRecord meta, UInt64 timestamp, byte[] buffer)
        {
            Meta        = meta;
            _timestamp  = timestamp;
            Buffer      = buffer;
        }

        public long TimeStamp {get => (long)_timestamp;}
        public byte[] Buffer {get; private set;}

        /// <summary>
        /// A record whose meta has id 0, such as MetaRecord.Invalid, is not valid.
        /// </summary>
        public bool Valid => (ushort)Meta.Id != 0;

        public override string ToString()
        {
            return $"Rec[{Meta.Id}]@{TimeStamp}";
        }
    }
}
