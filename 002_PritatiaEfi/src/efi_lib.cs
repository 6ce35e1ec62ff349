/*
 * Declares parameter flags, a unit enum and an 8-byte interop struct that pairs a float reading
 * with a status word.
 */
using System;
using System.Runtime.InteropServices;

namespace Pritatia.Efi
{
    /// <summary>
    /// Values are single bits that can be combined, e.g. KeyCycleRequired | EcuWriteable = 5.
    /// </summary>
    [Flags]
    public enum ParameterFlags : ulong
    {
        None = 0,
        KeyCycleRequired = 1,
        OnlineLockdown = 2,
        EcuWriteable = 4
    }

    /// <summary>
    /// Explicit offsets fix the layout: the float at byte 0 and the status at byte 4, 8 bytes in
    /// total.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size =8)]
    public struct FloatChannel 
    { 
        [FieldOffset(0)]
        public float value;
        [FieldOffset(4)]
        public uint status;

        public FloatChannel(float v, uint s)
        {
            value = v; status = s;
        }

        public override string ToString()
        {
            return string.Format("{0}[{1}]", value, status);
        }
    }

    public enum Units : int
    {
        Number
    }
}
