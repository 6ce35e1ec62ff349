/*
 * Locates a public key by name, or a key by path.
 */
namespace Pritatia.Efi.Resources;

public interface IKeyLocator
{
  IPritatiaResource LocatePublicKey(string keyName);

  IPritatiaResource LocateKey(string keyPath);
}
