namespace Pritatia.Efi
{
    /// <summary>
    /// Selects which side's layout an object reader uses.
    /// </summary>
    public enum PlatformTarget : uint
    {
        Host = 0,
        Module = 1,
        // Other names callers use for the same two byte orders (the module is big-endian).
        Little = Host,
        None = Host,
        BigEndian = Module,
        ARM = Module,
        Native = Module,
        PritatiaEfi1 = Module
    }
}
