using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Comms.Protocol
{
    /// <summary>
    /// A transaction failed at the protocol level (bad response, checksum, or a transport fault while
    /// a transaction ran).
    /// </summary>
    public class ProtocolException : CommunicationsException
    {
        public ProtocolException(string message) : this(Errors.CommsProtocol, message)
        {
        }

        protected ProtocolException(Errors err, string message) : base(err, message)
        {
        }
    }

    /// <summary>
    /// The module answered a command with its error reply.
    /// </summary>
    public class PeerErrorException : ProtocolException
    {
        public uint Command { get; }
        public uint Tag { get; }
        public uint Length { get; }

        public PeerErrorException(uint command, uint tag, uint length, string message) : base(Errors.CommsPeerError, message)
        {
            Command = command;
            Tag = tag;
            Length = length;
        }
    }

    /// <summary>
    /// The module answered with another command or transaction tag than the one sent.
    /// </summary>
    public class UnexpectedCommandException : ProtocolException
    {
        public uint ResponseCommand { get; }
        public uint Command { get; }
        public uint ResponseTag { get; }
        public uint Tag { get; }

        public UnexpectedCommandException(uint responseCommand, uint command, uint responseTag, uint tag, string message)
            : base(Errors.CommsUnexpectedCmd, message)
        {
            ResponseCommand = responseCommand;
            Command = command;
            ResponseTag = responseTag;
            Tag = tag;
        }
    }
}
