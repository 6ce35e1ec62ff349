namespace Pritatia.Efi
{
    /// <summary>
    /// Selects which side's layout an object reader uses.
    /// </summary>
    public enum PlatformTarget : uint
    {
        Host = 0,
        Module = 1
    }
}
