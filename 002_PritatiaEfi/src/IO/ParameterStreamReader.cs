/*
 * Reads a sequence of parameter entries from a stream, each a uint id followed by that parameter's
 * raw storage bytes, and hands every entry to NextParameter. Callers loop on ReadNext until it
 * returns false; an id that maps to InvalidParameter ends the sequence, and any failure closes the
 * reader and throws PritatiaObjectDeserializationException.
 */
using System;
using System.IO;
using Pritatia.Efi.HTL;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// A binary parameter stream reader
    /// </summary>
    public class ParameterStreamReader
    {
        /// <summary>
        /// The stream containing data
        /// </summary>
        CoreTypeReader _binaryReader;

        /// <summary>
        /// Supplies the StorageSize that tells how many bytes follow each id.
        /// </summary>
        TranslationTable _htt;

        /// <summary>
        /// Number of expected parameters in writer
        /// </summary>
        int _expectedParmeters;

        /// <summary>
        /// Dynamic reading state
        /// </summary>
        int _consumedParameters;

        /// <summary>
        /// End of stream reached
        /// </summary>
        bool _eos;

        /// <summary>
        /// Raised when content is read
        /// </summary>
        public event NextParameterHandler NextParameter;

        /// <summary>
        /// Creates an empty reader: with _eos true, ReadNext returns false at once without touching
        /// any stream.
        /// </summary>
        public ParameterStreamReader()
        {
            _eos = true;
        }

        /// <summary>
        /// Initializes a new ParameterStreamReader
        /// </summary>
        public ParameterStreamReader(Stream stringStream, ITranslationProvider httProvider)
        {
            _binaryReader = new CoreTypeReader(stringStream, PlatformTarget.Host);
            _expectedParmeters = 0;
            _consumedParameters = 0;

            // The table comes from Locate with Products.Invalid and version 1.0, not from the
            // stream's contents.
            _htt = httProvider.Locate(Products.Invalid, new Version(1, 0), true);
        }

        /// <summary>
        /// Reads the next parameter in stream
        /// </summary>
        /// <returns></returns>
        public bool ReadNext()
        {
            if (!_eos)
            {
                Exception lastException = null;
                try
                {
                    var pId = _binaryReader.ReadUInt32();
                    var p = PritatiaBitConverter.ToParameter(pId);
                    // An id with no matching parameter marks the end, and it counts as an error
                    // only when the expected and consumed counts differ.
                    if (p == Parameters.InvalidParameter)
                    {
                        if (_expectedParmeters != _consumedParameters)
                        {
                            lastException = new PritatiaObjectDeserializationException($"Invalid param:{pId}");
                        }
                        _eos = true;
                    }
                    else
                    {
                        // The data buffer is sized from the record, so each id must be followed by
                        // exactly StorageSize bytes.
                        var record = _htt[p];
                        var data = new byte[record.StorageSize];
                        _binaryReader.Read(data, 0, record.StorageSize);

                        NextParameter?.Invoke(p, data);
                    }

                }
                catch (PritatiaObjectDeserializationException e)
                {
                    lastException = new PritatiaObjectDeserializationException(e.Message);
                }
                catch (Exception e)
                {
                    // Any other failure is rewrapped with a fixed prefix in front of its message.
                    lastException = new PritatiaObjectDeserializationException("Invalid parameter stream!" + e.Message);

                }
                finally
                {
                    // On failure, the reader is closed and dropped and _eos is set, so later calls
                    // return false instead of reading again.
                    if (lastException != null)
                    {
                        _eos = true;
                        _binaryReader.Close();
                        _binaryReader = null;
                        throw lastException;
                    }
                }
            }
            return !_eos;
        }
    }
}
