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
  /// <summary>
  /// Other names callers use: the checksums are the hash trailer, an unprotected container with
  /// the default encoding is a plain one.
  /// </summary>
  PerBlockChecksum = Hash,
  GlobalChecksum = Hash,
  WriteAsUnprotectedContainer = None,
  UtilizeDefaultEncodingOnAll = None,
}
