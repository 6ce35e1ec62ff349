namespace Pritatia.Efi.Datalog.Charts.Loading
{
    /// <summary>
    /// Holds a channel, its core type and platform target, all settable.
    /// </summary>
    class ProiverInformation : Channels.IO.IRawChannelProvider
    {
        public uint Channel { get; set; }

        public Sdk.CoreTypes CoreType { get; set; }

        public PlatformTarget PlatformSource { get; set; }
    }
}
