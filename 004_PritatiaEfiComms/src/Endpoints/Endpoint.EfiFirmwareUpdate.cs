/*
 * Runs a firmware update on the module over the endpoint's transport stream as the sequence Begin,
 * Erase, Write, Verify, End. Begin puts the module into boot mode if needed, Erase clears the
 * flash, and Write sends the image in blocks. Verify requests a CRC and logs the reply, and End
 * resets the module. Begin and End wait for the module to announce itself again through the
 * provider's ModuleAvailable event. Erase, Write and Verify each replace
 * TransportStream.ReadTimeout with a value estimated from configuration and set the old value back
 * once their commands return. Progress goes to StatusUpdate subscribers as a percentage of bytes
 * written.
 */
using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Comms.Protocol;
using Pritatia.Efi.Configuration;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.Comms.Endpoints
{
	/// <summary>
	/// Both capability properties report false, so callers need neither a key cycle after the
	/// update nor a muted transport while it runs.
	/// </summary>
	internal class KinetisNosMini : SubTypedEndpoint, IEfiFirmwareUpdate
    {
        public event FirmwareUpdateStatusHandler? StatusUpdate;
        public bool RequiresKeyCycleAfterUpdate { get { return false; } }
        public bool TransportMuteRequired { get { return false; } }

        public KinetisNosMini(EndpointProvider provider, IPritatiaLoggerProvider loggerProvider)
                                                 : base(provider, loggerProvider)
        {
        }

        /// <summary>
        /// Blocks until any module announcement arrives from the provider or until
        /// UpdateRebootTimeout expires, 3000 ms by default. A timeout is not treated as an error:
        /// the outcome is only logged. The handler is removed in finally so later announcements do
        /// not keep signalling a discarded event.
        /// </summary>
        internal void WaitForReboot()
        {
            AutoResetEvent bootModeReadyEvent = new AutoResetEvent(false);

            //Create and register a callback for module announcements from this endpoint, while we're updating
            ModuleAvailableHandler callback = new ModuleAvailableHandler((ModuleAvailableEventArgs e) =>
            {
                bootModeReadyEvent.Set();
            });
            Provider.ModuleAvailable += callback;

            int rebootTimeout = PritatiaConfiguration.Instance(PritatiaConfiguration.GetMyConfigPath()).GetInt("UpdateRebootTimeout", 3000);
            bool signalled = false;
            try
            {
                _logger.Info("waiting for reboot:" + rebootTimeout);
                signalled = bootModeReadyEvent.WaitOne(rebootTimeout);
            }
            catch (Exception e)
            {
                _logger.Error("Waiting for reboot:" + e.Message);
            }
            finally
            {
                //cleanup
                Provider.ModuleAvailable -= callback;
                _logger.Info("Exiting reboot wait:" + signalled);
            }
        }

        public void Begin()
        {
            uint address = SerialCommand.ToCommand(SerialCommand.GetDeviceType(TransportStream), 0x100,
                                        CommandTypes.Write);
            _logger.Info("Begin fw update, module flags:" + Module.Flags);

            // A module that already reports the BootMode flag gets no command and goes straight on
            // to the erase step.
            if (!Module.Flags.HasFlag(ModuleInfoFlags.BootMode))
            {
                _logger.Info("Not in bootmode - send command and wait for announcement");
                using (Transaction command = new Transaction(TransportStream, address, null))
                {
                    command.IgnoreTTagResponse = true;
                    command.Execute(true, false);
                }

                WaitForReboot();
            }
        }

        public void Erase()
        {
            PritatiaConfiguration configuration = PritatiaConfiguration.Instance(PritatiaConfiguration.GetMyConfigPath());

            // With the defaults, the block count is 65536 / (512 + 1) = 127 in integer division.
            // Each block takes 27000 µs / 1000 = 27 ms, so the estimate is 127 × 27 = 3429 ms.
            int maxImageSize = configuration.GetInt("MaximumUpdateImageSize", 1024 * 64),
                blockSize = configuration.GetInt("UpdateEraseBlockSize", 512) + 1,
                blockCount = (int)(maxImageSize / blockSize);

            float erase_time = configuration.GetInt("UpdateBlockEraseTimeUs", 27000) / 1000.0f;
            float est_ms = blockCount * erase_time;
            int original_rtimeout = TransportStream.ReadTimeout;

            // The estimate only ever raises the timeout: if the current timeout is already larger,
            // it is kept.
            TransportStream.ReadTimeout = Math.Max((int)est_ms, original_rtimeout); //we need a bigger timeout for this command because we have to erase all blocks
            _logger.Info("Erase+ t.o.:" + original_rtimeout + " -> " + TransportStream.ReadTimeout);

            uint address = SerialCommand.ToCommand(SerialCommand.GetDeviceType(TransportStream), 0x101,
                                        CommandTypes.Write);
            using (Transaction command = new Transaction(TransportStream, address, null))
            {
                command.IgnoreTTagResponse = true;
                command.Execute(true, false);
            }

            TransportStream.ReadTimeout = original_rtimeout;
            _logger.Info("Erase-");
        }

        public int Write(Stream firmwareImageStream)
        {
            PritatiaConfiguration configuration = PritatiaConfiguration.Instance(PritatiaConfiguration.GetMyConfigPath());

            PritatiaModule module = Endpoint.QueryModule(TransportStream, _logger);

            int imageSize = (int)firmwareImageStream.Length;

            //Use mtu as default block size if not zero, otherwise we just use a 512 byte payload
            int blockSize = (module.Mtu == 0) ? 512 : module.Mtu;
            //try to account for transport overhead here
            var srp = TransportStream as Transport.TransportStream;
            if (srp != null)
                blockSize -= srp._transport.Overhead;
            blockSize -= 20; //allow space for command and address - tighter with EPSU

            //a config value caps the block size - if none, we use the computed size
            int max_blocksize = PritatiaConfiguration.Instance(PritatiaConfiguration.GetMyConfigPath())
                .GetShort("DeviceWriteBlockSize", (short)blockSize);

            blockSize = Math.Min(blockSize, max_blocksize);
            blockSize &= ~0xF; //round to multiples of 16 - this is the smallest page size of the px target

            // Despite the suffix, the result is in milliseconds. For example, 65536 / 480 = 136
            // whole blocks, and 136 × 11000 / 1000 = 1496 ms.
            int estimated_write_time_us = (imageSize / blockSize) * configuration.GetInt("UpdateBlockWriteTimeUs", 11000) / 1000;
            int original_rto = TransportStream.ReadTimeout;
            TransportStream.ReadTimeout = (int)Math.Max(estimated_write_time_us, original_rto);

            uint byteOffset = 0;
            byte[] block = new byte[blockSize];

            _logger.Info("+Write FW " + imageSize + " bytes usng " + blockSize + " byte blcks. HW:" + module.HardwareVersion + " t.o.:" + original_rto + "-> " + TransportStream.ReadTimeout);
            // Each block is written at its byte offset in the image. A short read from the stream
            // shrinks the block to what was read, and a read of zero bytes ends the loop early.
            while (byteOffset < imageSize)
            {
                int bytesToReadFromImageBuffer = Math.Min((int)(imageSize - byteOffset), blockSize);
                int bytesReadFromImageBuffer = firmwareImageStream.Read(block, 0, bytesToReadFromImageBuffer);
                if (bytesReadFromImageBuffer != bytesToReadFromImageBuffer)
                {
                    _logger.Warning("Did not src full buffer from stream:" + bytesReadFromImageBuffer + " != " + bytesToReadFromImageBuffer);
                    bytesToReadFromImageBuffer = bytesReadFromImageBuffer;
                    if (bytesReadFromImageBuffer <= 0)
                        break;
                }
                uint address = SerialCommand.ToCommand(SerialCommand.GetDeviceType(TransportStream), 0x102,
                                            CommandTypes.Write);
                // Progress is reported before each block is sent, so the last report here is below
                // 100. For example, offset 32768 of 65536 reports 50.
                StatusUpdate?.Invoke((long)((byteOffset * 100) / imageSize), "");
                using (Transaction t = new Transaction(TransportStream, address, byteOffset, (uint)bytesToReadFromImageBuffer, null))
                {
                    t.SetCommandPayload(block, 0, bytesToReadFromImageBuffer);
                    t.IgnoreTTagResponse = true; // - must ignore - relaxing timing on serial protocol fails otherwise
                    // A failed block is logged and skipped. The offset still advances, so the
                    // returned count includes bytes whose write did not succeed.
                    if (!t.Execute(true, false))
                    {
                        _logger.Error("Failed to write " + byteOffset + " bytes - keep going");
                    }
                }
                byteOffset += (uint)bytesToReadFromImageBuffer;
            }

            TransportStream.ReadTimeout = original_rto;
            _logger.Info("-Write " + byteOffset);
            // Update passes this count to Verify as the image size.
            return (int)byteOffset;
        }

        public void Verify(int imageSize)
        {
            byte[] resp = new byte[20];
            _logger.Info($"+Verify({imageSize})");
            PritatiaConfiguration configuration = PritatiaConfiguration.Instance(PritatiaConfiguration.GetMyConfigPath());

            int oldTimeout = TransportStream.ReadTimeout;
            // The configured time per KB is divided down to milliseconds before multiplying by the
            // whole kilobytes. For example, 65536 bytes gives 64 × (11000 / 1000) = 704 ms.
            int ttl_timeout = (imageSize / 1024) * (configuration.GetInt("VerifyTimePerKbUs", 11000) / 1000);
            _logger.Info("Verify t.o:" + ttl_timeout);
            TransportStream.ReadTimeout = ttl_timeout;
            // Uses the same command number as the block write, but with the Crc command type.
            uint verifyCommand = SerialCommand.ToCommand(SerialCommand.GetDeviceType(TransportStream), 0x102, CommandTypes.Crc);

            using (Transaction t = new Transaction(TransportStream, verifyCommand, null))
            {
                t.IgnoreTTagResponse = true;
                t.Execute(false, false);
                // The reply is only logged, up to 20 bytes shown as hex; this method neither
                // returns nor compares it.
                int n = t.GetResponsePayload(resp, 0, resp.Length);
                _logger.Info("Verify Response:" + BitConverter.ToString(resp, 0, n));
            }

            TransportStream.ReadTimeout = oldTimeout;
        }

        public void End()
        {
            _logger.Info("End firmware update");
            // Reports 100 before the reset, because Write stops reporting just below completion.
            StatusUpdate?.Invoke(100, "Resetting ...");

            uint resetCommand = SerialCommand.ToCommand(SerialCommand.GetDeviceType(TransportStream), 0x103, CommandTypes.Write);


            using (Transaction t = new Transaction(TransportStream, resetCommand, null))
            {
                t.IgnoreTTagResponse = true;
                t.Execute(true, false);
            }


            //Wait for async response that the module has rebooted (hopefully to application, but not necessarily)
            WaitForReboot();

            _logger.Info("Wait for reboot complete");
        }

        public void Update(System.IO.Stream firmwareStream, CancellationToken cancelToken)
        {
            // Each step depends on the one before: Erase needs the boot mode that Begin
            // establishes, and Verify takes its size from the byte count Write returns.
            Begin();
            Erase();
            int imagesz = Write(firmwareStream);
            Verify(imagesz);
            End();
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can be called only through an
        /// IEfiFirmwareUpdate reference.
        /// </summary>
        void IEfiFirmwareUpdate.RaiseStatusChanged(long progress, string description)
        {
            StatusUpdate?.Invoke(progress, description);
        }
    }
}
