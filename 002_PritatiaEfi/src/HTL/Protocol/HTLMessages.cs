namespace Pritatia.Efi.HTL.Protocol 
{
    /// <summary>
    /// The type of message being passed in relation to the HTL server
    /// </summary>
    public enum HTLMessages : short
    {
        /// <summary>
        /// Message types used when Category is HTL; Error and later values start at 256.
        /// </summary>
        Invalid,

        Diagnostic,

        HandshakeSetup,

        HandshakeTareDown,

        Error = 256,

        TargetConnectionEvent = 257
    }

}
