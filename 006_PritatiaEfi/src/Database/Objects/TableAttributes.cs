/*
 * Flag set for the two table axes; the low nibble holds X-axis bits and the high nibble Y-axis
 * bits, so values combine with bitwise OR.
 */
using System;
namespace Pritatia.Efi.Database.Objects
{
    [Flags]
    public enum TableAttributes
    {
        None                = 0x00,
        XAxisReadonly       = 0x01,
        XAxisIndirect       = 0x02,
        XAxisUnused1        = 0x04,
        XAxisUnused2        = 0x08,
        YAxisReadonly       = 0x10,
        YAxisIndirect       = 0x20,
        YAxisUnused1        = 0x40,
        YAxisUnused2        = 0x80
    };
}
