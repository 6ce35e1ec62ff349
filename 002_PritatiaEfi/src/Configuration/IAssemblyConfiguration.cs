/*
 * Settings contract that also exposes a namespace string.
 */
using Pritatia.Efi.UserSettings;

namespace Pritatia.Efi.Configuration;

public interface IAssemblyConfiguration : ISettings
{
  string MyNameSpace { get; }
}
