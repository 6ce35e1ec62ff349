/*
 * Drives a firmware update over USB-CAN in two stages. BAMUpdate.Update first uses the static BAM
 * helpers: it asks the device to enter firmware-update mode, switches the bus bitrate, and streams
 * a stage 2 bootloader image in echoed 8-byte frames. It then restores the bitrate and uses
 * Bootloader exchanges to erase flash, send the firmware and check a CRC. BAMEndpoint wraps the
 * endpoint, the USB-CAN transport and its raw descriptor, a retry count, and a scratch frame
 * buffer shared by these steps. The BAM calls must follow the order Update uses: initiate,
 * password, address and size, then data.
 */
namespace Pritatia.Efi.Comms.Protocol
{
    using Pritatia.Efi.Comms.Endpoints;
    using Pritatia.Efi.Comms.Transport;
    using Pritatia.Efi.Comms.Transport.Can;
    using Pritatia.Efi.IO;
    using Pritatia.Efi.Logging;
    using Pritatia.Efi.Resources;
    using Pritatia.Efi.Sdk;
    using Pritatia.Efi.UsbCan;
    using System;
    using System.IO;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Static helpers for the stage 1 exchange, in which every frame sent must be echoed back
    /// unchanged by the device.
    /// </summary>
    internal class BAM
    {
        internal enum CANIds : byte
        {
            Password            = 0x11,
            StartAddrDataSize   = 0x12,
            DataMessage         = 0x13
        }

        internal const ulong Password = 18369614221190020847u;
        internal const uint AddressOffset = 1 << 30;

        internal const int CANSpeed = 400 * 1000;

        /// <summary>
        /// Sends the firmware-update command as one transaction on the endpoint's normal transport
        /// stream, before the bitrate or raw mode are changed.
        /// </summary>
        internal static void InitiateBAM(BAMEndpoint BAMEndpointWrapper)
        {
            uint commandId = SerialCommand.ToCommand(
                    SerialCommand.GetDeviceType(BAMEndpointWrapper.Endpoint.TransportStream),
                    EcuCommands.FIRMWARE_UPDATE
                );

            // For an EcuCanExternal device, the command built by ToCommand is replaced with the
            // raw FIRMWARE_OLD value.
            if (SerialCommand.GetDeviceType(BAMEndpointWrapper.Endpoint.TransportStream) == SerialCommand.DeviceType.EcuCanExternal)
            {
                commandId = (uint)EcuCommands.FIRMWARE_OLD;
            }

            BAMEndpointWrapper.Logger.Info($"Sending USB_COMMAND_FIRMWARE_UPDATE {commandId:x8}");
            using (var transaction = new Transaction(BAMEndpointWrapper.Endpoint.TransportStream, commandId))
            {
                transaction.IgnoreTTagResponse = true;
                transaction.Execute();
            }
        }

        internal static void SendPassword(BAMEndpoint BAMEndpointWrapper)
        {
            byte[] data = new byte[sizeof(ulong)];
            // The writer is big-endian, so the 8-byte password goes out with its most significant
            // byte first.
            new EndianessWriter(new MemoryStream(data), PlatformTarget.BigEndian).Write(Password);
            BAMExchange(BAMEndpointWrapper, CANIds.Password, data);
        }

        internal static void SendAddressAndSize(BAMEndpoint BAMEndpointWrapper, uint bootloaderLength)
        {
            // The payload is 8 bytes: AddressOffset (1 << 30 = 0x40000000), then the image length,
            // both big-endian. For a length of 0x1234 this gives 40 00 00 00 00 00 12 34.
            byte[] data = new byte[sizeof(uint) * 2];
            var writer = new EndianessWriter(new MemoryStream(data), PlatformTarget.BigEndian);

            writer.Write(AddressOffset);
            writer.Write(bootloaderLength);

            BAMExchange(BAMEndpointWrapper, CANIds.StartAddrDataSize, data);
        }

        internal static void BAMExchange(BAMEndpoint BAMEndpointWrapper, CANIds id, ulong data)
        {
            // BitConverter uses host byte order here, unlike the big-endian writers used for the
            // password and address frames.
            BAMExchange(BAMEndpointWrapper, id, BitConverter.GetBytes(data));
        }

        internal static void BAMExchange(BAMEndpoint BAMEndpointWrapper, CANIds id, byte[] data)
        {
            UsbCanDriver.CanFrame frameInfo = new UsbCanDriver.CanFrame();
            // Eight bytes is the largest classic CAN payload, so any echo fits in this buffer.
            byte[] frameBuffer = new byte[8];

            BAMExchange(
                BAMEndpointWrapper,
                id,
                data,
                0,
                data.Length,
                ref frameInfo,
                ref frameBuffer
                );
        }

        /// <summary>
        /// Sends one frame under the given id and waits for its echo. The echo must be exactly one
        /// frame with the same length, the same low four id bits and the same payload bytes, or an
        /// exception is thrown. The frame info and buffer are passed by ref so callers can reuse
        /// them across many frames.
        /// </summary>
        internal static void BAMExchange(
            BAMEndpoint BAMEndpointWrapper,
            CANIds id,
            byte[] data,
            Int32 offset,
            Int32 length,
            ref UsbCanDriver.CanFrame frameInfo,
            ref byte[] frameBuffer
            )
        {
            Int32 frameCount = 0;
            BAMEndpointWrapper.RawEndpoint.SetId((byte)id);  

            // The loop runs at most Retries + 1 times and stops at the first read that returns any
            // frame. With Retries = 25 that is up to 26 writes.
            Int32 tryCount = 0;
            do
            {
                if (frameCount == 0 && tryCount > 0)
                {
                    Console.WriteLine($"no frame, retry {tryCount}/{BAMEndpointWrapper.Retries} ...");
                }

                BAMEndpointWrapper.USBCANtransport.Write(
                    BAMEndpointWrapper.RawEndpoint,
                    data,
                    offset,
                    length
                    );

                Thread.Yield();

                frameCount = BAMEndpointWrapper.USBCANtransport.Read(
                    BAMEndpointWrapper.RawEndpoint,
                    ref frameInfo,
                    ref frameBuffer
                    );

                tryCount = tryCount + 1;
            } while (tryCount <= BAMEndpointWrapper.Retries && frameCount == 0);

            // Both zero frames after all retries and more than one frame are rejected here.
            if (frameCount != 1)
            {
                throw new Exception($"Invalid Frame Count: {frameCount} ({tryCount}|{BAMEndpointWrapper.Retries})");
            }

            Int32 dataLength = (int)frameInfo.DataLength;

            if (dataLength != length)
            {
                throw new Exception($"Proto Error: Payload size {dataLength} != {length}");
            }

            // Only the low nibble of the sent id is compared. For example, Password (0x11) expects
            // an echo id of 1 and DataMessage (0x13) expects 3.
            if ((int)frameInfo.Id != ((byte)id & 0x0F))
            {
                throw new Exception($"Failed echo Id tx:{id} rx:{frameInfo.Id}");
            }

            if (!PayloadsEqual(data, frameBuffer, dataLength))
            {
                throw new Exception($"Failed echo payload");
            }
        }

        /// <summary>
        /// Streams the image from its current position in chunks of up to 8 bytes, each sent as one
        /// DataMessage frame and checked against its echo. A 20-byte image goes out as 8, 8 and 4
        /// bytes. The number of bytes actually read is used as the frame length.
        /// </summary>
        internal static void TransferBootloader(BAMEndpoint BAMEndpointWrapper, Stream bootldrImageStream)
        {
            UsbCanDriver.CanFrame frameInfo = new UsbCanDriver.CanFrame();
            byte[] frameBuffer = new byte[8];

            while (bootldrImageStream.Position < bootldrImageStream.Length)
            {
                var size = (int)Math.Min(
                    frameBuffer.Length,
                    bootldrImageStream.Length - bootldrImageStream.Position
                    );

                var chunk = new byte[size];
                var read = bootldrImageStream.Read(chunk, 0, size);

                // The sent bytes are kept in their own buffer, so the echo received into
                // frameBuffer is compared with what was actually sent.
                BAMExchange(
                    BAMEndpointWrapper,
                    CANIds.DataMessage,
                    chunk,
                    0,
                    read,
                    ref frameInfo,
                    ref frameBuffer
                    );
            }
        }

        /// <summary>
        /// Compares only the first `bytes` entries. BAMExchange calls it after checking that the
        /// echo length equals the sent length.
        /// </summary>
        internal static bool PayloadsEqual(byte[] sent, byte[] received, int bytes)
        {
            for (int i = 0; i < bytes; i++)
            {
                if (sent[i] != received[i])
                {
                    return false;
                }
            }

            return true;
        }
    }

    internal class BAMEndpoint
    {
        /// <summary>
        /// Scratch frame shared with Update, which reads the CRC reply from CANFrameBuffer and then
        /// reuses it to hold the firmware's stored CRC.
        /// </summary>
        internal UsbCanDriver.CanFrame CANFrameInfo;
        internal byte[] CANFrameBuffer;

        internal Endpoint Endpoint { get; }

        internal RawCanEndpointDescriptor RawEndpoint { get; }

        internal UsbCanTransport USBCANtransport { get; }

        internal IPritatiaLogger Logger
        {
            get { return this.Endpoint._logger; }
        }

        /// <summary>
        /// The cast holds because VerifyEndpoint requires IEfiBAMable.
        /// </summary>
        internal Stream GetBootloader()
        {
            return ((Modules.IEfiBAMable)this.Endpoint).GetBootloader();
        }

        /// <summary>
        /// Number of extra attempts BAMExchange makes after a read returns no frame. Update sets it
        /// to 25.
        /// </summary>
        internal Int32 Retries
        {
            get; set;
        }

        /// <summary>
        /// Both interfaces are required: IEfiFirmwareUpdate for status notifications and
        /// IEfiBAMable for the bootloader image.
        /// </summary>
        private void VerifyEndpoint(Endpoint endpoint)
        {
            if (endpoint as Modules.IEfiFirmwareUpdate == null)
            {
                throw new ArgumentException("Endpoint must implement IEfiFirmwareUpdate");
            }

            if (endpoint as Modules.IEfiBAMable == null)
            {
                throw new ArgumentException("Endpoint must implement IEfiBAMable");
            }
        }

        /// <summary>
        /// Any transport other than UsbCanTransport is rejected, because the BAM steps work
        /// directly on raw CAN frames.
        /// </summary>
        private void VerifyTransport(ITransport transport)
        {
            if (transport as UsbCanTransport == null)
            {
                throw new NotImplementedException("Currently only support BAM updates over CAN");
            }
        }

        private BAMEndpoint()
        {
            this.CANFrameInfo = new UsbCanDriver.CanFrame();
            this.CANFrameBuffer = new byte[8];
        }

        /// <summary>
        /// Chains to the private constructor to allocate the scratch frame. Both checks run before
        /// any field is set, and the transport is connected with false once it is stored.
        /// </summary>
        internal BAMEndpoint(Endpoint endpoint, ITransport transport) : this()
        {
            this.VerifyEndpoint(endpoint);
            this.VerifyTransport(transport);

            this.Endpoint = endpoint;
            this.USBCANtransport = (UsbCanTransport)transport;
            this.RawEndpoint = this.USBCANtransport.RawEndpointDescriptor;
            this.USBCANtransport.Connect(false);
        }

        /// <summary>
        /// Takes the transport from the endpoint's own TransportStream instead of a separate
        /// argument, and does not call Connect.
        /// </summary>
        internal BAMEndpoint(Endpoint endpoint)
        {
            this.VerifyEndpoint(endpoint);

            TransportStream transportStream = endpoint.TransportStream as TransportStream;

            if (transportStream == null)
            {
                throw new ArgumentException("Endpoint must contain a valid transport stream");
            }

            this.VerifyTransport(transportStream._transport);

            this.Endpoint = endpoint;
            this.USBCANtransport = (UsbCanTransport)transportStream._transport;
            this.RawEndpoint = this.USBCANtransport.RawEndpointDescriptor;
        }
    }

    /// <summary>
    /// Runs the complete two-stage update for one BAMEndpoint and one firmware stream, reporting
    /// progress through the endpoint.
    /// </summary>
    internal class BAMUpdate
    {
        protected Stream _firmwareStream;

        private BAMEndpoint _BAMEndpointWrapper;
        private byte[] _frameBuffer;
        private UsbCanDriver.CanFrame _frameInfo;

        public BAMUpdate(
            BAMEndpoint endpoint,
            Stream firmwareStream
            )
        {
            _BAMEndpointWrapper = endpoint;
            _firmwareStream = firmwareStream;

            _frameBuffer = new byte[8];
            _frameInfo = new UsbCanDriver.CanFrame();
        }

        /// <summary>
        /// The firmware stream must end with a 4-byte CRC that covers everything before it. Any
        /// failure is logged and rethrown. Raw-only mode is then turned off if the transport is
        /// still available, whether or not the update succeeded.
        /// </summary>
        public void Update(CancellationToken cancellationToken)
        {
            var origTimeout = _BAMEndpointWrapper.USBCANtransport.Timeout;
            // The bitrate in use is saved so it can be restored once the stage 2 bootloader has
            // been sent.
            var origBitrate = _BAMEndpointWrapper.USBCANtransport.GetBitrate();

            try
            {
                this.NotifyUpdate(0, "Begin BAM update ...");

                // Runs at the original bitrate, before the bus is switched to BAM.CANSpeed
                // (400000).
                BAM.InitiateBAM(_BAMEndpointWrapper);

                _BAMEndpointWrapper.USBCANtransport.SetBitrate(
                    BAM.CANSpeed
                    );

                _BAMEndpointWrapper.USBCANtransport.EnableRawOnlyMode(
                    true,
                    0x1FFFFFF8,
                    0
                    );

                _BAMEndpointWrapper.USBCANtransport.Timeout = 1 * 1000;
                // Up to 26 attempts per frame, each read waiting on the 1000 ms timeout set just
                // above.
                _BAMEndpointWrapper.Retries = 25;
                var BootLdrStream = _BAMEndpointWrapper.GetBootloader();

                this.NotifyUpdate(1, "BAM running, send stage 2 bootloader ...");

                BAM.SendPassword(_BAMEndpointWrapper);
                BAM.SendAddressAndSize(_BAMEndpointWrapper, (uint)BootLdrStream.Length);

                BAM.TransferBootloader(_BAMEndpointWrapper, BootLdrStream);

                // The erase, transfer and CRC steps below run at the saved original bitrate.
                _BAMEndpointWrapper.USBCANtransport.SetBitrate(
                    origBitrate
                );

                this.NotifyUpdate(2, "Erase flash and prepare to send firmware ...");

                Bootloader.Exchange(
                    _BAMEndpointWrapper,
                    Bootloader.CANIds.EraseAllFlash
                );

                // The offset 0 is sent as 4 bytes, and a zero value is the same in any byte order.
                Bootloader.Exchange(
                    _BAMEndpointWrapper,
                    Bootloader.CANIds.SetAddressOffset,
                    BitConverter.GetBytes(0u),
                    0,
                    sizeof(uint)
                    );

                this.NotifyUpdate(3, "Send firmware to stage 2 bootloader ...");

                Bootloader.TransferFirmware(
                    _BAMEndpointWrapper,
                    _firmwareStream,
                    delegate (Int32 percent)
                    {
                        // Transfer progress is shifted past the stage numbers 0 to 3 and capped at
                        // 100. For example, 50 becomes 53 and 98 becomes 100.
                        this.NotifyUpdate(Math.Min(percent + 3, 100), "");
                    });

                byte[] data = new byte[0x08];
                var dataWriter = new EndianessWriter(new MemoryStream(data), PlatformTarget.BigEndian);

                dataWriter.Write((uint)0x0);
                // The CRC range runs from 0 to the length minus the trailing 4-byte CRC. A
                // 1028-byte firmware gives 00 00 00 00 00 00 04 00.
                dataWriter.Write((uint)(_firmwareStream.Length - sizeof(uint)));
                dataWriter.BaseStream.Position = 0;

                Bootloader.Exchange(
                    _BAMEndpointWrapper,
                    Bootloader.CANIds.ComputeCRC,
                    data,
                    0,
                    0x08,
                    (BAMEndpoint wrapper, UsbCanDriver.CanFrame info, Byte[] buffer) =>
                    {
                        return Bootloader.IsSuccessfulCRC(wrapper, info, buffer);
                    });

                var computedCRC = BitConverter.ToUInt32(_BAMEndpointWrapper.CANFrameBuffer, 4); // ACK uses last 4 bytes for CRC

                // Now we verify against the CRC at the end of the firmware
                _firmwareStream.Position = _firmwareStream.Length - 4;
                _firmwareStream.Read(_BAMEndpointWrapper.CANFrameBuffer, 0, 4);
                
                // The computed and stored CRCs are both decoded with BitConverter, so they are
                // compared using the same byte order.
                var expectedCRC = BitConverter.ToUInt32(_BAMEndpointWrapper.CANFrameBuffer, 0);

                // A mismatch throws before FinishProgramming is sent.
                if (computedCRC != expectedCRC)
                {
                    throw new Exception($"CRC:{expectedCRC} != {computedCRC}");
                }

                Bootloader.Exchange(
                    _BAMEndpointWrapper,
                    Bootloader.CANIds.FinishProgramming
                );
            }
            catch (Exception e)
            {
                // Failures are logged and then rethrown, so the caller learns that Update failed.
                _BAMEndpointWrapper.Logger.Error("fwupdr:excptn updtng fw:" + e.Message);
                throw;
            }
            finally
            {
                if (_BAMEndpointWrapper.USBCANtransport?.Available == true)
                {
                    _BAMEndpointWrapper.USBCANtransport?.EnableRawOnlyMode(
                        false
                    );
                }
            }
        }

        /// <summary>
        /// The cast holds because VerifyEndpoint requires IEfiFirmwareUpdate. Update reports stages
        /// as 0 to 3, then transfer progress above that.
        /// </summary>
        void NotifyUpdate(Int32 percent, String msg)
        {
            ((Pritatia.Efi.Comms.Modules.IEfiFirmwareUpdate)_BAMEndpointWrapper.Endpoint).RaiseStatusChanged(percent, msg);
        }
    }
}
