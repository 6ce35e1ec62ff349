/*
 * Bit flags on a message; Response marks a reply.
 */
using System;

namespace Pritatia.Efi.HTL.Protocol 
{
    [Flags]
    public enum MessageFlags : int
    {
        None = 0,
        Response = 0x1
    }

}
