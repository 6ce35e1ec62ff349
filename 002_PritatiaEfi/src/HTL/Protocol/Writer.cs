using System;
using System.IO;
using Pritatia.Efi.IO;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.HTL.Protocol
{
    /// <summary>
    /// Constructs a binary form of a ProtocolStructures.Message and listens for the response.
    /// 
    /// </summary>
    public class Writer : PritatiaObjectWriter
    {
        private UInt32 _cntr;

        /// <summary>
        /// A random starting counter makes command ids unlikely to repeat across instances.
        /// </summary>
        public Writer(Stream msgOutputStream, PritatiaObjectContainerFlags flags) : base(msgOutputStream, flags, PlatformTarget.Host)
        {
            _cntr = (UInt32)new Random((int)DateTime.Now.Ticks).Next();
        }
        public void Write(Message msg)
        {
            // Every sent message gets a new id, which wraps past UInt32.MaxValue, and a fresh UTC
            // timestamp. Any caller-set values are overwritten.
            msg.CmdId = ++_cntr;
            msg.TimeStamp = DateTime.UtcNow;
            base.Write(msg);
        }


    }
}
