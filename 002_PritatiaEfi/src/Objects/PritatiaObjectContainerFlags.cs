namespace Pritatia.Efi.Objects;

/// <summary>
/// Bit values combine; All is 7, the three set together.
/// </summary>
public enum PritatiaObjectContainerFlags
{
  None = 0,
  Hash = 1,
  Compression = 2,
  Encryption = 4,
  All = Encryption | Compression | Hash, // 0x00000007
}
