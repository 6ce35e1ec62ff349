/*
 * Bit flags for how a message is transmitted; Async is the lowest bit.
 */
using System;

namespace Pritatia.Efi.HTL.Protocol 
{
    [Flags]
    public enum ProtocolFlags : byte
    {
        None,
        Async = 0x0001
    }

}
