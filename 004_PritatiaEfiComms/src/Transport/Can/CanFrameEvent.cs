/*
 * Holds one received CAN frame: the 32-bit id inherited from CanId, its own copy of the first
 * length payload bytes, and the extended and remote-request flags.
 */
namespace Pritatia.Efi.Comms.Transport.Can
{
    public class CanFrameEvent : CanId
    {
        /// <summary>
        /// Copies exactly length bytes, so the caller may reuse its buffer afterwards. The buffer
        /// must hold at least length bytes or Array.Copy throws.
        /// </summary>
        public CanFrameEvent(uint id, byte[] payload, byte length) : base(id)
        {
            this.Payload = new byte[length];
            Array.Copy(payload, this.Payload, length);
            this.Length = length;
        }

        public CanFrameEvent(uint id, byte[] payload, byte length, bool extended, bool rtr) : this(id, payload, length)
        {
            this.Extended = extended;
            this.RemoteTransmitRequest = rtr;
        }

        public byte[] Payload { get; private set; }

        public byte Length { get; private set; }

        public bool Extended { get; private set; }

        public bool RemoteTransmitRequest { get; private set; }

        public override string ToString() => base.ToString() + " dlc:" + this.Length;
    }
}
