/*
 * Runs a reprogramming handshake with a CAN bootloader over a USB-CAN transport, driven entirely
 * by the responses the device sends back. The constructor keeps the endpoint and firmware stream
 * and registers a raw endpoint on the transport. Update first sends the firmware-update command
 * through the normal protocol, then switches the transport to raw-only mode and loops. In each
 * pass it reads one frame, lets ProcessFrame turn the frame Id and response code into a
 * FlashResult, and answers with the next frame: address, 8-byte data chunks, checksum, finish. The
 * loop's state (current S-record, bytes sent, device offset, last progress) lives in locals and
 * fields shared by every pass, so each answer depends on what the previous one sent.
 */
using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Comms.Protocol;
using Pritatia.Efi.Comms.Transport;
using Pritatia.Efi.Comms.Transport.Can;
using Pritatia.Efi.IO;
using Pritatia.Efi.Resources;
using Pritatia.Efi.UsbCan;
using LibGIS.Net;
using System;
using System.IO;
using System.Threading;

namespace Pritatia.Efi.Comms.Endpoints
{
    /// <summary>  
    /// This class implements the actual update handshaking for firmware that
    /// is to be used in a module - which in this case we are talking about
    /// discovery interface module that resides on the CAN 250k.  
    /// </summary>  
    internal class GDIBootloaderUpdate
    {
        // iVar(Instance Variable)
        /// <summary>
        /// The transport that is sending the update messages.
        /// </summary>
        private UsbCanTransport _usbCANTransport = null!;
        /// <summary>
        /// The description of where the communication is sent to.
        /// </summary>
        private RawCanEndpointDescriptor _rawEndpoint = null!;
        /// <summary>
        /// The firmware update enpoint
        /// </summary>
        private IEfiFirmwareUpdate _fwUpdateEndpoint = null!;
        /// <summary>
        /// The endpoint sending this request.
        /// </summary>
        private Endpoint _efiEndpoint = null!;
        /// <summary>
        /// The stream that contains the firmware update.
        /// </summary>
        private Stream? _firmwareStream;
        /// <summary>
        /// A copy of the program data that has been read from the stream.
        /// </summary>
        private byte[]? _programData;
        /// <summary>
        /// The progress report that was last sent.
        /// </summary>
        private long _lastProgressReport;
        /// <summary>
        /// An offset in the _programData - for the current address being programmed.
        /// </summary>
        private int _programDataOffset;
        /// <summary>
        /// Determines if the s-record mode is active. 
        /// if this mode is active - the s-record input stream is assumed to be the firmware program.
        /// </summary>
        private bool _sRecordMode;
        /// <summary>
        /// S-record reader - to read the stream.
        /// </summary>
        private SRecord _sRecordReader = null!;

        /// <summary>
        /// Throttle to prevent log spam
        /// </summary>
        private const int InvalidFrameLogMessageMax = 5;
        ///<summary>
        /// Number of times we've logged a bad frame
        ///</summary>
        private int _invalidFrameCount = 0;

        /// <summary>
        /// firmware update error code invalid address
        /// </summary>
        private const uint ERROR_INVALID_ADDRESS = 0xFFFFFF01;
        /// <summary>
        /// firmware update error code - invalid can length
        /// </summary>
        private const uint ERROR_INVALID_CAN_LENGTH = 0xFFFFFF02;
        /// <summary>
        /// firmware update error code - RCHW none buffered
        /// </summary>
        private const uint ERROR_RCHW_NOT_BUFFERED = 0xFFFFFF03;
        /// <summary>
        /// firmware update error code - invalid offset or number of bytes
        /// </summary>
        private const uint ERROR_INVALID_OFFSETORNUMBYTES = 0xFFFFFF04;

        /// <summary>
        /// Creates a new firmware update class for GDI.
        /// </summary>
        /// <param name="endpoint">The informatino describing this endpoint.</param>
        /// <param name="firmwareStream">The firmware update stream.</param>
        internal GDIBootloaderUpdate(Endpoint endpoint, Stream firmwareStream)
        {
            _efiEndpoint = endpoint;
            _firmwareStream = firmwareStream;

            // The endpoint object itself must also be the firmware-update interface, because every
            // progress and error message goes out through its RaiseStatusChanged.
            _fwUpdateEndpoint = endpoint as IEfiFirmwareUpdate;
            if (_fwUpdateEndpoint == null)
            {
                throw new Exception("Endpoint must implement IEfiFirmwareUpdate");
            }

            // The USB-CAN transport and the raw endpoint are only set when the endpoint's
            // transport stream is a TransportStream; Update relies on both for every raw read and
            // write.
            if (_efiEndpoint.TransportStream is TransportStream ts)
            {
                _usbCANTransport = (ts._transport as UsbCanTransport)!;
                // The raw endpoint is the single handle used for all bootloader frames; before
                // each write Update changes its Id with SetId to select the bootloader command.
                _rawEndpoint = _usbCANTransport.RegisterGeneralEndpoint(); // register an endpoint that can be used for raw communication.
            }
        }

        /// <summary>
        /// Executes the actual update of the device will all the low level protocol handshaking for
        /// CAN module.  This protocol does not move over serial very well - if the source firmware update
        /// is an s-record we can do a lot better.
        /// </summary>
        /// <param name="cancellationToken">The token that will cancel the actual update itself.</param>
        /// <exception cref="System.OperationCanceledException">Thrown if the update is cancelled.</exception>
        internal bool Update(CancellationToken cancellationToken)
        {
            // A classic CAN frame carries at most 8 data bytes. This constant sizes the receive
            // buffer and every data chunk, and it is the step by which the sent counter and the
            // device offset advance.
            const int USBCAN_CAN_FRAME_DATA_LEN = 8;

            bool updateResult = false;

            // Update always chooses S-record mode, so the firmware stream is parsed as text
            // records, each carrying its own address, rather than read as one binary image.
            _sRecordMode = true;

            try
            {
                // The bitrate is only read to be logged; nothing else in the update uses it.
                uint bitrate = _usbCANTransport.GetBitrate();
                _efiEndpoint._logger.Info($"Bitrate:{bitrate}");

                // The command word is built from the device type of the endpoint's transport
                // stream combined with the firmware-update code.
                uint command = SerialCommand.ToCommand(SerialCommand.GetDeviceType(_efiEndpoint.TransportStream), EcuCommands.FIRMWARE_UPDATE);

                _fwUpdateEndpoint.RaiseStatusChanged(0, "Requesting firmware update from DI");
                _efiEndpoint._logger.Info($"Sending USB_COMMAND_FIRMWARE_UPDATE {EcuCommands.FIRMWARE_UPDATE:X}");

                // The notify transaction goes through the normal protocol and is disposed before
                // raw mode is enabled. After that, only raw frames are exchanged until the finally
                // block turns raw mode off.
                using (var fwNotifyTransaction = new Protocol.Transaction(_efiEndpoint.TransportStream, command, null))
                {
                    fwNotifyTransaction.IgnoreTTagResponse = true;
                    fwNotifyTransaction.Execute(false, true);
                }
                _usbCANTransport.EnableRawOnlyMode(true);

                byte[] receivedData = new byte[USBCAN_CAN_FRAME_DATA_LEN];
                UsbCanDriver.CanFrame receivedFrame = new UsbCanDriver.CanFrame();

                // Watchdog for a silent device. Every empty read decrements the counter, and every
                // recognised FlashResult sets it back to 100. Frames that ProcessFrame reports as
                // Unknown do neither, so 100 empty reads, with unknown frames allowed between
                // them, raise a TimeoutException.
                const int MAX_READ_ATTEMPTS = 100;
                bool wasCancelled = false;
                int readAttemptCount = MAX_READ_ATTEMPTS;

                _fwUpdateEndpoint.RaiseStatusChanged(0, $"Delaying before continuing.");
                // A fixed one-second blocking pause comes after the firmware-update notify.
                // Cancellation is not checked during the pause, only right after it.
                Thread.Sleep(1000);
                _fwUpdateEndpoint.RaiseStatusChanged(0, $"Resuming reprogramming.");

                // If cancellation was requested during the pause, the read loop is skipped and
                // Update returns false without throwing. The raw-mode setup and the
                // InitReprogramming frame below are still sent in that case.
                wasCancelled = cancellationToken.IsCancellationRequested;

                // Raw-only mode is set a second time here with explicit arguments, after the pause
                // and before the first bootloader frame.
                _usbCANTransport.EnableRawOnlyMode(true,
                                                   0x1FFFFFF8u,
                                                   0u,
                                                   true,
                                                   false);
                // An empty frame with the InitReprogramming Id starts the bootloader sequence. The
                // first reply the switch below acts on is the erase response, Id 0x001, which
                // ProcessFrame turns into Erased.
                _rawEndpoint.SetId((uint)BootloaderFrameId.InitReprogramming);
                _usbCANTransport.Write(_rawEndpoint, new byte[0], 0, 0);

                // In S-record mode programSize stays 0; progress is then taken from the stream
                // position, not from programSize.
                int programSize = 0;
                System.IO.StreamReader reader = null!;
                if (_sRecordMode)
                {
                    // create the s-record structure.
                    _sRecordReader = new SRecord();
                    programSize = 0;
                    reader = new StreamReader(_firmwareStream!);
                }
                else
                {
                    _programData = new byte[_firmwareStream!.Length];
                    _firmwareStream.Read(_programData, 0, _programData.Length);
                    // Binary image path: the trailing 4 bytes are left out of the programmed size.
                    // For example, a 1028-byte image gives programSize 1024, which is 128 data
                    // frames of 8 bytes.
                    programSize = _programData.Length - 4; // the last 4 bytes are checksums.)
                }
                var sRecordStructure = null as LibGIS.Net.SRecordStructure;

                // Process responses from the bootloader
                int sent = 0; 
                // Device address of the next byte to program in S-record mode. It advances by 8
                // for each programmed frame and is compared with the next record's address to
                // decide whether the device needs a new SetOffsetAddress before more data is sent.
                uint offset = 0; 
                while (!wasCancelled)
                {
                    // Read returns the number of frames received. The branches below treat 1 as a
                    // frame to process and 0 as an empty poll, and any other count as an error.
                    int framesRead = _usbCANTransport.Read(_rawEndpoint, ref receivedFrame, ref receivedData, false);
                    // Cancellation inside the loop throws OperationCanceledException, unlike the
                    // pre-loop check that returns false. The finally block still turns raw mode
                    // off.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new System.OperationCanceledException("During GDI update");
                    }

                    if (framesRead == 1)
                    {
                        FlashResult result = ProcessFrame(ref receivedFrame, ref receivedData);
                        // Only a recognised result resets the watchdog, so a stream of unrelated
                        // frames cannot keep the loop alive on its own.
                        if (result != FlashResult.Unknown)
                            readAttemptCount = MAX_READ_ATTEMPTS;

                        switch (result)
                        {
                            // Unknown covers unrecognised frame Ids, as well as nonzero codes in
                            // address or data responses, which ProcessFrame leaves as Unknown. No
                            // frame is sent in reply and the loop reads again.
                            case FlashResult.Unknown:
                                {
                                    continue;
                                }
                            // After the erase, the next command is always SetOffsetAddress. In
                            // S-record mode the address comes from the first data record.
                            case FlashResult.Erased:
                                {
                                    _rawEndpoint.SetId((uint)BootloaderFrameId.SetOffsetAddress);
                                    if (_sRecordMode)
                                    {
                                        offset = 0;
                                        // The first data record after the erase sets the address;
                                        // header (S0) and count (S5) records carry no data and are
                                        // skipped.
                                        do { sRecordStructure = _sRecordReader.Read(reader); } while (sRecordStructure?.type is 0 or 5);
                                        if (sRecordStructure.type == 3) // S3 data record
                                        {
                                            // Data is sent in 8-byte chunks and sent grows by 8
                                            // each time, so completion is detected by sent ==
                                            // dataLen. With dataLen 16 this is reached after two
                                            // frames. With dataLen 12, sent would jump from 8 to
                                            // 16 and never match 12, so such records are rejected
                                            // here.
                                            if ((sRecordStructure.dataLen % 8) != 0)
                                                throw new InvalidOperationException("Data records must be a multiple of 8 bytes");

                                            offset = sRecordStructure.address;

                                            // The address goes out as 4 bytes converted by
                                            // ModuleToHostOrderBytes, in one frame with the
                                            // SetOffsetAddress Id.
                                            var addrbuf = PritatiaBitConverter.ModuleToHostOrderBytes(offset);
                                            _usbCANTransport.Write(_rawEndpoint, addrbuf, 0, addrbuf.Length);
                                        }
                                    }
                                    else
                                    {
                                        // In binary mode the image is always programmed from
                                        // device address 0.
                                        var addrbuf = PritatiaBitConverter.ModuleToHostOrderBytes(0u);
                                        _usbCANTransport.Write(_rawEndpoint, addrbuf, 0, addrbuf.Length);
                                    }
                                    break;
                                }
                            // EraseFailed only reaches this point when the erase reply had the
                            // wrong length, because a nonzero erase code already throws in
                            // ProcessFrame. Nothing is sent, and the loop keeps waiting until the
                            // device replies or the watchdog runs out.
                            case FlashResult.EraseFailed:
                                {
                                    wasCancelled = false;
                                    break;
                                }
                            // AddressSet means the device accepted the address. Programming of the
                            // current record, or of the binary image, starts from its first byte.
                            case FlashResult.AddressSet:
                                {
                                    _programDataOffset = 0;
                                    sent = 0;
                                    if (_sRecordMode)
                                    {
                                        // Since sent was just reset to 0, this branch only runs
                                        // for a zero-length record. In that case the next record
                                        // is read and its first chunk is sent instead.
                                        if (sRecordStructure.dataLen == sent)
                                        {
                                            sRecordStructure = _sRecordReader.Read(reader);
                                            // A record that is not S3 sends nothing here; the loop
                                            // then waits for another frame.
                                            if (sRecordStructure.type != 3) // S3 data record
                                                continue;
                                            
                                            if ((sRecordStructure.dataLen % 8) != 0)
                                                throw new InvalidOperationException("Data records must be a multiple of 8 bytes");

                                            sent = 0;
                                            _rawEndpoint.SetId((uint)BootloaderFrameId.SendNextDataFrame);

                                            // With sent at 0 this sends the first min(8, dataLen)
                                            // bytes, which is exactly 8, since dataLen is a
                                            // multiple of 8.
                                            int lenSend = Math.Min(USBCAN_CAN_FRAME_DATA_LEN, (sRecordStructure.dataLen - sent));
                                            _usbCANTransport.Write(_rawEndpoint, sRecordStructure.data, sent, lenSend);
                                        }
                                        else
                                        {
                                            // Normal case: the first chunk of the record whose
                                            // address was just set is sent with the
                                            // SendNextDataFrame Id.
                                            _rawEndpoint.SetId((uint)BootloaderFrameId.SendNextDataFrame);

                                            int lenSend = Math.Min(USBCAN_CAN_FRAME_DATA_LEN, (sRecordStructure.dataLen - sent));
                                            _usbCANTransport.Write(_rawEndpoint, sRecordStructure.data, sent, lenSend);
                                        }
                                    }
                                    else
                                    {
                                        // Binary mode sends the first 8 bytes of the image. An
                                        // image shorter than one frame ends the update with
                                        // EndOfStreamException.
                                        if (_programData!.Length >= USBCAN_CAN_FRAME_DATA_LEN)
                                        {
                                            _rawEndpoint.SetId((uint)BootloaderFrameId.SendNextDataFrame);
                                            _usbCANTransport.Write(_rawEndpoint, _programData, 0, USBCAN_CAN_FRAME_DATA_LEN);
                                        }
                                        else
                                        {
                                            throw new System.IO.EndOfStreamException("Firmware stream - reached EOF");
                                        }
                                    }
                                    break;
                                }
                            // AddressFailed only comes from a wrongly sized address reply. Nothing
                            // is sent, and the loop waits for a further frame.
                            case FlashResult.AddressFailed:
                                {
                                    wasCancelled = false;
                                    continue;
                                }
                            // Each DataProgrammed acknowledges one 8-byte chunk. The next chunk is
                            // only sent after this acknowledgement, so at most one data frame is
                            // outstanding at a time.
                            case FlashResult.DataProgrammed:
                                {
                                    if (_sRecordMode)
                                    {
                                        sent += USBCAN_CAN_FRAME_DATA_LEN;
                                        offset += (uint)USBCAN_CAN_FRAME_DATA_LEN;

                                        // When the whole record has been acknowledged, its
                                        // one-byte S-record checksum is sent with the SendCrc Id,
                                        // and the CrcDone reply selects the next record.
                                        if (sent == sRecordStructure.dataLen)
                                        {
                                            byte[] checksum = new byte[] { sRecordStructure.checksum };
                                            _rawEndpoint.SetId((uint)BootloaderFrameId.SendCrc);
                                            _usbCANTransport.Write(_rawEndpoint, checksum, 0, 1);

                                            // Progress is the percentage of the firmware stream
                                            // consumed so far. For example, position 5120 of 20480
                                            // gives 25. It is only reported when it changes, so
                                            // repeated equal values are not re-sent.
                                            long progress = (_firmwareStream.Position * 100) / _firmwareStream.Length;
                                            if (progress != _lastProgressReport)
                                            {
                                                _fwUpdateEndpoint.RaiseStatusChanged(progress, "Updating");
                                                _lastProgressReport = progress;
                                            }
                                        }
                                        else
                                        {
                                            // The Id is still SendNextDataFrame from the previous
                                            // data write, so only the payload, the next min(8,
                                            // dataLen - sent) bytes, is written.
                                            int lenSend = Math.Min(USBCAN_CAN_FRAME_DATA_LEN, (sRecordStructure.dataLen - sent));
                                            _usbCANTransport.Write(_rawEndpoint, sRecordStructure.data, sent, lenSend); // write the next data frame.
                                        }
                                    }
                                    else
                                    {
                                        // Binary progress is the programmed offset against
                                        // programSize. For example, 512 * 100 / 1024 gives 50.
                                        _programDataOffset += USBCAN_CAN_FRAME_DATA_LEN;

                                        // update the progress status
                                        long progress = ((_programDataOffset) * 100) / (programSize);
                                        if (progress != _lastProgressReport)
                                        {
                                            _fwUpdateEndpoint.RaiseStatusChanged(progress, "Updating");
                                            _lastProgressReport = progress;
                                        }
                                      
                                        // prepare the next program frame.
                                        if (_programDataOffset < programSize)
                                        {
                                            _rawEndpoint.SetId((uint)BootloaderFrameId.SendNextDataFrame);
                                            _usbCANTransport.Write(_rawEndpoint, _programData, _programDataOffset, USBCAN_CAN_FRAME_DATA_LEN);
                                        }
                                        else
                                        {
                                            _efiEndpoint._logger.Info($"Firmware stream - reached EOF{_programDataOffset}>={programSize}");

                                            // send the firmware checksum. - we don't care about checksum
                                            byte[] crcBytes = new byte[USBCAN_CAN_FRAME_DATA_LEN];

                                            // The CRC frame carries zero in its first 4 bytes and
                                            // programSize in its last 4, both in module byte
                                            // order. For programSize 1024 this is 0 followed by
                                            // 1024.
                                            int crcZeros = 0;
                                            uint isLength = (uint)programSize;
                                            Array.Copy(PritatiaBitConverter.HostToModuleOrderBytes((uint)crcZeros), crcBytes, sizeof(uint));
                                            Array.Copy(PritatiaBitConverter.HostToModuleOrderBytes(isLength), 0, crcBytes, sizeof(uint), sizeof(uint));
                                            
                                            _rawEndpoint.SetId((uint)BootloaderFrameId.SendCrc);
                                            _usbCANTransport.Write(_rawEndpoint, crcBytes, 0, crcBytes.Length);
                                        }
                                    }
                                    break;
                                }
                            // DataFailed only comes from a wrongly sized data reply. It is
                            // reported at the last good percentage and the loop keeps reading,
                            // with no retransmission.
                            case FlashResult.DataFailed:
                                {
                                    // in this case - the _lastProgressReport is last valid one
                                    _fwUpdateEndpoint.RaiseStatusChanged(_lastProgressReport, "ERROR: device returned a data failed result");
                                    break;
                                }
                            case FlashResult.CrcDone:
                                {
                                    // After each record's checksum is accepted, the next
                                    // S0/S5-free record decides the next step: more data, a new
                                    // address, or finish. A null record sends nothing, so the loop
                                    // waits until the watchdog runs out.
                                    if (_sRecordMode)
                                    {
                                        do { sRecordStructure = _sRecordReader.Read(reader); } while (sRecordStructure?.type is 0 or 5);
                                        if (sRecordStructure == null)
                                        {
                                            continue;
                                        }
                                        else if (sRecordStructure.type == 3) // S3 data record
                                        {
                                            sent = 0;
                                            // Contiguous data needs no new address. For example, a
                                            // 16-byte record at 0x1000 leaves offset at 0x1010; a
                                            // next record at 0x1010 is sent straight away, while
                                            // one at 0x2000 goes through SetOffsetAddress and then
                                            // the AddressSet branch.
                                            if (offset == sRecordStructure.address)
                                            {
                                                int lenSend = Math.Min(USBCAN_CAN_FRAME_DATA_LEN, (sRecordStructure.dataLen - sent));
                                                _rawEndpoint.SetId((uint)BootloaderFrameId.SendNextDataFrame);
                                                _usbCANTransport.Write(_rawEndpoint, sRecordStructure.data, sent, lenSend);
                                            }
                                            else
                                            {
                                                offset = sRecordStructure.address;

                                                var addrbuf = PritatiaBitConverter.ModuleToHostOrderBytes(offset);
                                                _rawEndpoint.SetId((uint)BootloaderFrameId.SetOffsetAddress);
                                                _usbCANTransport.Write(_rawEndpoint, addrbuf, 0, addrbuf.Length);
                                            }
                                        }
                                        else if (sRecordStructure.type == 7) // S7 termination record
                                        {
                                            _fwUpdateEndpoint.RaiseStatusChanged(_lastProgressReport, "File completed");
                                            _rawEndpoint.SetId((uint)BootloaderFrameId.Finish);
                                            _usbCANTransport.Write(_rawEndpoint, null, 0, 0);
                                        }
                                    }
                                    else
                                    {
                                        // In binary mode a single CRC is sent for the whole image,
                                        // so an accepted CRC moves straight to Finish.
                                        _rawEndpoint.SetId((uint)BootloaderFrameId.Finish);
                                        _usbCANTransport.Write(_rawEndpoint, new byte[0], 0, 0);
                                    }
                                    break;
                                }
                            case FlashResult.CrcFailed:
                                {
                                    _fwUpdateEndpoint.RaiseStatusChanged(_lastProgressReport, "ERROR: CRC failed");
                                    // A rejected CRC ends the update with an exception; raw mode
                                    // is still turned off in the finally block.
                                    throw new Endpoints.Gdi.CrcFailed("CRC Failed");
                                }
                            // Finished is the only path that makes Update return true.
                            // wasCancelled is reused here purely as the loop's exit flag.
                            case FlashResult.Finished:
                                {
                                    _lastProgressReport = 100;
                                    _fwUpdateEndpoint.RaiseStatusChanged(_lastProgressReport, "File completed.");

                                    updateResult = true;
                                    wasCancelled = true;   // This will end the loop
                                    break;
                                }
                            // A failed or wrongly sized finish reply ends the update with an
                            // exception rather than a false return.
                            case FlashResult.CompleteFailed:
                                {
                                    _fwUpdateEndpoint.RaiseStatusChanged(_lastProgressReport, $"ERROR: device did not send a response for message {BootloaderFrameId.Finish:X}; expected {0x05:X2}");
                                    throw new Endpoints.Gdi.CompleteFailed("Device did not send a response for message");
                                }
                            default:
                                throw new ArgumentOutOfRangeException($"Unhandled Flash Result{(int)result}");
                        }
                    }
                    else if (framesRead == 0)
                    {
                        // Only consecutive empty reads count toward the timeout, because any
                        // recognised frame sets the counter back to 100.
                        if (--readAttemptCount == 0)
                        {
                            wasCancelled = true; // break out of the loop.
                            throw new TimeoutException($"{MAX_READ_ATTEMPTS} read attempts failed.");
                        }
                    }
                    else
                    {
                        // Any count other than 0 or 1 ends the update with an exception.
                        throw new InvalidOperationException("Unexpected number of received frames returned.");
                    }
                } // while (wasCancelled == false)
            }
            finally
            {
                // Raw mode is only switched off while the transport still reports itself
                // available. This runs on success, on cancellation and on every exception thrown
                // above.
                if (_usbCANTransport?.Available == true)
                {
                    _usbCANTransport?.EnableRawOnlyMode(false); // Turn off raw mode.
                }
            }

            // True only after a Finished reply. It is false if the loop was skipped because of
            // early cancellation.
            return updateResult;
        }

        /// <summary>
        /// Processes the inbound response frame which sequences the device programming.
        /// </summary>
        /// <param name="receivedFrame">The response frame.</param>
        /// <returns>The result of processing the frame.</returns>
        private FlashResult ProcessFrame(ref UsbCanDriver.CanFrame receivedFrame, ref byte[] receivedData)
        {
            // Every bootloader reply is expected to carry exactly 4 data bytes holding a 32-bit
            // code, where 0 means success. A nonzero erase code throws. Nonzero address or data
            // codes are only reported and stay Unknown. Nonzero CRC or finish codes map to
            // CrcFailed or CompleteFailed. A wrong length maps to the failure result of that step.
            FlashResult flashResult = FlashResult.Unknown;

            switch (receivedFrame.Id)
            {
                case 0x001: // erase response
                    {
                        if (receivedFrame.DataLength == 4)
                        {
                            // BitConverter reads the 4 bytes in host order, and ModuleToHostOrder
                            // then converts the value from the module's byte order.
                            uint responseCode = PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(receivedData, 0));

                            if (responseCode == 0)
                            {
                                _efiEndpoint._logger.Info("Erase finished");
                                // Progress 1 marks a finished erase, so the first data report
                                // starts above the 0 used while requesting the update.
                                _fwUpdateEndpoint.RaiseStatusChanged(1, "Flash erase finished.");
                                flashResult = FlashResult.Erased;
                            }
                            else
                            {
                                _efiEndpoint._logger.Error("Flash erase error: " + $"{responseCode} {FirmwareUpdateErrorToString(responseCode)}");
                                _fwUpdateEndpoint.RaiseStatusChanged(0, "Flash erase failed");
                                flashResult = FlashResult.EraseFailed;

                                // A nonzero erase code ends the whole update here; the exception
                                // passes through Update's finally block.
                                throw new InvalidOperationException("Flash erase failed");
                            }
                        }
                        else
                        {
                            _efiEndpoint._logger.Error($"Response error - unexpected data length {receivedFrame.DataLength}");
                            _fwUpdateEndpoint.RaiseStatusChanged(0, "Erase flash request failed - unexpected data length");
                            flashResult = FlashResult.EraseFailed;
                        }
                        break;
                    }
                case 0x002: // set offset address response
                    {
                        if (receivedFrame.DataLength == 4)
                        {
                            uint responseCode = PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(receivedData, 0));

                            if (responseCode == 0)
                            {
                                // Only a zero code advances the sequence; a nonzero code leaves
                                // the result Unknown, so the caller sends nothing more and waits.
                                flashResult = FlashResult.AddressSet;
                            }
                            else
                            {
                                _fwUpdateEndpoint.RaiseStatusChanged(0, "Set offset address failed " + FirmwareUpdateErrorToString(responseCode));
                                _efiEndpoint._logger.Error("Set address failed - " + FirmwareUpdateErrorToString(responseCode) + ".");
                            }
                        }
                        else
                        {
                            _efiEndpoint._logger.Error($"Response error - unexpected data length {receivedFrame.DataLength}");
                            _fwUpdateEndpoint.RaiseStatusChanged(0, "Set offset address failed - unexpected data length in response");
                            flashResult = FlashResult.AddressFailed;
                        }
                        break;
                    }
                case 0x003: // data frame response
                    {
                        if (receivedFrame.DataLength == 4)
                        {
                            uint responseCode = PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(receivedData, 0));

                            if (responseCode == 0)
                            {
                                flashResult = FlashResult.DataProgrammed;
                            }
                            else
                            {
                                // A nonzero data code is only reported. The result stays Unknown,
                                // so no next chunk is sent and the loop relies on a later frame or
                                // on the watchdog.
                                _fwUpdateEndpoint.RaiseStatusChanged(_lastProgressReport, $"Programming data error: {responseCode} {FirmwareUpdateErrorToString(responseCode)}");
                            }
                        }
                        else
                        {
                            flashResult = FlashResult.DataFailed;
                            _fwUpdateEndpoint.RaiseStatusChanged(_lastProgressReport, "Programming step received an invalid length for response.");
                        }

                        break;
                    }
                case 0x004: // crc response
                    {
                        if (receivedFrame.DataLength == 4)
                        {
                            uint responseCode = PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(receivedData, 0));

                            _efiEndpoint._logger.Debug($"Received 0x004 response: resultCode = {responseCode:X8}");

                            if (responseCode != 0)
                            {
                                _efiEndpoint._logger.Error($"Fw update failed calccrcres: {responseCode:X8} " + FirmwareUpdateErrorToString(responseCode));
                                flashResult = FlashResult.CrcFailed;
                            }
                            else
                            {
                                flashResult = FlashResult.CrcDone;
                            }
                        }
                        else
                        {
                            flashResult = FlashResult.CrcFailed;
                            _fwUpdateEndpoint.RaiseStatusChanged(_lastProgressReport, "Programming step received an invalid length for CRC command");
                            _efiEndpoint._logger.Error($"Invalid length for CRC: {receivedFrame.DataLength}");
                        }
                        break;
                    }
                case 0x005: // finish response
                    {
                        if (receivedFrame.DataLength == 4)
                        {
                            uint responseCode = PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(receivedData, 0));
                            if (responseCode != 0)
                            {
                                _efiEndpoint._logger.Error($"Firmware update failed: {responseCode:X8} " + FirmwareUpdateErrorToString(responseCode));
                                flashResult = FlashResult.CompleteFailed;
                            }
                            else
                            {
                                _efiEndpoint._logger.Info($"Received response 0x005, reprogramming completed");
                                flashResult = FlashResult.Finished;
                            }
                        }
                        else
                        {
                            flashResult = FlashResult.CompleteFailed;
                            _fwUpdateEndpoint.RaiseStatusChanged(_lastProgressReport, "Programming step received an invalid length for complete command");
                            _efiEndpoint._logger.Error($"Invalid length for complete command: {receivedFrame.DataLength}");
                        }
                        break;
                    }
                default:
                    {
                        // Unrecognised frame Ids are logged at most 5 times over the life of this
                        // object, then ignored silently; they still return Unknown.
                        if (_invalidFrameCount < InvalidFrameLogMessageMax)
                        {
                            _efiEndpoint._logger.Error($"Invalid frame: {receivedFrame.Id:X} ({_invalidFrameCount})");
                            _invalidFrameCount++;
                        }
                        break;
                    }
            }
            return flashResult;
        }

        /// <summary>
        /// Helper function that converts an error code to a message..
        /// </summary>
        private static string FirmwareUpdateErrorToString(UInt32 errorCode)
        {
            // The four known bootloader codes map to their names; every other value, including 0,
            // gives "UNKNOWN ERROR".
            switch (errorCode)
            {
                case ERROR_INVALID_ADDRESS:
                    return ("ERROR_INVALID_ADDRESS");
                case ERROR_INVALID_CAN_LENGTH:
                    return ("ERROR_INVALID_CAN_LENGTH");
                case ERROR_RCHW_NOT_BUFFERED:
                    return ("ERROR_RCHW_NOT_BUFFERED");
                case ERROR_INVALID_OFFSETORNUMBYTES:
                    return ("ERROR_INVALIDOFFSETORNUMBYTES");
                default:
                    return ("UNKNOWN ERROR");
            }
        }
    }
}
