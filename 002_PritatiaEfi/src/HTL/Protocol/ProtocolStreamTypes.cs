namespace Pritatia.Efi.HTL.Protocol 
{
    /// <summary>
    /// Types of streams. Used by the Clients and Server during Handshake 
    /// </summary>
    public enum ProtocolStreamTypes
    {
        /// <summary>
        /// Kinds of streams set up between client and server during the handshake: commands, HTL
        /// events, session events and channel data.
        /// </summary>
        Invalid,

        /// <summary>
        /// Synchronous stream for sending commands and receiving responses
        /// </summary>
        CommandResponse,

        /// <summary>
        /// Stream for events that are not generally commands
        /// </summary>
        HTLEvent,

        /// <summary>
        /// Event stream for asynchronous updates of the Session
        /// </summary>
        SessionEvent,

        /// <summary>
        /// Continual channel updates
        /// </summary>
        Channel
    }

}
