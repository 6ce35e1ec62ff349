/*
 * Presents the memory of one parameter group on a module as a seekable stream whose Position is
 * the module offset. Read and Write split each request into blocks of at most BlockSize bytes and
 * send each block as its own Transaction over the transport stream. The command word for each
 * block comes from SerialCommand, built from the high-order protocol byte, the group and the
 * command type. Position is kept only in this class and moves forward by the bytes each
 * transaction handled. The total size is unknown, so seeking from the end and SetLength are
 * refused.
 */
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Logging;

namespace Pritatia.Efi.Comms.Protocol
{
    /// <summary>
    /// Seekable stream over the memory of one parameter group on a module. Each Read or Write runs
    /// memory transactions at the current position, at most one MTU of payload each.
    /// </summary>
    internal class ModuleMemoryStream : Stream
    {
        /// <summary>Command, tag, offset and length words plus the checksum.</summary>
        private const int TransactionOverhead = 20;

        private readonly byte _highOrderProtocolByte;
        private readonly ParameterGroups _group;
        private readonly Stream _transportStream;
        private readonly IPritatiaLogger _logger;

        internal ModuleMemoryStream(byte highOrderProtocolByte, ParameterGroups group, Stream transportStream, IPritatiaLogger logger)
        {
            _highOrderProtocolByte = highOrderProtocolByte;
            _group = group;
            _transportStream = transportStream;
            _logger = DebugLogger.SafeLogger(logger);
        }

        /// <summary>Largest transport packet, command header included.</summary>
        public int Mtu { get; set; } = 512;

        /// <summary>
        /// This is the payload room left after the 20 bytes of overhead, never below 1, so both
        /// loops always make progress. The default Mtu of 512 gives 492, and an Mtu of 10 gives 1.
        /// </summary>
        private int BlockSize => Math.Max(Mtu - TransactionOverhead, 1);

        public override bool CanRead => _transportStream.CanRead;
        public override bool CanSeek => true;
        public override bool CanWrite => _transportStream.CanWrite;
        public override long Length => throw new NotSupportedException();
        public override long Position { get; set; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (count > 0)
            {
                // A 1000-byte read at Mtu 512 runs three transactions of 492, 492 and 16 bytes.
                int block = Math.Min(count, BlockSize);
                uint command = SerialCommand.ToMemoryCommand(_highOrderProtocolByte, _group, CommandTypes.Read);
                int n = 0;
                using (Transaction t = new Transaction(_transportStream, command, (uint)Position, (uint)block, _logger))
                {
                    t.Execute();
                    if (t.PayloadLength > 0)
                    {
                        n = t.GetResponsePayload(buffer, offset, block);
                    }
                }
                // An empty answer ends the loop early, so the caller can get fewer bytes than it
                // asked for, down to 0.
                if (n <= 0)
                {
                    break;
                }
                Position += n;
                offset += n;
                count -= n;
                total += n;
            }
            return total;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int block = Math.Min(count, BlockSize);
                uint command = SerialCommand.ToMemoryCommand(_highOrderProtocolByte, _group, CommandTypes.Write);
                using (Transaction t = new Transaction(_transportStream, command, (uint)Position, (uint)block, _logger))
                {
                    t.SetCommandPayload(buffer, offset, block);
                    t.Execute(true);
                }
                // Write advances by the whole block it sent, because the transaction returns no
                // count of bytes written.
                Position += block;
                offset += block;
                count -= block;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    Position = offset;
                    break;
                case SeekOrigin.Current:
                    Position += offset;
                    break;
                default:
                    throw new NotSupportedException("Module memory has no known end");
            }
            return Position;
        }

        /// <summary>
        /// This class keeps no buffer, so there is nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }

        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
