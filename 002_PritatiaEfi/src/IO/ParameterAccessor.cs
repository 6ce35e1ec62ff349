/*
 * Maps calibration parameter ids to byte offsets in per-region streams and reads or writes typed
 * values there. The constructor builds one IndividualStreamDescriptor for each region listed in
 * the TranslationTable. Each access looks up the parameter's TranslationRecord, picks the
 * descriptor of its Group, and computes and bounds-checks the address with VerifyAndLocate. It
 * then seeks and reads or writes while holding that descriptor's Lock. Successful writes set
 * BetweenCommits and raise ParameterChanged, Commit commits every descriptor and clears the flag,
 * and Dispose releases the descriptors and, if it is disposable, the stream provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pritatia.Efi.HTL;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// Reads and writes calibration parameters in the streams of each parameter region
    /// </summary>
    public partial class ParameterAccessor : IParameterAccessor, INotifyParameterChanged, IDisposable
    {
        /// <summary>
        /// One stream descriptor per parameter region
        /// </summary>
        internal Dictionary<ParameterGroups, IndividualStreamDescriptor> _icfAccessDescriptors;

        /// <summary>
        /// Guards BlockWriteBuffer across segmented table writes; it is taken before the descriptor
        /// lock that BufferedWrite acquires, so the lock order is buffer first, then region.
        /// </summary>
        object _blockWriteBufferLock;

        /// <summary>
        /// Scratch buffer for encoding table segments, created lazily by BlockWriteBuffer and
        /// reused by every segmented WriteTable call.
        /// </summary>
        byte[] _blockWriteBuffer;

        /// <summary>
        /// Raised when a parameter was written
        /// </summary>
        public event ParameterChangedHandler ParameterChanged;

        /// <summary>
        /// True when parameters were written since the last commit
        /// </summary>
        public bool BetweenCommits { get; protected set; }

        /// <summary>
        /// Builds the event arguments for a single write and raises ParameterChanged;
        /// BetweenCommits is set before the event, so handlers already see it as true.
        /// </summary>
        void RaiseParameterChanged(TranslationRecord tr, object newValue, object oldValue, string viewKey, int row, int col)
        {
            BetweenCommits = true;
            BaseParameterChangedArguments args;
            // Rows + Columns equals 2 only for a 1 x 1 scalar; a 1 x 2 record gives 3 and so is
            // reported as an array cell carrying its row and column.
            if (tr.Rows + tr.Columns > 2)
            {
                args = new ArrayCellChangedArguments(tr, newValue, oldValue, viewKey, row, col);
            }
            else
            {
                args = new ParameterChangedArguments(tr, newValue, oldValue, viewKey);
            }
            ParameterChanged?.Invoke(args);
        }

        /// <summary>
        /// Source of the TranslationRecord (type, group, location and shape) for each parameter id,
        /// and of the region list used to build the descriptors.
        /// </summary>
        public TranslationTable HTT { get; }

        /// <summary>
        /// Supplies the region streams; it is handed to every descriptor and set to null by
        /// Dispose.
        /// </summary>
        public ICalibrationStreamProvider StreamProvider { get; private set; }

        /// <summary>
        /// Initializes a new ParameterAccessor
        /// </summary>
        public ParameterAccessor(ICalibrationStreamProvider streamProvider, TranslationTable htt, PlatformTarget targetEndianess = PlatformTarget.Module)
        {
            _blockWriteBufferLock = new object();
            HTT = htt;
            StreamProvider = streamProvider;
            // Capacity matches the region count; a region listed twice in Regions makes
            // Dictionary.Add throw ArgumentException, and construction fails.
            _icfAccessDescriptors = new Dictionary<ParameterGroups, IndividualStreamDescriptor>(HTT.Regions.Length);
            foreach (ParameterGroups region in htt.Regions)
            {
                // Each descriptor receives the endianness argument directly; TargetEndianess is
                // only assigned after this loop.
                _icfAccessDescriptors.Add(region, new IndividualStreamDescriptor(region, StreamProvider, targetEndianess));
            }
            TargetEndianess = targetEndianess;
        }

        /// <summary>
        /// Byte order used to encode values into the block buffer in segmented WriteTable; it is
        /// the same value passed to every descriptor.
        /// </summary>
        public PlatformTarget TargetEndianess { get; }

        /// <summary>
        /// Commits all region streams
        /// </summary>
        public void Commit()
        {
            // Descriptors are committed in dictionary order; if one throws, the remaining ones are
            // not committed and BetweenCommits stays true.
            foreach (var descriptor in _icfAccessDescriptors.Values)
            {
                descriptor.Commit();
            }
            BetweenCommits = false;
        }

        /// <summary>
        /// Converts a (row, col) cell to an absolute stream address: Location plus r * Columns *
        /// elementSize + c * elementSize, where elementSize comes from the record's core type.
        /// Example: Location 100, Columns 4 and element size 4 put cell (1, 2) at 100 + 16 + 8 =
        /// 124, with linear index 6, which is accepted when Elements is at least 7.
        /// </summary>
        long VerifyAndLocate(TranslationRecord parameterInfo, int row, int col)
        {
            long elementSize = PritatiaBitConverter.SizeOf(parameterInfo.Type);
            long r = row;
            long c = col;
            // For array records, a row greater than the column is swapped with it, so (2, 1) and
            // (1, 2) resolve to the same address; non-array records use the indices as given.
            if (parameterInfo.IsArray && row > col)
            {
                r = col;
                c = row;
            }
            long address = parameterInfo.Location + r * parameterInfo.Columns * elementSize + c * elementSize;
            // The bound is checked on the linear index r * Columns + c against Elements, after the
            // address has been computed; a throw here means nothing is read or written.
            if (r * parameterInfo.Columns + c + 1L > parameterInfo.Elements)
            {
                throw new PritatiaSystemException(Errors.SysInvalidData, $"Out of bounds: req:[{r}][{c}] htl:{parameterInfo}");
            }
            return address;
        }

        /// <summary>
        /// Adds a type guard: the CLR type of the value being written must be exactly the CTS type
        /// mapped from the record's core type, otherwise a mismatch is thrown before any stream
        /// access.
        /// </summary>
        long VerifyAndLocate(TranslationRecord parameterInfo, Type type, int row, int col)
        {
            if (PritatiaBitConverter.ToCTSType(parameterInfo.Type) != type)
            {
                throw new PritatiaSystemException(Errors.SysInvalidData, $"Type Mismatch: req:{type} htl:{parameterInfo}");
            }
            return VerifyAndLocate(parameterInfo, row, col);
        }

        /// <summary>
        /// Assigns Position only when it differs from addr, leaving a stream that is already at the
        /// target untouched.
        /// </summary>
        void GoTo(Stream baseStream, long addr)
        {
            if (baseStream.Position != addr)
            {
                baseStream.Position = addr;
            }
        }

        /// <summary>
        /// Writes a float cell. The record's CTS type must be float; when the stored core type is
        /// not Float, the value is first converted with ToPritatiaFp and written through the
        /// type-aware Write(sz, record.Type) overload. The event reports the caller's value, not
        /// the converted one.
        /// </summary>
        public void Write(uint parameterId, float value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            // Indexing throws KeyNotFoundException if the record's Group is not one of the regions
            // given at construction.
            var descriptor = _icfAccessDescriptors[record.Group];
            // The address and type are checked before the lock, so an out-of-range cell or a wrong
            // type throws without touching the stream.
            var address = VerifyAndLocate(record, value.GetType(), row, col);
            // A stream exception is held here and rethrown after the lock is released; a failed
            // write skips RaiseParameterChanged and leaves BetweenCommits unchanged.
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Writer.BaseStream, address);
                    var sz = value;
                    if (record.Type != CoreTypes.Float)
                    {
                        sz = PritatiaBitConverter.ToPritatiaFp(value, record.Type);
                    }
                    descriptor.Writer.Write(sz, record.Type);
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            RaiseParameterChanged(record, value, oldValue, viewKey, row, col);
        }

        public void Write(uint parameterId, object value, object oldValue = null, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, value.GetType(), row, col);
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Writer.BaseStream, address);
                    lastException = new Exception("TODO: Find best way to convert and write this!");
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            throw lastException;
        }

        /// <summary>
        /// Writes a bool as 1 or 0. Unlike the other overloads, it does not compare CLR types; it
        /// accepts only U32, Boolean32 or Boolean8 records, and that check runs after the bounds
        /// check. The 32-bit kinds receive a four-byte uint, and Boolean8 receives a single byte.
        /// </summary>
        public void Write(uint parameterId, bool value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, row, col);
            if (record.Type != CoreTypes.U32 && record.Type != CoreTypes.Boolean32 && record.Type != CoreTypes.Boolean8)
            {
                throw new PritatiaSystemException(Errors.SysInvalidData, $"Bool Type Mismatch: {record.Type}");
            }
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    descriptor.Writer.BaseStream.Position = address;
                    if (record.Type == CoreTypes.Boolean32 || record.Type == CoreTypes.U32)
                    {
                        ((BinaryWriter)descriptor.Writer).Write((uint)(value ? 1 : 0));
                    }
                    else
                    {
                        ((BinaryWriter)descriptor.Writer).Write((byte)(value ? 1 : 0));
                    }
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            RaiseParameterChanged(record, value, oldValue, viewKey, row, col);
        }

        /// <summary>
        /// The byte, uint, ushort and ulong writes share one shape: an exact CTS type match, a
        /// seek, a typed write, then the change event. Casting the descriptor's writer to
        /// BinaryWriter makes the compiler choose BinaryWriter's overload for the value's type.
        /// </summary>
        public void Write(uint parameterId, byte value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, value.GetType(), row, col);
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Writer.BaseStream, address);
                    ((BinaryWriter)descriptor.Writer).Write(value);
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            RaiseParameterChanged(record, value, oldValue, viewKey, row, col);
        }

        /// <summary>
        /// Same sequence as the byte overload, for a uint cell; it assigns Position directly
        /// instead of calling GoTo.
        /// </summary>
        public void Write(uint parameterId, uint value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, value.GetType(), row, col);
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    descriptor.Writer.BaseStream.Position = address;
                    ((BinaryWriter)descriptor.Writer).Write(value);
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            RaiseParameterChanged(record, value, oldValue, viewKey, row, col);
        }

        /// <summary>
        /// Same sequence as the byte overload, for a ushort cell, with Position assigned directly.
        /// </summary>
        public void Write(uint parameterId, ushort value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, value.GetType(), row, col);
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    descriptor.Writer.BaseStream.Position = address;
                    ((BinaryWriter)descriptor.Writer).Write(value);
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            RaiseParameterChanged(record, value, oldValue, viewKey, row, col);
        }

        /// <summary>
        /// Same sequence as the byte overload, for a ulong cell, with Position assigned directly.
        /// </summary>
        public void Write(uint parameterId, ulong value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, value.GetType(), row, col);
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    descriptor.Writer.BaseStream.Position = address;
                    ((BinaryWriter)descriptor.Writer).Write(value);
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            RaiseParameterChanged(record, value, oldValue, viewKey, row, col);
        }

        /// <summary>
        /// Writes an enumeration value using the storage size of the parameter
        /// </summary>
        public void WritePritatiaEnum(uint parameterId, long value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            // The storage width of the record's core type picks the unsigned overload, and that
            // overload then requires the record's CTS type to match it exactly.
            var record = HTT.Translation(parameterId);
            int size = PritatiaBitConverter.SizeOf(record.Type);
            switch (size)
            {
                case 1:
                    // Convert.ToByte, like the other Convert calls below, turns a null oldValue
                    // into 0, so the event then reports 0 rather than null.
                    Write(parameterId, (byte)value, Convert.ToByte(oldValue), viewKey, row, col);
                    return;
                case 2:
                    Write(parameterId, (ushort)value, Convert.ToUInt16(oldValue), viewKey, row, col);
                    return;
                case 4:
                    Write(parameterId, (uint)value, Convert.ToUInt32(oldValue), viewKey, row, col);
                    return;
                case 8:
                    Write(parameterId, (ulong)value, Convert.ToUInt64(oldValue), viewKey, row, col);
                    return;
            }
            // Widths other than 1, 2, 4 or 8 bytes have no matching overload and are rejected.
            throw new ArgumentException($"Invalid size {size} for {parameterId} of type {record.Type}");
        }

        /// <summary>
        /// Writes a single table cell
        /// </summary>
        public void WriteTable(ArrayCellChangedArguments args)
        {
            // Writes one cell from prepared arguments, using the record, row and column they
            // carry. There is no type check; the unboxing cast throws InvalidCastException if
            // NewValue is not a boxed float, and that exception is rethrown after the lock.
            var descriptor = _icfAccessDescriptors[args.Record.Group];
            var address = VerifyAndLocate(args.Record, args.Row, args.Column);
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Writer.BaseStream, address);
                    ((BinaryWriter)descriptor.Writer).Write((float)args.NewValue);
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            // The caller's args object is raised as it is, rather than rebuilt through
            // RaiseParameterChanged.
            BetweenCommits = true;
            ParameterChanged?.Invoke(args);
        }

        /// <summary>
        /// Writes table segments as blocks
        /// </summary>
        public void WriteTable(TableChangedArguments<float> segmentArgs)
        {
            // Each segment's values are encoded into the shared BlockWriteBuffer in the target
            // byte order, then copied into the region stream starting at the segment's cell. The
            // buffer lock covers the whole loop.
            var descriptor = _icfAccessDescriptors[segmentArgs.Record.Group];
            lock (_blockWriteBufferLock)
            {
                foreach (var segment in segmentArgs.Segments)
                {
                    // A fresh writer per segment starts at offset 0 of the buffer, so its final
                    // Position is the number of encoded bytes. A MemoryStream over a fixed array
                    // cannot grow, so a segment whose values need more than the 1024 bytes throws.
                    var blockWriter = new EndianessWriter(new MemoryStream(BlockWriteBuffer), TargetEndianess);
                    foreach (float value in segment.CurrentValues)
                    {
                        ((BinaryWriter)blockWriter).Write(value);
                    }
                    // The encoded values are placed contiguously from the address of the segment's
                    // first cell.
                    var address = VerifyAndLocate(segmentArgs.Record, segment.Row, segment.Column);
                    BufferedWrite(descriptor, address, BlockWriteBuffer, 0, (int)blockWriter.BaseStream.Position);
                }
            }
            // One event covers all segments; if any segment throws, the earlier segments stay
            // written and no event is raised.
            BetweenCommits = true;
            ParameterChanged?.Invoke(segmentArgs);
        }

        /// <summary>
        /// Resolves the record from the id and wraps the segments in TableChangedArguments for the
        /// block writer.
        /// </summary>
        public void WriteTable(uint parameterId, IEnumerable<TableSegment<float>> segments, string viewKey)
        {
            var record = HTT.Translation(parameterId);
            WriteTable(new TableChangedArguments<float>(record, segments, viewKey));
        }

        /// <summary>
        /// Allocates a 1024-byte buffer on first use; every access in this class happens under
        /// _blockWriteBufferLock.
        /// </summary>
        byte[] BlockWriteBuffer
        {
            get
            {
                if (_blockWriteBuffer == null)
                {
                    _blockWriteBuffer = new byte[1024];
                }
                return _blockWriteBuffer;
            }
        }

        /// <summary>
        /// Copies count bytes of buffer, from index on, to address in the descriptor's stream under
        /// its lock, and rethrows any stream error after the lock is released.
        /// </summary>
        void BufferedWrite(IndividualStreamDescriptor state, long address, byte[] buffer, int index, int count)
        {
            Exception lastException = null;
            lock (state.Lock)
            {
                try
                {
                    state.Writer.BaseStream.Position = address;
                    state.Writer.Write(buffer, index, count);
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
        }

        /// <summary>
        /// This and the following Parameters overloads cast the enum to its uint id and forward to
        /// the matching uint overload unchanged.
        /// </summary>
        public void Write(Parameters parameterId, float value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            Write((uint)parameterId, value, oldValue, viewKey, row, col);
        }

        public void WriteTable(Parameters parameterId, IEnumerable<TableSegment<float>> segments, string viewKey)
        {
            WriteTable((uint)parameterId, segments, viewKey);
        }

        public void Write(Parameters parameterId, object value, object oldValue = null, int row = 0, int col = 0)
        {
            Write((uint)parameterId, value, oldValue, row, col);
        }

        public void Write(Parameters parameterId, bool value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            Write((uint)parameterId, value, oldValue, viewKey, row, col);
        }

        public void Write(Parameters parameterId, byte value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            Write((uint)parameterId, value, oldValue, viewKey, row, col);
        }

        public void Write(Parameters parameterId, uint value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            Write((uint)parameterId, value, oldValue, viewKey, row, col);
        }

        public void Write(Parameters parameterId, ushort value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            Write((uint)parameterId, value, oldValue, viewKey, row, col);
        }

        public void Write(Parameters parameterId, ulong value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            Write((uint)parameterId, value, oldValue, viewKey, row, col);
        }

        public void WritePritatiaEnum(Parameters parameterId, long value, object oldValue = null, string viewKey = null, int row = 0, int col = 0)
        {
            WritePritatiaEnum((uint)parameterId, value, oldValue, viewKey, row, col);
        }

        /// <summary>
        /// Reads the raw storage of a parameter
        /// </summary>
        public byte[] ReadBuffer(uint parameterId)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            // Cell (0, 0) gives the parameter's base Location; StorageSize bytes are then copied
            // from there with no byte reordering or type conversion.
            var address = VerifyAndLocate(record, 0, 0);
            var data = new byte[record.StorageSize];
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Reader.BaseStream, address);
                    descriptor.Reader.Read(data, 0, record.StorageSize);
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            return data;
        }

        /// <summary>
        /// Reads one cell as a boxed CLR value. StorageSize bytes are fetched at the cell address,
        /// reversed when the reader's source platform is Module, and passed to ToCTS for the
        /// record's core type. No caller type is checked, so the result's type follows the record.
        /// </summary>
        public object Read(uint parameterId, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, row, col);
            object result = null;
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Reader.BaseStream, address);
                    var data = descriptor.Reader.ReadBytes(record.StorageSize);
                    if (descriptor.Reader.SourcePlatform == PlatformTarget.Module)
                    {
                        Array.Reverse(data);
                    }
                    result = PritatiaBitConverter.ToCTS(data, record.Type, 0);
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            return result;
        }

        /// <summary>
        /// The typed readers only bounds-check the cell and never compare the record's type, so
        /// they interpret whatever bytes sit at the address; their zero initial values are never
        /// returned on failure, because the exception is rethrown.
        /// </summary>
        public byte ReadPritatiaByte(uint parameterId, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, row, col);
            byte result = 0;
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Reader.BaseStream, address);
                    result = descriptor.Reader.ReadByte();
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            return result;
        }

        public uint ReadPritatiaU32(uint parameterId, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, row, col);
            uint result = 0u;
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Reader.BaseStream, address);
                    result = descriptor.Reader.ReadUInt32();
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            return result;
        }

        public ulong ReadPritatiaU64(uint parameterId, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, row, col);
            ulong result = 0ul;
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Reader.BaseStream, address);
                    result = descriptor.Reader.ReadUInt64();
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            return result;
        }

        public ushort ReadPritatiaU16(uint parameterId, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, row, col);
            ushort result = 0;
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Reader.BaseStream, address);
                    result = descriptor.Reader.ReadUInt16();
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            return result;
        }

        public float ReadPritatiaFloat(uint parameterId, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, row, col);
            float result = 0f;
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Reader.BaseStream, address);
                    result = descriptor.Reader.ReadSingle();
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            return result;
        }

        /// <summary>
        /// Bools are read only as scalars: any row + col above 0 is rejected before the record is
        /// looked up.
        /// </summary>
        public bool ReadPritatiaBool(uint parameterId, int row = 0, int col = 0)
        {
            if (row + col > 0)
            {
                throw new Exception("Don't support bool array right now");
            }
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, row, col);
            bool result = false;
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Reader.BaseStream, address);
                    // The width matches the write path: four bytes for U32 and Boolean32, one byte
                    // otherwise, and any non-zero value reads as true.
                    if (record.Type == CoreTypes.Boolean32 || record.Type == CoreTypes.U32)
                    {
                        result = descriptor.Reader.ReadUInt32() != 0u;
                    }
                    else
                    {
                        // Reads one byte straight from the base stream rather than through the
                        // reader.
                        result = descriptor.Reader.BaseStream.ReadByte() != 0;
                    }
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            return result;
        }

        /// <summary>
        /// Reads an enumeration value using the storage size of the parameter
        /// </summary>
        public long ReadPritatiaEnum(uint parameterId, int row = 0, int col = 0)
        {
            // Chooses the reader by the storage width of the record's core type and widens the
            // result to long; an 8-byte value goes through ReadPritatiaS64.
            var record = HTT.Translation(parameterId);
            int size = PritatiaBitConverter.SizeOf(record.Type);
            switch (size)
            {
                case 1:
                    return ReadPritatiaByte(parameterId, row, col);
                case 2:
                    return ReadPritatiaU16(parameterId, row, col);
                case 4:
                    return ReadPritatiaU32(parameterId, row, col);
                case 8:
                    return ReadPritatiaS64(parameterId, row, col);
            }
            throw new ArgumentException($"Invalid size {size} for {parameterId} of type {record.Type}");
        }

        /// <summary>
        /// Like Read, but the bytes, possibly reversed, are decoded by FromPritatiaFp for the
        /// record's core type into a float.
        /// </summary>
        public float ReadPritatiaFixedPoint(uint parameterId, int row = 0, int col = 0)
        {
            var record = HTT.Translation(parameterId);
            var descriptor = _icfAccessDescriptors[record.Group];
            var address = VerifyAndLocate(record, row, col);
            // float.MinValue is only the initial value; a failed read throws instead of returning
            // it.
            float result = float.MinValue;
            Exception lastException = null;
            lock (descriptor.Lock)
            {
                try
                {
                    GoTo(descriptor.Reader.BaseStream, address);
                    var data = descriptor.Reader.ReadBytes(record.StorageSize);
                    if (descriptor.Reader.SourcePlatform == PlatformTarget.Module)
                    {
                        Array.Reverse(data);
                    }
                    result = PritatiaBitConverter.FromPritatiaFp(data, record.Type);
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            return result;
        }

        /// <summary>
        /// The Parameters overloads of the readers cast the enum to its uint id and forward to the
        /// uint versions.
        /// </summary>
        public byte[] ReadBuffer(Parameters parameterId)
        {
            return ReadBuffer((uint)parameterId);
        }

        public object Read(Parameters parameterId, int row = 0, int col = 0)
        {
            return Read((uint)parameterId, row, col);
        }

        public byte ReadPritatiaByte(Parameters parameterId, int row = 0, int col = 0)
        {
            return ReadPritatiaByte((uint)parameterId, row, col);
        }

        public uint ReadPritatiaU32(Parameters parameterId, int row = 0, int col = 0)
        {
            return ReadPritatiaU32((uint)parameterId, row, col);
        }

        public ulong ReadPritatiaU64(Parameters parameterId, int row = 0, int col = 0)
        {
            return ReadPritatiaU64((uint)parameterId, row, col);
        }

        public ushort ReadPritatiaU16(Parameters parameterId, int row = 0, int col = 0)
        {
            return ReadPritatiaU16((uint)parameterId, row, col);
        }

        public float ReadPritatiaFloat(Parameters parameterId, int row = 0, int col = 0)
        {
            return ReadPritatiaFloat((uint)parameterId, row, col);
        }

        public bool ReadPritatiaBool(Parameters parameterId, int row = 0, int col = 0)
        {
            return ReadPritatiaBool((uint)parameterId, row, col);
        }

        public long ReadPritatiaS64(Parameters parameterId, int row = 0, int col = 0)
        {
            return ReadPritatiaS64((uint)parameterId, row, col);
        }

        public long ReadPritatiaEnum(Parameters parameterId, int row = 0, int col = 0)
        {
            return ReadPritatiaEnum((uint)parameterId, row, col);
        }

        public float ReadPritatiaFixedPoint(Parameters parameterId, int row = 0, int col = 0)
        {
            return ReadPritatiaFixedPoint((uint)parameterId, row, col);
        }

        /// <summary>
        /// Release system resources.
        /// </summary>
        public void Dispose()
        {
            // The null check makes a second Dispose skip the descriptors; after the first call,
            // any read or write fails with NullReferenceException, because the dictionary is gone.
            if (_icfAccessDescriptors != null)
            {
                foreach (var descriptor in _icfAccessDescriptors.Values)
                {
                    descriptor.Dispose();
                }
                _icfAccessDescriptors.Clear();
                _icfAccessDescriptors = null;
            }
            (StreamProvider as IDisposable)?.Dispose();
            // The provider is disposed only if it implements IDisposable, and is then dropped.
            StreamProvider = null;
        }
    }
}
