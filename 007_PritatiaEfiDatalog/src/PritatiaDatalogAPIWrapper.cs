/*
 * Gives managed code one entry point to the native datalog library. Each method checks
 * Environment.Is64BitProcess and forwards its arguments unchanged to the 64-bit bindings in
 * PritatiaDatalogAPI or the 32-bit ones in PritatiaDatalogAPI32, returning the native result as
 * is. Handles flow in a chain: Open yields a log handle, GetRecord and AddRecordType take it and
 * yield record handles, and GetChannel and AddChannel take those and yield channel handles for the
 * channel calls. Nothing is checked or translated here, so callers such as Datalog test for zero
 * handles and non-zero codes themselves.
 */
using System;

using CoreTypes = Pritatia.Efi.Sdk.CoreTypes;

namespace Pritatia.Efi.Datalog
{
    public static class PritatiaDatalogAPIWrapper
    {
        /// <summary>
        /// Reads the library's version; the three values fill Version's first three parts in the
        /// order build, fix, deletion.
        /// </summary>
        public static Version ApiVersion 
        {
            get
            {
                // get the ver..
                byte build = 0;
                byte fix =   0;
                ushort deletion = 0;
                if(Environment.Is64BitProcess)
                {
                    PritatiaDatalogAPI.GetApiVersion(ref build, ref fix, ref deletion);
                }
                else
                {
                    PritatiaDatalogAPI32.GetApiVersion(ref build, ref fix, ref deletion);
                }
                return new Version(build, fix, deletion);
            }
        }
        /// <summary>
        /// Returns the library's last error code; Datalog reads it right after Open returns a zero
        /// handle.
        /// </summary>
        public static uint LastError()
        {
            if(Environment.Is64BitProcess)
            {
                return PritatiaDatalogAPI.LastError();
            }
            else
            {
                return PritatiaDatalogAPI32.LastError();
            }
        }
        /// <summary>
        /// Returns a log handle, or 0 when the open fails, as Datalog checks. The flags choose
        /// Encoding for a new log or Annotating for an existing one.
        /// </summary>
        public static nint Open(string path, DatalogOpenFlags flags)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.Open(path, flags));
            }
            else
            {
                return(PritatiaDatalogAPI32.Open(path, flags));
            }
        }
        /// <summary>
        /// Fills major, minor and build through the ref parameters; Datalog ignores the returned
        /// value and uses only those three.
        /// </summary>
        public static nint GetLogVersion(nint log,
            ref byte major, ref byte minor, ref ushort build)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetLogVersion(log, ref major, ref minor, ref build));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetLogVersion(log, ref major, ref minor, ref build));
            }
        }
        /// <summary>
        /// Edit treats a return of 0 as a clean close.
        /// </summary>
        public static uint Close(nint log)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.Close(log));
            }
            else
            {
                return(PritatiaDatalogAPI32.Close(log));
            }
        }
        /// <summary>
        /// The ReadDescriptor is passed by reference so the native side can fill it in.
        /// </summary>
        public static uint Read(nint log, ref ReadDescriptor rd)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.Read(log, ref rd));
            }
            else
            {
                return(PritatiaDatalogAPI32.Read(log, ref rd));
            }
        }
        /// <summary>
        /// The count comes back through rc, separate from the returned code.
        /// </summary>
        public static uint RecordCount(nint log, ref uint rc)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.RecordCount(log, ref rc));
            }
            else
            {
                return(PritatiaDatalogAPI32.RecordCount(log, ref rc));
            }
        }
        /// <summary>
        /// recs is a raw pointer to a caller-owned native buffer; count goes by reference so the
        /// native side can both read and set it.
        /// </summary>
        public static uint RecordIds(nint log, nint recs, ref uint count)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.RecordIds(log, recs, ref count));
            }
            else
            {
                return(PritatiaDatalogAPI32.RecordIds(log, recs, ref count));
            }
        }
        /// <summary>
        /// Returns a record handle for the id; Datalog treats 0 as no record and returns null.
        /// </summary>
        public static nint GetRecord(nint log, ushort id)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetRecord(log, id));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetRecord(log, id));
            }
        }
        /// <summary>
        /// Takes a record handle, not a log handle.
        /// </summary>
        public static uint GetRecordLength(nint rec)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetRecordLength(rec));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetRecordLength(rec));
            }
        }

        /// <summary>
        /// Encoding and flags come back as raw uint values through the ref parameters, not as the
        /// RecordEncoding and RecordFlags enums that the Add calls take.
        /// </summary>
        public static uint GetRecordDisposition(nint rec, ref uint encoding, ref uint flags)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetRecordDisposition(rec, ref encoding, ref flags));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetRecordDisposition(rec, ref encoding, ref flags));
            }
        }
        /// <summary>
        /// Takes a record handle; GetChannel then picks a channel of that record by uint index.
        /// </summary>
        public static uint GetChannelCount(nint rec)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetChannelCount(rec));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetChannelCount(rec));
            }
        }
        /// <summary>
        /// Source as separate values (product, serial, version, httversion) through the ref
        /// parameters, mirroring the first AddRecordSource overload.
        /// </summary>
        public static uint GetSource(nint rec,
            ref uint product, ref ulong serial, ref uint version, ref ushort httversion)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetSource(rec, ref product, ref serial, ref version, ref httversion));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetSource(rec, ref product, ref serial, ref version, ref httversion));
            }
        }
        /// <summary>
        /// Source written as bytes into a caller-owned native buffer of buffer_length bytes,
        /// mirroring the AddRecordSource overload that takes a uuid array.
        /// </summary>
        public static uint GetSource(nint rec, nint uuid, uint buffer_length)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetSource(rec, uuid, buffer_length));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetSource(rec, uuid, buffer_length));
            }
        }
        /// <summary>
        /// Returns a channel handle for the given index within a record.
        /// </summary>
        public static nint GetChannel(nint rec, uint index)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetChannel(rec, index));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetChannel(rec, index));
            }
        }
        public static uint GetChannelId(nint ch)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetChannelId(ch));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetChannelId(ch));
            }
        }
        /// <summary>
        /// bytes_required and flags come back through the ref parameters.
        /// </summary>
        public static uint GetDataType(nint ch, ref uint bytes_required, ref uint flags)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetDataType(ch, ref bytes_required, ref flags));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetDataType(ch, ref bytes_required, ref flags));
            }
        }
        /// <summary>
        /// min and max come back through the ref parameters; AddRange is the matching setter.
        /// </summary>
        public static uint GetRange(nint ch, ref float min, ref float max)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetRange(ch, ref min, ref max));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetRange(ch, ref min, ref max));
            }
        }
        /// <summary>
        /// Takes a channel handle and returns a native pointer; nothing here reads what it points
        /// to.
        /// </summary>
        public static nint GetNotesList(nint ch)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetNotesList(ch));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetNotesList(ch));
            }
        }
        /// <summary>
        /// Error code for one given log handle, unlike LastError, which takes no handle.
        /// </summary>
        public static int GetErrorCode(nint log)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetErrorCode(log));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetErrorCode(log));
            }
        }
        /// <summary>
        /// Returned straight to Datalog's Date property.
        /// </summary>
        public static ulong GetDate(nint log)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetDate(log));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetDate(log));
            }
        }
        public static uint GetZeroTimeOffset(nint log)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetZeroTimeOffset(log));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetZeroTimeOffset(log));
            }
        }
        /// <summary>
        /// Returned straight to Datalog's Size property.
        /// </summary>
        public static ulong GetSize(nint log)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetSize(log));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetSize(log));
            }
        }
        /// <summary>
        /// Update returns uint while the write calls return int; Datalog casts it to int.
        /// </summary>
        public static uint Update(nint log, RecordIds record_id, byte[] buffer, uint buff_len)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.Update(log, record_id, buffer, buff_len));
            }
            else
            {
                return(PritatiaDatalogAPI32.Update(log, record_id, buffer, buff_len));
            }
        }
        public static int Write(nint log, RecordIds record_id, byte[] buffer, uint buff_len)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.Write(log, record_id, buffer, buff_len));
            }
            else
            {
                return(PritatiaDatalogAPI32.Write(log, record_id, buffer, buff_len));
            }
        }
        /// <summary>
        /// ms_offset is a ushort, so it cannot exceed 65535.
        /// </summary>
        public static int WriteStamped(nint log, ushort ms_offset,
            RecordIds record_id, byte[] buffer, uint buff_len)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.WriteStamped(log, ms_offset, record_id, buffer, buff_len));
            }
            else
            {
                return(PritatiaDatalogAPI32.WriteStamped(log, ms_offset, record_id, buffer, buff_len));
            }
        }
        /// <summary>
        /// Takes the same arguments as Write.
        /// </summary>
        public static int WriteAppend(nint log, RecordIds record_id, byte[] buffer, uint buff_len)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.WriteAppend(log, record_id, buffer, buff_len));
            }
            else
            {
                return(PritatiaDatalogAPI32.WriteAppend(log, record_id, buffer, buff_len));
            }
        }
        /// <summary>
        /// Returns the new record's handle; Datalog treats 0 as failure and returns null.
        /// </summary>
        public static nint AddRecordType(nint log, RecordIds record_id, ushort record_length, RecordFlags flags)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.AddRecordType(log, record_id, record_length, flags));
            }
            else
            {
                return(PritatiaDatalogAPI32.AddRecordType(log, record_id, record_length, flags));
            }
        }
        /// <summary>
        /// Takes the record handle from AddRecordType or GetRecord.
        /// </summary>
        public static int AddRecordEncoding(nint rec, RecordEncoding encoding)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.AddRecordEncoding(rec, encoding));
            }
            else
            {
                return(PritatiaDatalogAPI32.AddRecordEncoding(rec, encoding));
            }
        }

        /// <summary>
        /// Source as separate values; the overload below takes a uuid byte array instead.
        /// </summary>
        public static int AddRecordSource(nint rec, uint product, ulong serial, uint version, ushort httversion)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.AddRecordSource(rec, product, serial, version, httversion));
            }
            else
            {
                return(PritatiaDatalogAPI32.AddRecordSource(rec, product, serial, version, httversion));
            }
        }
        public static int AddRecordSource(nint rec, byte[] uuid)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.AddRecordSource(rec, uuid));
            }
            else
            {
                return(PritatiaDatalogAPI32.AddRecordSource(rec, uuid));
            }
        }
        /// <summary>
        /// Returns a channel handle for AddRange and AddChannelString. The data type is a CoreTypes
        /// value, while flags are a raw uint.
        /// </summary>
        public static nint AddChannel(nint rec, uint channel_id, uint channel_data_size, CoreTypes channel_data_type, uint flags)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.AddChannel(rec, channel_id, channel_data_size, channel_data_type,flags));
            }
            else
            {
                return(PritatiaDatalogAPI32.AddChannel(rec, channel_id, channel_data_size, channel_data_type, flags));
            }
        }
        public static int AddRange(nint channel, float min, float max)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.AddRange(channel, min, max));
            }
            else
            {
                return(PritatiaDatalogAPI32.AddRange(channel, min, max));
            }
        }
        public static int AddChannelString(nint channel, uint string_id, string str)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.AddChannelString(channel, string_id, str));
            }
            else
            {
                return(PritatiaDatalogAPI32.AddChannelString(channel, string_id, str));
            }
        }
        /// <summary>
        /// Takes a plain ushort record id instead of RecordIds.
        /// </summary>
        public static int AddNote(nint log, ushort record_id, StringIds str_id, string note)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.AddNote(log, record_id, str_id, note));
            }
            else
            {
                return(PritatiaDatalogAPI32.AddNote(log, record_id, str_id, note));
            }
        }
        public static int Flush(nint log)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.Flush(log));
            }
            else
            {
                return(PritatiaDatalogAPI32.Flush(log));
            }
        }
        /// <summary>
        /// buff_len is a ushort here, so one annotation's length is at most 65535 bytes, unlike the
        /// uint lengths of the write calls.
        /// </summary>
        public static int Annotate(nint log, ushort record_id, ushort channel_id,
            ulong rtc, byte[] buffer, ushort buff_len)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.Annotate(log, record_id, channel_id, rtc, buffer, buff_len));
            }
            else
            {
                return(PritatiaDatalogAPI32.Annotate(log, record_id, channel_id, rtc, buffer, buff_len));
            }
        }

        /// <summary>
        /// Datalog.SetStartTime passes a millisecond value here and treats a return of 0 as
        /// success.
        /// </summary>
        public static int TruncateStart(nint log, ulong start_time)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.TruncateStart(log, start_time));
            }
            else
            {
                return(PritatiaDatalogAPI32.TruncateStart(log, start_time));
            }
        }
        /// <summary>
        /// Datalog.SetEndTime passes a millisecond value here and treats a return of 0 as success.
        /// </summary>
        public static int TruncateEnd(nint log, ulong end_time)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.TruncateEnd(log, end_time));
            }
            else
            {
                return(PritatiaDatalogAPI32.TruncateEnd(log, end_time));
            }
        }
        /// <summary>
        /// Takes a start and an end time together in one call.
        /// </summary>
        public static int Cut(nint log, ulong start_time, ulong end_time)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.Cut(log, start_time, end_time));
            }
            else
            {
                return(PritatiaDatalogAPI32.Cut(log, start_time, end_time));
            }
        }
        /// <summary>
        /// offset is a uint, narrower than the ulong times of the truncate calls; Datalog passes
        /// milliseconds.
        /// </summary>
        public static int SetZeroTimeOffset(nint log, uint offset)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.SetZeroTimeOffset(log, offset));
            }
            else
            {
                return(PritatiaDatalogAPI32.SetZeroTimeOffset(log, offset));
            }
        }
        /// <summary>
        /// Start and end times come back through the ref parameters.
        /// </summary>
        public static int GetDuration(nint log, ref ulong start_time, ref ulong end_time)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.GetDuration(log, ref start_time, ref end_time));
            }
            else
            {
                return(PritatiaDatalogAPI32.GetDuration(log, ref start_time, ref end_time));
            }
        }
        /// <summary>
        /// Takes only a log handle and returns an int code.
        /// </summary>
        public static int CorrectEof(nint log)
        {
            if(Environment.Is64BitProcess)
            {
                return(PritatiaDatalogAPI.CorrectEof(log));
            }
            else
            {
                return(PritatiaDatalogAPI32.CorrectEof(log));
            }
        }
     

    }
}
