using Pritatia.Efi.UsbCan;

namespace Pritatia.Efi.Comms.Protocol
{
    /// <summary>
    /// Talks to the stage 2 bootloader that BAM loads: each request goes on its own CAN id and the
    /// bootloader answers on the id's low four bits with a 4-byte result in module order (0 means
    /// success); the CRC answer carries the computed CRC in its last 4 bytes.
    /// </summary>
    internal static class Bootloader
    {
        internal enum CANIds : byte
        {
            EraseAllFlash = 0x11,
            SetAddressOffset = 0x12,
            ProgramData = 0x13,
            ComputeCRC = 0x14,
            FinishProgramming = 0x15,
        }

        private const int FrameSize = 8;

        internal static void Exchange(BAMEndpoint wrapper, CANIds id)
        {
            Exchange(wrapper, id, Array.Empty<byte>(), 0, 0);
        }

        internal static void Exchange(BAMEndpoint wrapper, CANIds id, byte[] data, int offset, int length)
        {
            Exchange(wrapper, id, data, offset, length, IsSuccessful);
        }

        /// <summary>
        /// Sends one request and waits for its answer, which is left in the wrapper's CANFrameInfo and
        /// CANFrameBuffer; throws when no answer comes or check rejects it.
        /// </summary>
        internal static void Exchange(BAMEndpoint wrapper, CANIds id, byte[] data, int offset, int length,
            Func<BAMEndpoint, UsbCanDriver.CanFrame, byte[], bool> check)
        {
            wrapper.RawEndpoint.SetId((uint)id);
            wrapper.USBCANtransport.Write(wrapper.RawEndpoint, data, offset, length);

            for (int tries = 0; tries <= wrapper.Retries; tries++)
            {
                if (wrapper.USBCANtransport.Read(wrapper.RawEndpoint, ref wrapper.CANFrameInfo, ref wrapper.CANFrameBuffer, false) == 1
                    && wrapper.CANFrameInfo.Id == ((uint)id & 0x0F))
                {
                    if (!check(wrapper, wrapper.CANFrameInfo, wrapper.CANFrameBuffer))
                    {
                        throw new ProtocolException($"Bootloader {id} failed");
                    }
                    return;
                }
            }
            throw new ProtocolException($"Bootloader {id}: no answer");
        }

        /// <summary>
        /// Sends the image, less its trailing 4-byte CRC, one acknowledged frame at a time.
        /// </summary>
        internal static void TransferFirmware(BAMEndpoint wrapper, Stream firmware, Action<int> progress)
        {
            byte[] frame = new byte[FrameSize];
            long programSize = firmware.Length - sizeof(uint);
            firmware.Position = 0;
            int lastPercent = -1;
            while (firmware.Position < programSize)
            {
                int read = firmware.Read(frame, 0, (int)Math.Min(FrameSize, programSize - firmware.Position));
                Exchange(wrapper, CANIds.ProgramData, frame, 0, read);
                int percent = (int)(firmware.Position * 100 / programSize);
                if (percent != lastPercent)
                {
                    progress(percent);
                    lastPercent = percent;
                }
            }
        }

        internal static bool IsSuccessfulCRC(BAMEndpoint wrapper, UsbCanDriver.CanFrame info, byte[] buffer)
        {
            return info.DataLength == FrameSize && IsSuccessful(wrapper, info, buffer);
        }

        private static bool IsSuccessful(BAMEndpoint wrapper, UsbCanDriver.CanFrame info, byte[] buffer)
        {
            return info.DataLength >= sizeof(uint) && PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(buffer, 0)) == 0;
        }
    }
}
