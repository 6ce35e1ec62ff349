/*
 * Holds the format version numbers for string tables, calibration files and the protocol, each 1.
 */
namespace Pritatia.Efi.IO
{
    public class Versions
    {
        internal const uint StringTableFileFormatVersion = 1;
        internal const uint CalibrationFileFormatVersion = 1;
        internal const uint ProtocolFormatVersion = 1;
    }
}
