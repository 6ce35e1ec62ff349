/*
 * An HTL event object that carries two 32-bit values, an event type and a code. Serialize writes
 * them as eight raw bytes in that order, and Deserialize reads them back in the same order.
 */
using System;
using System.IO;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.HTL.Events
{
    
    public class HTLEvent : PritatiaSystemObject
    {

        /// <summary>
        /// Leaves Event and Code at zero until Deserialize sets them from a stream.
        /// </summary>
        internal HTLEvent() : base(SystemObjectId.HTLEventOid)
        {
            
        }

        internal HTLEvent(uint eventType, uint code) : base(SystemObjectId.HTLEventOid)
        {
            Event = eventType;
            Code = code;
        }
        
        public UInt32 Event { get; private set; }
        public UInt32 Code { get; private set; }

        public override void Deserialize(Stream input)
        {
            var hrw = new BinaryReader(input);
            Event = hrw.ReadUInt32();
            Code = hrw.ReadUInt32();
        }

        public override void Serialize(Stream output)
        {
            // BitConverter produces the bytes in the running machine's byte order.
            output.Write(BitConverter.GetBytes(this.Event), 0, 4);
            output.Write(BitConverter.GetBytes(Code), 0, 4);
        }
    }
}
