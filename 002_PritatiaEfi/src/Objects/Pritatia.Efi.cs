using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Pritatia.Efi.Objects
{
    /// <summary>
    /// A wrapper of an byte array that became, a castable, pritatia icf file
    /// </summary>
    public class IndividualConfigurationFile : PritatiaSystemObject
    {
        /// <summary>
        /// Group id (not necessarily oid)
        /// </summary>
        public Sdk.ParameterGroups Group { get; internal set; }
        /// <summary>
        /// Input/Output backing buffer
        /// </summary>
        public byte[] Memory { get; internal set; }

        /// <summary>
        /// Hide base ctor for this class only
        /// _NOT_ abstract!
        /// </summary>
        /// <param name="group"></param>
        internal IndividualConfigurationFile(Sdk.ParameterGroups group) : base((SystemObjectId)group)
        {
            Group = group;
            Memory = new byte[0];
        }

        /// <summary>
        /// Reads the entire contents of this object into our backing buffer
        /// </summary>
        /// <param name="input"></param>
        /// <exception cref="IOException"></exception>
        public override void Deserialize(Stream input)
        {
            // The whole remaining stream is taken as this object, so the input must hold only this
            // object's bytes and report a length that fits in an int.
            Memory = new byte[input.Length];
            // A single Read call may return fewer bytes than asked for, and a short read is
            // reported as an IOException rather than leaving a partly filled buffer.
            int icflength = input.Read(Memory, 0, (int)input.Length);
            if (icflength != input.Length)
            {
                throw new IOException($"Icf Deserialize could only source {icflength} bytes of {input.Length}");
            }
        }
        /// <summary>
        /// Writes the entire backing buffer to the output stream
        /// </summary>
        /// <param name="output"></param>
        public override void Serialize(Stream output)
        {
            if (Memory != null)
            {
                output.Write(Memory, 0, Memory.Length);
            }
        }

        public override string ToString()
        {
            return ("ICF:" + Group.ToString() + "[" + Memory.Length.ToString() + "]");
        }
        public override bool Equals(object? other)
        {
            IndividualConfigurationFile? actual = other as IndividualConfigurationFile;
            // The length check only avoids the element comparison when sizes differ; Group is not
            // compared, so two files with equal bytes from different groups are equal.
            if (actual != null && Memory.Length == actual.Memory.Length)
            {
                return (actual != null
                    && Memory.Length == actual.Memory.Length
                    && Memory.SequenceEqual(actual.Memory)
                    );
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Default array hashing goes by reference, so two equal objects with different buffers
            // can give different hash codes.
            return -140318722 + EqualityComparer<byte[]>.Default.GetHashCode(Memory);
        }
    }
    public class LegacyCalibrationFileHeader : PritatiaSystemObject
    {
        /// <summary>
        /// Constructs an LCF file header object with the id of the group in the file
        /// </summary>
        /// <param name="legacyFileMagic"></param>
        public LegacyCalibrationFileHeader(SystemObjectId legacyFileMagic) : base(legacyFileMagic) { }
    }

    /// <summary>
    /// Language, locale and utc offset settings
    /// </summary>
    public class Locale : PritatiaSystemObject
    {
        /// <summary>
        /// Backwards/Forwards compatability flag (should start at 0 and increment forever, you cannot change the version of an old object)
        /// </summary>
        public const byte BinaryFormatVersion = 0;

        public Locale() : base(SystemObjectId.LocaleOid) { }
        public override void Serialize(Stream output)
        {
            // Layout is 12 bytes: version, three padding bytes, two UInt16 ids, then an Int32
            // offset. For example, version 0 gives 00 00 00 00, then 4 bytes of ids, then 4 bytes
            // of offset.
            BinaryWriter bw = new BinaryWriter(output);
            bw.Write(BinaryFormatVersion);
            output.WriteByte(0);
            output.WriteByte(0);
            output.WriteByte(0);
            // LanguageId and LocaleId are written as UInt16, UtcOffsetSeconds as Int32.
            bw.Write((UInt16)LanguageId);
            bw.Write((UInt16)LocaleId);
            bw.Write(UtcOffsetSeconds);
        }
        /// <summary>
        /// Populate class properties from binary stream
        /// </summary>
        /// <param name="input">A _stream_ of the next LocaleOid object in a tuner packet bundle stream</param>
        /// <exception cref="PritatiaObjectDeserializationException"></exception>
        public override void Deserialize(Stream input)
        {
            IO.CoreTypeReader cr = new IO.CoreTypeReader(input, PlatformTarget.Host);
            byte binType = cr.ReadByte();
            // Older or equal versions are accepted; only a version newer than this build
            // understands is rejected.
            if (BinaryFormatVersion < binType)
            {
                throw new PritatiaObjectDeserializationException("Unsupported Version:" + binType.ToString() + "<" + BinaryFormatVersion.ToString());
            }
            // Skips the three padding bytes written after the version.
            cr.ReadByte();
            cr.ReadByte();
            cr.ReadByte();
            LanguageId = cr.ReadUInt16();
            LocaleId = cr.ReadUInt16();
            UtcOffsetSeconds = cr.ReadInt32();

        }

        public Int32 UtcOffsetSeconds { get; set; }
        public Int32 LanguageId { get; set; }
        public Int32 LocaleId { get; set; }

        public override string ToString()
        {
            return ("local:" + UtcOffsetSeconds);
        }
    }
    /// <summary>
    /// HSO Hander thread class
    /// Reads objects from the service stream on a background thread and hands
    /// every object of the requested type to the registered handler.
    /// </summary>
    /// <typeparam name="HSO"></typeparam>
    public class ObjectSink<HSO> where HSO : PritatiaSystemObject
    {
        /// <summary>
        /// Register to receive ecu messages
        /// </summary>
        public event ObjectHandler<HSO> PritatiaObjectRecieved;

        /// <summary>
        /// Sink/handler thread object
        /// </summary>
        private readonly Thread _readerThread;
        /// <summary>
        /// 
        /// </summary>
        private readonly Stream _messageStream;

        /// <summary>
        /// Prefix for every log message of this sink
        /// </summary>
        private readonly string _logDescription;
        /// <summary>
        /// Written by Stop on the caller's thread and read by the reader thread without
        /// synchronisation.
        /// </summary>
        bool _running = false;
        Logging.IPritatiaLogger _logger = null;
        /// <summary>
        /// ctor.
        /// </summary>
        /// <param name="input">ecu services output stream</param>
        /// <param name="logger">Optional logger</param>
        public ObjectSink(Stream input, Logging.IPritatiaLogger logger)
        {
            // Each sink owns its own thread, so Start can be called only once per instance.
            _readerThread = new Thread(SinkRun);
            _messageStream = input;
            // The id is read before the thread starts, so the log prefix names the managed thread
            // object rather than the calling thread.
            _logDescription = (_readerThread.ManagedThreadId.ToString() + "<" + typeof(HSO) + ">:");
            _logger = Logging.DebugLogger.SafeLogger(logger);
        }
        /// <summary>
        /// 
        /// </summary>
        public void Start()
        {
            _running = true;
            _readerThread.Start(this);
        }
        /// <summary>
        /// 
        /// </summary>
        public void Stop()
        {
            _running = false;
            // Closing the stream is what unblocks a ReadNext that is waiting for data; the flag
            // alone cannot end a blocked read.
            _messageStream.Close();
        }
        /// <summary>
        /// Log() wrappe
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        private void Log(Logging.PritatiaLogLevels level, string message)
        {
            _logger.Log(level, _logDescription + message);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="timeoutMs"></param>
        public void Join(int timeoutMs = 500)
        {
            // A thread that never started, or has already ended, is skipped without a warning.
            if (_readerThread.IsAlive && !_readerThread.Join(timeoutMs))
            {
                _logger.Warning("ObjSnk join fail:" + timeoutMs.ToString());
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void Run()
        {
            IO.PritatiaObjectReader hor = new IO.PritatiaObjectReader(_messageStream, PlatformTarget.Host, null);
            PritatiaSystemObject obj = null;
            while (_running)
            {
                obj = hor.ReadNext(false);
                // Rechecked after the blocking read so that an object or error produced by closing
                // the stream during Stop is not logged or delivered.
                if (_running == false)
                    break;
                // A null or InvalidOid result is only logged and the loop keeps reading; the loop
                // ends only through Stop.
                if ((obj == null) || (obj.Type == SystemObjectId.InvalidOid))
                {
                    Log(Logging.PritatiaLogLevels.Warning, "Did NOT recieve an HSO object.");
                }
                else
                {
                    if (typeof(HSO).IsAssignableFrom(obj?.GetType()))
                    {
                        if (PritatiaObjectRecieved != null)
                        {
                            // A throwing handler is logged so that one bad subscriber cannot end
                            // the reader thread.
                            try
                            {
                                PritatiaObjectRecieved.Invoke((HSO)obj);
                            }
                            catch (Exception ex)
                            {
                                Log(Logging.PritatiaLogLevels.Error, "Handler:" + ex.Message);
                            }
                        }
                        else
                        {
                            Log(Logging.PritatiaLogLevels.Warning, "Received HSO:" + obj.ToString() + " and no handler");
                        }
                    }
                    else
                    {
                        Log(Logging.PritatiaLogLevels.Warning, "Received HSO:" + obj.ToString() + " but not " + typeof(HSO).ToString());
                    }
                }
            }
        }
        private static void SinkRun(Object parmeter)
        {
            // Thread.Start passes the sink as an object; any other argument makes the thread exit
            // at once.
            ObjectSink<HSO> sink = parmeter as ObjectSink<HSO>;
            sink?.Run();
        }
    }
    /// <summary>
    /// Compound of string table object that acts as a comment container
    /// </summary>
    public class ParameterAnnotations : StringTable
    {
        public ParameterAnnotations() : base(StringTableTypes.PritatiaComments) { }
    }
    /// <summary>
    /// Parcel object container (carries no payload of its own)
    /// </summary>
    public class Parcel : PritatiaSystemObject
    {
        internal Parcel() : base(SystemObjectId.ObjectParcel)
        {
        }
        public override void Deserialize(Stream input)
        {
        }
        public override void Serialize(Stream output)
        {
        }
    }

    /// <summary>
    /// Table of id/string pairs, filled from or mapped onto properties marked with the `PritatiaString` attribute
    /// </summary>
    public class StringTable : PritatiaSystemObject
    {
        public const byte BinaryFormatVersion = 1;

        private List<UInt32> _stringIds;
        private List<string> _stringTable;

        internal StringTableFlags _flags;
        internal StringTableTypes _tabletype;
        internal StringEncoding _encoding;
        PritatiaSystemObject _context;
        public StringTableTypes TableType { get { return _tabletype; } }
        internal StringTable() : this(StringTableTypes.PritatiaInvalid) { }
        public StringTable(StringTableTypes type, object obj) : this(type)
        {
            AddStrings(obj);
        }
        public StringTable(StringTableTypes type) : this(StringEncoding.UTF8, type) { }

        internal StringTable(StringEncoding encoding, StringTableTypes type) : base(SystemObjectId.StringTableOid)
        {
            _encoding = encoding;
            _tabletype = type;
            _stringIds = new List<UInt32>();
            _stringTable = new List<string>();
            _flags = StringTableFlags.None;
        }

        public void AddStrings(object obj)
        {
            bool has_attr = false;
            // Only PritatiaStrings tables can be filled from attributed properties.
            if (_tabletype != StringTableTypes.PritatiaStrings)
            {
                throw new Exception("TODO: invalid table type - create PritatiaStrings table");
            }
            if (_flags.HasFlag(StringTableFlags.AttibuteContext))
            {
                PritatiaSystemObject? attrHso = obj as PritatiaSystemObject;
                if (attrHso != null)
                {
                    // Once a table is bound to an object, only the same object may refill it, and
                    // that clears the old pairs first; any other object throws.
                    if (obj.Equals(_context))
                    {
                        //drop all existing ids/strings from the existing context
                        _stringIds.Clear();
                        _stringTable.Clear();
                    }
                    else
                    {
                        throw new Exception("This table is already associated with:" + _context?.ToString() + " invalid:" + attrHso?.ToString());
                    }
                    _context = attrHso;
                }

            }
            foreach (var m in obj.GetType().GetProperties())
            {
                // Only the first PritatiaString attribute of a property gives its id.
                var props = (PritatiaString[])m.GetCustomAttributes(typeof(PritatiaString), true);
                if (props != null && props.Length > 0)
                {
                    var str = (string)m.GetValue(obj);
                    // Null or empty strings are skipped, so MapStrings later leaves those
                    // properties unchanged.
                    if (str != null && str.Length > 0)
                    {
                        has_attr = true;
                        _stringIds.Add(props[0].Id);
                        _stringTable.Add(m.GetValue(obj).ToString());
                    }
                }
            }
            if (has_attr == true)
            {
                // The context flag is set only when at least one string was added, so a table fed
                // only empty values stays unbound.
                _flags |= StringTableFlags.AttibuteContext;
                _context = obj as PritatiaSystemObject;
            }
        }
        public void MapStrings(object obj)
        {
            foreach (var m in obj.GetType().GetProperties())
            {
                var props = (PritatiaString[])m.GetCustomAttributes(typeof(PritatiaString), true);
                if (props != null && props.Length > 0)
                {
                    // If an id appears more than once, the first stored value wins.
                    var idx = _stringIds.IndexOf(props[0].Id);
                    if (idx != -1)
                    {
                        m.SetValue(obj, _stringTable[idx]);
                    }
                }
            }
        }
        public override void Deserialize(Stream input)
        {
            BinaryReader br = new BinaryReader(input);

            //(subformat layout) - this is forwards/backwards compat & can change independently of the packet id (and it must)
            byte binformat = br.ReadByte();
            // Formats older than or equal to BinaryFormatVersion are read; newer ones are
            // rejected.
            if (binformat > BinaryFormatVersion)
            {
                //this means: we have deprecated or changed the protocol layout used by this object type
                throw new MalformedPritatiaObjectException(Sdk.Errors.StrUnsupportedBinaryFormat, "Unsupported Version:" + binformat.ToString() + "<" + BinaryFormatVersion.ToString());
            }
            byte ttype = br.ReadByte();
            _tabletype = ttype.ToTableType();
            if (_tabletype == StringTableTypes.PritatiaInvalid)
            {
                throw new MalformedPritatiaObjectException(Sdk.Errors.StrInvalidArg, "Invalid table type:" + ttype.ToString());
            }

            //reserved
            br.ReadByte();
            _encoding = (StringEncoding)br.ReadByte();
            if (_encoding != StringEncoding.UTF8)
            {
                //we will define support for utf16 as needed
                throw new MalformedPritatiaObjectException(Sdk.Errors.StrUnsupportedEncoding, "Only support UTF8:" + _encoding.ToString());
            }
            UInt32 _flg = br.ReadUInt32();
            {
                // TryParse on the number always succeeds; combined bit values that are not a
                // single defined member are rejected.
                if ((Enum.TryParse(_flg.ToString(), out _flags)) && (Enum.IsDefined(typeof(StringTableFlags), _flags) == false))
                {
                    throw new MalformedPritatiaObjectException(Sdk.Errors.StrFunctionNotSupported, "Flags not understood:" + _flg.ToString());
                }
            }
            Encoding strEnc = Encoding.UTF8;
            IO.StringStreamReader strReader = new IO.StringStreamReader(input, strEnc);
            strReader.NextString += Reader_NextString;
            // The loop body is empty on purpose: each ReadNext raises NextString, which appends
            // one pair, until it returns false.
            do
            {

            } while (strReader.ReadNext() == true);
        }

        private void Reader_NextString(StringIds strId, string theString)
        {
            AddString((uint)strId, theString);
        }

        public override void Serialize(Stream output)
        {
            BinaryWriter bw = new BinaryWriter(output);
            bw.Write(BinaryFormatVersion);
            bw.Write((byte)_tabletype);
            // Reserved byte; Deserialize reads and ignores it.
            bw.Write((byte)1);
            bw.Write((byte)_encoding);
            bw.Write((uint)_flags);
            Encoding utf8 = Encoding.UTF8;
            // Each string carries a trailing NUL, and that NUL is counted in its length. For
            // example, "abc" gives id, length 4, 61 62 63 00.
            var padding = utf8.GetBytes("\0");
            for (var i = 0; i < _stringIds.Count; i++)
            {
                bw.Write(_stringIds[i]);
                var str = utf8.GetBytes(_stringTable[i]);
                UInt32 s_len = (UInt32)(str.Length + padding.Length);
                bw.Write(s_len);
                bw.Write(str);
                bw.Write(padding);
            }
            // A zero id followed by a zero length marks the end of the table.
            bw.Write((UInt32)0);//terminator
            bw.Write((Int32)0);//terminator
        }
        public override string ToString()
        {
            string output = "StringTable:\n";
            for (int i = 0; i < _stringIds.Count; i++)
            {
                output += "\t[" + _stringIds[i].ToString() + "][" + _stringTable[i] + "]\n";
            }
            return output;
        }

        public void AddString(uint id, string value)
        {
            // Duplicate ids are kept, not replaced.
            _stringIds.Add(id);
            _stringTable.Add(value);
        }
    }
    public class SystemObjectContainerHeader
    {
        public const int SystemObjectContainerHeaderSize = 12;

        public SystemObjectContainerHeader()
        {

        }

    }

}
