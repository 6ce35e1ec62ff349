/*
 * Runs one request/response exchange with the module over a shared stream. A constructor lays out
 * the command header (command, tag, offset, length) in module byte order and starts a CRC over it,
 * and SetCommandPayload may append payload bytes. Execute sends the frame, takes the stream's
 * Monitor lock and validates the response header. The lock stays held until GetResponsePayload
 * reads the payload and CRC trailer, or until Execute fails, so a caller that continues past
 * Execute must call GetResponsePayload or Dispose on the same thread. TryExecute wraps the whole
 * sequence and returns an empty array on failure.
 */
using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

[assembly: InternalsVisibleTo("Pritatia.EFIWare.Tests")]
[assembly: InternalsVisibleTo("Pritatia.Efi.Ware.Tests")]
namespace Pritatia.Efi.Comms.Protocol
{
    internal class Transaction : IDisposable
    {
        /// <summary>
        /// A response length field of 0xFFFFFFFF, all bits set, marks a peer error response; see
        /// GetResponseHeader.
        /// </summary>
        internal static uint USB_RESPONSE_ERROR = unchecked((uint)-1);
        /// <summary>
        /// Shared tag counter. Each transaction built without an explicit ttag takes the current
        /// value and then increments it, so consecutive transactions carry increasing tags.
        /// </summary>
        private static uint RunningTag = 0;
        /// <summary>
        /// These request fields are kept so the response header can be checked against them and
        /// shown in log messages.
        /// </summary>
        public uint _originalCommand;
        public uint _originalTag;
        public uint _originalOffset;
        public uint _originalLength;
        /// <summary>
        /// Holds the 16-byte response header: command, tag, length and payload length, 4 bytes
        /// each.
        /// </summary>
        private byte[] _responseHeaderBuffer;
        /// <summary>
        /// Covers the response header plus the response payload, and is compared against the
        /// trailer read in GetResponsePayload.
        /// </summary>
        private Crc32 _checkSumResponse;
        /// <summary>
        /// Covers the command header plus any command payload.
        /// </summary>
        private Crc32 _checkSumWrite;
        private IPritatiaLogger _logger;
        //within same assembly
        private Stream _endpointStream;


        /// <summary>
        /// Writes into _commandHeader in module byte order. Its position carries across calls: it
        /// is 16 after the constructor, so the next Write puts the CRC into bytes 16 to 19.
        /// </summary>
        private EndianessWriter _writer;
        /// <summary>
        /// 20 bytes: the four request fields followed by a 4-byte CRC slot.
        /// </summary>
        private byte[] _commandHeader;
        /// <summary>
        /// The complete frame to send. It stays null until SetCommandPayload builds one, after
        /// which Execute sends it instead of the bare header.
        /// </summary>
        private byte[] _commandPayloadBuffer;
        /// <summary>
        /// The payload byte count announced by the last response header, taken from its fourth
        /// field.
        /// </summary>
        internal int PayloadLength {get;private set;}

        /// <summary>
        /// When true, a response tag that differs from the request tag is logged instead of thrown.
        /// Set it before Execute.
        /// </summary>
        public bool IgnoreTTagResponse { get; set; }


        internal Transaction(Stream endpointStream, uint command, IPritatiaLogger logger=null)
            : this(endpointStream, command, 0, 0, RunningTag++, logger)
        {

        }
        internal Transaction(Stream endpointStream, uint command, uint offset, uint length, IPritatiaLogger logger = null)
            : this(endpointStream, command, offset, length, RunningTag++, logger)
        {

        }
        /// <summary>
        /// Builds the header and starts the write CRC; nothing is sent until Execute. The
        /// transaction does not own the stream and never disposes it.
        /// </summary>
        internal Transaction(Stream endpointStream, uint command, uint offset, uint length, uint ttag, IPritatiaLogger logger)
        {
            this._commandHeader = new byte[5 * 4];

            this._logger = DebugLogger.SafeLogger(logger);
            
            this._writer = new EndianessWriter(new MemoryStream(this._commandHeader), PlatformTarget.Module);

            this._originalCommand = command;
            this._originalTag = ttag;
            this._originalOffset = offset;
            this._originalLength = length;

            this._writer.Write(command);
            this._writer.Write(this._originalTag);
            this._writer.Write(offset);
            this._writer.Write(length);

            this._responseHeaderBuffer = new byte[4 * 4];

            this._checkSumResponse = new Crc32();
            this._checkSumWrite = new Crc32();
            
            // The CRC covers only the first 16 bytes, because the last 4 are the slot the CRC
            // itself fills.
            this._checkSumWrite.Compute(this._commandHeader, 0, this._commandHeader.Length - 4);

            this._commandPayloadBuffer = null;
            this._endpointStream = endpointStream;
        }
        /// <summary>
        /// Appends a payload to the command frame. Call it at most once and before Execute: the
        /// writer's stream wraps the fixed 20-byte header, so a second CRC write would run past its
        /// end. It always returns true.
        /// </summary>
        public bool SetCommandPayload(byte[] buffer, int offset, int count)
        {
            const int commandLength = 4 * 4;
            const int checksumLength = 4;

            // From here on, the running CRC covers the header plus the payload.
            this._checkSumWrite.Compute(buffer, offset, count);

            this._commandPayloadBuffer = new byte[commandLength + count + checksumLength];

            Array.Copy(this._commandHeader, 0, this._commandPayloadBuffer, 0, commandLength);
            Array.Copy(buffer, offset, this._commandPayloadBuffer, commandLength, count);
            // Writes the final CRC into header bytes 16 to 19, which the next line copies to the
            // end of the frame. For count 8 the frame is 28 bytes, with the CRC at bytes 24 to 27.
            this._writer.Write(this._checkSumWrite.CrcFinal);
            Array.Copy(this._commandHeader, commandLength, this._commandPayloadBuffer, commandLength + count, checksumLength);

            return true;
        }
        /// <summary>
        /// Reads and checks the response header, feeding it into the response CRC. It returns true
        /// or throws. It throws PeerErrorException when the length field is 0xFFFFFFFF, using the
        /// payload length field as the error code. It throws UnexpectedCommandException on a
        /// command mismatch, and on a tag mismatch unless IgnoreTTagResponse is set.
        /// </summary>
        private bool GetResponseHeader()
        {
            // The stream is read until all 16 header bytes have arrived.
            this._endpointStream.ReadExactly(this._responseHeaderBuffer, 0, this._responseHeaderBuffer.Length);
            // Each field arrives in module byte order and is converted separately: offset 0 is
            // command, 4 is tag, 8 is length and 12 is payload length.
            this.PayloadLength = (int)PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(this._responseHeaderBuffer, 12));
            uint rspLength = PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(this._responseHeaderBuffer, 8));
            uint rspCommand = PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(this._responseHeaderBuffer, 0));
            uint rsptag = PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(this._responseHeaderBuffer, 4));

            this._checkSumResponse.Compute(this._responseHeaderBuffer, 0, this._responseHeaderBuffer.Length);
            // An error response still carries a 4-byte trailer, so it is read off before the throw
            // and the next exchange does not start inside it.
            if (USB_RESPONSE_ERROR == rspLength)
            {
                //eat 4 bytes of rspcrc -- or other trash
                byte[] errorBytes = new byte[4];
                this._endpointStream.ReadExactly(errorBytes, 0, 4);
            }

            if (USB_RESPONSE_ERROR == rspLength)
                throw new PeerErrorException(rspCommand, rsptag, (uint)PayloadLength,
                    "Transaction (" + rsptag + ") Error " + PayloadLength);

            if (this._originalCommand != rspCommand)
                throw new UnexpectedCommandException(rspCommand, this._originalCommand, rsptag, this._originalTag,
                    "Transaction: unexpected rsp command" + rspCommand + " != " + this._originalCommand);

            if (rsptag != this._originalTag)
            {
                string msg = "Mismatch response id:" + rsptag + " expected:" + _originalTag;
                if (this.IgnoreTTagResponse)
                {
                    this._logger.Info("ignoring ttag:" + msg);
                }
                else
                {
                    throw new UnexpectedCommandException(rspCommand, this._originalCommand, rsptag, this._originalTag,
                        "Transaction: rsp id " + rsptag + " != " + this._originalTag);
                }
            }
                

            return true;
        }
        /// <summary>
        /// Sends the frame and reads the response header while holding the stream's Monitor lock.
        /// If the payload is empty or completeTransaction is true, the payload is read into a
        /// discarded buffer and the CRC is checked, which releases the lock. Otherwise the lock
        /// stays held and the same thread must call GetResponsePayload. With ignoreResponse set, a
        /// transport timeout while waiting for the header counts as success.
        /// </summary>
        public bool Execute(bool completeTransaction = false, bool ignoreResponse = false)
        {

            var success = false;
            // Without a payload the bare 20-byte header is the frame, so its CRC slot is filled
            // here.
            if (this._commandPayloadBuffer == null)
            {
                this. _writer.Write(this._checkSumWrite.CrcFinal);
                this._commandPayloadBuffer = this._commandHeader;
            }

            //concurrency!
            System.Threading.Monitor.Enter((object)this._endpointStream);
            // Tracks how far the exchange got, for the error message and for the timeout rule
            // below.
            var stage = TransactionStage.Command;
            try
            {
                this._endpointStream.Write(this._commandPayloadBuffer, 0, this._commandPayloadBuffer.Length);

                stage = TransactionStage.ResponseHeader;
                success = this.GetResponseHeader();

                stage = TransactionStage.ResponsePayload;

                if (this.PayloadLength == 0 || completeTransaction)
                {
                    this.GetResponsePayload(this.PayloadLength == 0 ? null : new byte[this.PayloadLength], 0, this.PayloadLength);
                }

                
            }
            catch (Exception ex)
            {
                var excepmsg = "";
                Exception ex2 = null;
                bool suppressThrow = false;
                // Protocol errors pass through unchanged. A transport timeout is swallowed only at
                // the header stage and only when ignoreResponse is set. Anything else is wrapped
                // in a ProtocolException that names the stage and the first header bytes, which
                // hold the command.
                if (ex is ProtocolException)
                {
                    excepmsg = "TransProto:" + ex.ToString();
                    ex2 = ex;
                }
                else if (ex is Pritatia.Efi.Comms.Transport.TransportTimeout
                    && stage == TransactionStage.ResponseHeader
                    && ignoreResponse == true)
                {
                    suppressThrow = true;
                    success = true;
                }
                else
                {
                    ex2 = new ProtocolException("TransProtoEx:" 
                        + stage
                        + " cmdhdr:" + BitConverter.ToString(_commandHeader, 0, 4)
                        + "("+ex.GetType().Name+"):"+  ex.Message);
                }

                // The lock is released on every failure path so the stream is not left locked for
                // other transactions.
                System.Threading.Monitor.Exit(this._endpointStream);
                if (!suppressThrow)
                    throw ex2;
            }
            return success;

        }

        enum TransactionStage
        {
            Command, ResponseHeader, ResponsePayload

        }
        /// <summary>
        /// Reads the response payload and the 4-byte CRC trailer, then releases the lock; only the
        /// thread that ran Execute may call it. If count is below PayloadLength, the extra bytes
        /// are read and discarded but still checked: with PayloadLength 10 and count 4 it copies 4,
        /// discards 6 and returns 4. Otherwise the buffer needs room for PayloadLength bytes from
        /// offset. A CRC mismatch throws ProtocolException.
        /// </summary>
        public int GetResponsePayload(byte[] buffer, int offset, int count)
        {
            var totalBytesRead = 0;
           
            // Payload bytes belong to the exchange that holds the lock, so any other caller is
            // refused.
            if (!Monitor.IsEntered(this._endpointStream))
                throw new CommunicationsException("Don't own this transaction - see code for usage");

            if (buffer != null)
            {
                if (count < this.PayloadLength)
                {
                    this._endpointStream.ReadExactly(buffer, offset, count);
                    totalBytesRead = count;
                    this._checkSumResponse.Compute(buffer, offset, count);

                    int chewCount = this.PayloadLength - count;
                    byte[] chewBuffer = new byte[chewCount];
                    this._endpointStream.ReadExactly(chewBuffer, 0, chewCount);
                    this._checkSumResponse.Compute(chewBuffer, 0, chewCount);

                }
                else
                {
                    this._endpointStream.ReadExactly(buffer, offset, this.PayloadLength);
                    totalBytesRead = this.PayloadLength;
                    this._checkSumResponse.Compute(buffer, offset, this.PayloadLength);
                }
            }


            var responseStartup2 = new byte[4];
            this._endpointStream.ReadExactly(responseStartup2, 0, 4);
            // The lock is released before the CRC check, so a mismatch throws with the stream
            // already unlocked.
            Monitor.Exit(this._endpointStream);
            var responseCrc = PritatiaBitConverter.ModuleToHostOrder(BitConverter.ToUInt32(responseStartup2, 0));

            if (responseCrc != this._checkSumResponse.CrcFinal)
                throw new ProtocolException("Trx-Crc Failed:"+responseCrc+"!="+this._checkSumResponse.CrcFinal);


            return totalBytesRead;
        }
        /// <summary>
        /// Runs the full sequence: Execute, then read the whole payload into an array sized from
        /// the header. Any exception is logged and swallowed, and Dispose always runs. The result
        /// is an empty array unless all announced bytes were read.
        /// </summary>
        private static Byte[] ExecuteTransaction(Transaction trans,IPritatiaLogger logger)
        {
            logger = DebugLogger.SafeLogger(logger);
            byte[] responseBuffer = null;
            try
            {
                if (trans.Execute())
                {
                    logger.Info("proto trnsact:" + trans._originalCommand.ToString("x8") + " payload len:" + trans.PayloadLength);
                    var returnBuffer = new byte[trans.PayloadLength];
                    var bytesRead = trans.GetResponsePayload(returnBuffer, 0, returnBuffer.Length);

                    if (trans.PayloadLength == bytesRead)
                        responseBuffer = returnBuffer;

                    logger.Info("proto trnsact:completed " + trans.PayloadLength + "=?" + bytesRead);
                
                }
            }
            catch(Exception ex)
            {
                logger.Error("Failed Command: " +trans._originalCommand.ToString("X") +" tag:"+trans._originalTag + " "+ ex.Message);
            }
            finally
            {
                // Releases the stream lock if this thread still holds it.
                trans.Dispose();

                if (responseBuffer == null)
                    responseBuffer = new byte[0];
            }
            return responseBuffer;
        }


        /// <summary>
        /// Runs a read transaction and returns bytes/etc
        /// </summary>
        /// <param name="transportStream">Module stream access</param>
        /// <param name="cmd">command to execute</param>
        /// <param name="offset">payload parameter</param>
        /// <param name="length">payload parameter - often a length</param>
        /// <returns>response payload bytes, empty in error case</returns>
        public static Byte[] TryExecute(Stream transportStream,uint cmd,uint offset,uint length, bool ignoreTTag = false, IPritatiaLogger logger = null)
        {
            return ExecuteTransaction(new Transaction(transportStream, cmd, offset, length, logger) {  IgnoreTTagResponse = ignoreTTag}, logger);
        }
        /// <summary>
        /// Runs a read transaction and returns bytes/etc
        /// </summary>
        /// <param name="transportStream">Module stream access</param>
        /// <param name="cmd">command to execute</param>
        /// <returns>response payload bytes, empty in error case</returns>
        public static Byte[] TryExecute(Stream transportStream, uint cmd, bool ignoreTTag = false, IPritatiaLogger logger = null)
        {
            // Offset and length go out as zero, and the null binds to the logger parameter.
            return ExecuteTransaction(new Transaction(transportStream, cmd, null) { IgnoreTTagResponse = ignoreTTag }, logger);
        }


        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Releases the stream lock only if the calling thread holds it and drops the logger; the
        /// stream itself stays open. Later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Monitor.Exit on a lock the thread does not hold throws, so this check keeps
                // Dispose usable after GetResponsePayload has already released it.
                if (Monitor.IsEntered(this._endpointStream))
                {
                    try
                    {
                        Monitor.Exit(this._endpointStream);
                    }
                    catch
                    {
                        this._logger.Error("Error releasing endpoint");
                    }
                  }


                this._logger = null;      
                disposedValue = true;
            }
         }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
