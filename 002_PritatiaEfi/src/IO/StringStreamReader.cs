using System;
using System.IO;
using System.Text;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// Reads from a string stream, utilizing the string IDs
    /// as an index.
    /// </summary>
    public class StringStreamReader
    {
        /// <summary>
        /// Holds one encoded null terminator; its length is the terminator width in this encoding
        /// (1 byte for UTF-8).
        /// </summary>
        private byte[] _readNullBuffer;
        private BinaryReader _binaryReader;
        private Encoding _encoding;
        private int _remainingBytes;
        private bool _eos;

        /// <summary>
        /// Handler for strings as they are read from the stream
        /// </summary>
        public event NextStringHandler NextString;


        public StringStreamReader(BinaryReader binaryReader, Encoding encoding)
        {
            _encoding = encoding;
            // -1 means no byte limit.
            _remainingBytes = -1;
            _binaryReader = binaryReader;
            Init();
        }
        public StringStreamReader(Stream stringStream, Encoding encoding, int maxBytesToRead = -1)
        {
            _encoding = encoding;
            _remainingBytes = maxBytesToRead;
            _binaryReader = new BinaryReader(stringStream, encoding, true);
            Init();
        }
        private void Init()
        {
            _readNullBuffer = new byte[_encoding.GetBytes("\0").Length];

            // Test
            if (_binaryReader.BaseStream.CanSeek)
            {
                long bytesLeft = _binaryReader.BaseStream.Length - _binaryReader.BaseStream.Position;
                // On a seekable stream an empty remainder starts as end of stream; a non-seekable
                // stream is never assumed empty.
                _eos = (bytesLeft == 0);
            }
            else
            {
                _eos = false;
            }

            // A limit of under 8 bytes cannot hold a single id/size header (two uints), so it is
            // rejected unless the stream is already at its end.
            if (_remainingBytes != -1 && !_eos && _remainingBytes < 8)
            {
                var msg = $"invalid arg to str stream:{_remainingBytes}";
                var err = new MalformedPritatiaObjectException(Sdk.Errors.StrInvalidArg, msg);
                throw err;
            }
        }
        public StringStreamReader(Stream stringStream) : this(stringStream, Encoding.UTF8)
        {
        }
        public StringStreamReader(Stream stringStream, Encoding encoding) : this(stringStream, encoding, -1)
        {
        }

        /// <summary>
        /// Read a single string from the stream, and call
        /// the NextString event to hand it off to the consumer
        /// </summary>
        /// <returns>
        /// True if a string was successfully read
        /// </returns>
        public bool ReadNext()
        {
            // all streams temporarily use byte count
            if (!_eos) {
                uint id = uint.MaxValue, sz = uint.MaxValue;
                Exception except = null;
                try
                {
                    id = _binaryReader.ReadUInt32();
                    sz = _binaryReader.ReadUInt32();

                    // Id 0 is a sentinel. With size 0 it ends the stream; with a non-zero size it
                    // is a placeholder whose bytes are skipped and no event is raised.
                    if (id == 0)
                    {
                        if (sz == 0)
                        {
                            _eos = true;
                        }
                        else
                        {
                            // The size includes the terminator. For example, sz=6 with UTF-8 means
                            // 5 payload bytes followed by 1 null.
                            int elemSz = (int)sz - _readNullBuffer.Length;
                            if(elemSz < 0)
                            {
                                throw new PritatiaObjectDeserializationException($"Invalid string size:{id}:{sz}");
                            }
                            byte[] empty = _binaryReader.ReadBytes(elemSz);
                            if (elemSz != empty.Length)
                            {
                                throw new PritatiaObjectDeserializationException($"eos?:{id}:{sz}");
                            }
                            // The terminator must be read in full, otherwise the stream has ended
                            // early.
                            if (_readNullBuffer.Length != _binaryReader.Read(_readNullBuffer, 0, _readNullBuffer.Length))
                            {
                                throw new PritatiaObjectDeserializationException($"eos on null?:{id}:{sz}");
                            }
                        }

                    }
                    else if (sz == 0)
                    {
                        // Size 0 under a real id means an empty string, which is how the writer
                        // stores null or empty values.
                        NextString?.Invoke((StringIds)id, string.Empty);
                    }
                    else
                    {
                        byte[] strBytes = _binaryReader.ReadBytes((int)sz - _readNullBuffer.Length);   
                        string str = _encoding.GetString(strBytes);
                        _binaryReader.Read(_readNullBuffer, 0, _readNullBuffer.Length);
                        // End of stream here is only meaningful on a seekable stream, since it
                        // needs Length.
                        _eos = _binaryReader.BaseStream.CanSeek && _binaryReader.BaseStream.Position == _binaryReader.BaseStream.Length;
                        NextString?.Invoke((StringIds)id, str);
                    }
                }
                catch(PritatiaObjectDeserializationException hde)
                {
                    except = new PritatiaObjectDeserializationException(hde.Message);
                }
                catch (Exception e)
                {
                    except = new PritatiaObjectDeserializationException($"Invalid string stream:{id}:{sz}"+e.Message);
                }
                finally {
                    // On any failure the reader closes itself for good, and the BinaryReader is
                    // set to null, so this instance cannot be used again.
                    if (except != null)
                    {
                        _eos = true;
                        _binaryReader.Close();
                        _binaryReader = null;
                        _readNullBuffer = null;

                        throw except;
                    }
                }
            }
            return !_eos;
        }
    }

    /// <summary>
    /// Handles writing a string stream
    /// </summary>
    public class StringStreamWriter
    {
        private Encoding _encoding;
        private BinaryWriter _binaryWriter;
        private byte[] _theNull;

        public StringStreamWriter(Stream stringOutputStream) : this(stringOutputStream, Encoding.UTF8)
        {
        }
        public StringStreamWriter(Stream stringOutputStream, Encoding encoding)
        {
            _encoding = encoding;
            _theNull = _encoding.GetBytes("\0");
            _binaryWriter = new BinaryWriter(stringOutputStream, encoding, true);
        }

        /// <summary>
        /// Write out a dummy or empty string... specifying character buffer size. 0 means write out an empty
        /// marker
        /// </summary>
        /// <param name="characters"></param>
        public void Write(int characters = 0)
        {
            // Write out the sentinel
            _binaryWriter.Write((uint)0);

            // A placeholder of N characters holds N+1 nulls, and its size field counts them all.
            // For example, N=3 with UTF-8 gives size 4.
            if (characters > 0)
            {
                // Null terminated
                _binaryWriter.Write((characters + 1) * _theNull.Length);

                for (int i = 0; i < (characters + 1); i++)
                {
                    _binaryWriter.Write(_theNull);
                }
            }
            else
            {
                // We're done.
                _binaryWriter.Write((int)0);
            }
        }
        /// <summary>
        /// Write out a null-terminated string along with an id, and
        /// string length. The stream is left in a state to receive
        /// additional strings
        /// </summary>
        /// <param name="id">String index id</param>
        /// <param name="theString">The string we want</param>
        public void Write(StringIds id, string theString)
        {
            _binaryWriter.Write((uint)id);
            // Check for null string
            if (string.IsNullOrEmpty(theString))
            {
                // Null and empty strings are both written with size 0 and both read back as
                // string.Empty.
                _binaryWriter.Write((int)0);
            }
            else
            {
                byte[] str = _encoding.GetBytes(theString);
                // The stored length includes the null terminator, matching how the reader
                // subtracts it.
                var strLen = str.Length + _theNull.Length;
                _binaryWriter.Write(strLen);
                _binaryWriter.Write(str);
                _binaryWriter.Write(_theNull);
            }
        }
        /// <summary>
        /// Flush any refs in the stream
        /// </summary>
        public void Flush()
        {
            _binaryWriter.Flush();
        }
    }
}
