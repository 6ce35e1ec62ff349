namespace Pritatia.Efi.Datalog.Charts.Loading
{
    /// <summary>
    /// Holds only a core type and platform target, both settable.
    /// </summary>
    class ProiverInformation : Channels.IO.IRawChannelProvider
    {
        public Sdk.CoreTypes CoreType { get; set; }

        public PlatformTarget PlatformSource { get; set; }
    }
}
