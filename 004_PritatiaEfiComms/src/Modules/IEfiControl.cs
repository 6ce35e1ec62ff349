namespace Pritatia.Efi.Comms.Modules;

using Sdk;

/// <summary>
/// Gives scratch and parameter streams, the latter defaulting to Dynamic, plus buffered channel
/// reads.
/// </summary>
public interface IEfiControl
{
    Stream UserScratchStream { get; }

    Stream GetParameterStream (ParameterGroups grp = ParameterGroups.Dynamic);
    
    int ReadChannels (byte[] buffer, int offset, int count);
}
