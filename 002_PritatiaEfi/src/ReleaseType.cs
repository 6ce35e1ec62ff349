
/*
 * Byte-sized release kinds; Production, TestInternal, Invalid and All are second names sharing the
 * values of Release, Development, Unknown and UnknownByte.
 */
namespace Pritatia.Efi
{
    public enum ReleaseType : byte
    {
        Release = 0x00,
        Alpha = 0x0a,
        Beta = 0x0b,
        Development = 0x0d,
        Unknown = 0x0f,
        UnknownByte = 0xff,
        All = UnknownByte,
        ReleaseCandidate = 0x0c,
        Production = Release,
        TestInternal = Development,
        Invalid = Unknown
    }
}
