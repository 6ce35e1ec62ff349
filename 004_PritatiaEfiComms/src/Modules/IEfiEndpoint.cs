namespace Pritatia.Efi.Comms.Modules;

using Sdk;
using Pritatia.Efi.Objects;

/// <summary>
/// Exposes a module, its availability, and hashes over parameter-group offset and length ranges.
/// </summary>
public interface IEfiEndpoint
{
    PritatiaModule Module { get; }
    bool Available { get; }

    byte[] GetHash (ParameterGroups icf, uint offset, uint length);
}
