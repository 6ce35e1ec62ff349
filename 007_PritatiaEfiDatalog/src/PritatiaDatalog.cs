using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Efi = Pritatia.Efi;

namespace Pritatia.Efi.Datalog
{
    /// <summary>
    /// .NET interop interface to PritatiaDatalog API.
    /// </summary>
    /// <remarks>
    /// Interop types are marked as internal; Prefer specialised classes and generic types to extend
    /// the functionality of this library.
    /// </remarks>
    public class PritatiaDatalogAPI
    {
        //the app must run as x64 to use this library; see PritatiaDatalogAPI32 for the 32 bit variant
        public const string DLLNAME = "PritatiaDatalog.dll";
        /// <summary>
        /// The native call reports the version only through the three ref arguments, and its IntPtr
        /// return is ignored. The fields start at zero, so if nothing is written the result is
        /// 0.0.0. Each part fits in an int and is never negative, so the Version constructor cannot
        /// reject it.
        /// </summary>
        static public Version ApiVersion
        {
            get
            {
                byte maj = 0;
                byte minor = 0;
                ushort build = 0;
                PritatiaDatalogAPI.GetApiVersion(ref maj, ref minor, ref build);
                return new Version((int)maj, (int)minor, (int)build);
            }
        }

        /// <summary>
        /// Provides the native API version as major, minor, build
        /// </summary>
        /// <param name="major">Major version</param>
        /// <param name="minor">Minor version</param>
        /// <param name="build">Build version</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_api_version", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr GetApiVersion(ref byte major, ref byte minor, ref ushort build);

        /// <summary>
        /// fetch the last error as set by a dll method call
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_errno", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint LastError();

        /// <summary>
        /// Open or create a datalog
        /// </summary>
        /// <param name="path">log file name to open or create</param>
        /// <param name="flags">open flags</param>
        /// <returns>open log handle or IntPtr.Zero on error</returns>
        [DllImport(DLLNAME, EntryPoint = "hdl_open", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr Open([MarshalAs(UnmanagedType.LPStr)]string path, [MarshalAs(UnmanagedType.U4)]DatalogOpenFlags flags);

        /// <summary>
        /// Get the version of an open log
        /// </summary>
        /// <param name="log">pointer to a live log object</param>
        /// <param name="major">major version</param>
        /// <param name="minor">minor version</param>
        /// <param name="build">build version</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_log_version", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr GetLogVersion(IntPtr log, ref byte major, ref byte minor, ref ushort build);

        /// <summary>
        /// Save and release a live logfile.
        /// </summary>
        /// <param name="log">pointer to a previously opened log</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_close", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint Close(IntPtr log);

        /// <summary>
        /// Read an existing file into memory
        /// </summary>
        /// <param name="log">pointer to a log object</param>
        /// <param name="rd">read descriptor</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_read", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint Read(IntPtr log, ref ReadDescriptor rd);

        /// <summary>
        /// Record Count; Return number of records
        /// </summary>
        /// <param name="log">pointer to previously opened datalog</param>
        /// <param name="rc">receives the record count</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_record_count", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint RecordCount(IntPtr log, ref uint rc);

        /// <summary>
        /// Fill a caller allocated array with the record ids of the file.
        /// </summary>
        /// <param name="log">pointer to open log</param>
        /// <param name="recs">array allocated by the caller to receive the record id list</param>
        /// <param name="count">count of record ids</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_record_ids", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint RecordIds(IntPtr log, IntPtr recs, ref uint count);

        /// <summary>
        /// Retrieve a record descriptor by Id.
        /// </summary>
        /// <param name="log">pointer to loaded log object</param>
        /// <param name="id">Id of the record to find</param>
        /// <returns>pointer to record descriptor or IntPtr.Zero</returns>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_record", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr GetRecord(IntPtr log, ushort id);

        /// <summary>
        /// Get the length in bytes of an individual record
        /// </summary>
        /// <param name="rec">pointer to a record</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_record_length", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetRecordLength(IntPtr rec);

        /// <summary>
        /// Query the encoding and flags of a datalog record
        /// </summary>
        /// <param name="rec">pointer to a record</param>
        /// <param name="encoding">record encoding</param>
        /// <param name="flags">record flags</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_record_disposition", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetRecordDisposition(IntPtr rec, ref uint encoding, ref uint flags);

        ///<summary>
        /// Return the number of channels held by this record.
        ///</summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_channel_count", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetChannelCount(IntPtr rec);

        /// <summary>
        /// Return the source from a given record, if available
        /// </summary>
        /// <param name="rec">pointer to an individual record</param>
        /// <param name="product">product id</param>
        /// <param name="serial">serial number</param>
        /// <param name="version">software version</param>
        /// <param name="httversion">additional version number</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_source", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetSource(IntPtr rec, ref uint product, ref ulong serial, ref uint version, ref ushort httversion);

        /// <summary>
        /// get the 16 Byte binary UUID of the source of this record.
        /// </summary>
        /// <param name="rec">pointer to record</param>
        /// <param name="uuid">buffer to receive the uuid</param>
        /// <param name="buffer_length">length of the buffer</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_source_as_uuid", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetSource(IntPtr rec, IntPtr uuid, uint buffer_length);

        /// <summary>
        /// Return a handle to the channel at index in a record.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_channel", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr GetChannel(IntPtr rec, uint index);

        /// <summary>
        /// Get the vendor defined channel id for this channel
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_pritatia_id", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetChannelId(IntPtr ch);

        /// <summary>
        /// Retrieve the data type of the channel data in the log
        /// </summary>
        /// <param name="ch">pointer to a channel</param>
        /// <param name="bytes_required">bytes this channel occupies</param>
        /// <param name="flags">channel flags</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_data_type", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetDataType(IntPtr ch, ref uint bytes_required, ref uint flags);

        /// <summary>
        /// retrieve the range of the data in the channel
        /// </summary>
        /// <param name="ch">pointer to a channel</param>
        /// <param name="min">minimum value of the range</param>
        /// <param name="max">maximum value of the range</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_range", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetRange(IntPtr ch, ref float min, ref float max);

        /// <summary>
        /// retrieve the list of notes associated with this channel
        /// </summary>
        /// <param name="ch">pointer to a channel</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_channel_notes", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr GetNotesList(IntPtr ch);

        /// <summary>
        /// This binds the same native entry point, hdl_get_errno, as LastError. Only the declared
        /// managed signature differs, so both read the same native error state.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_errno", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int GetErrorCode(IntPtr log);

        /// <summary>
        /// Return the datalog date
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_date", CallingConvention = CallingConvention.Cdecl)]
        static internal extern ulong GetDate(IntPtr log);

        /// <summary>
        /// Return the zero time offset of the datalog
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_zerotime_offset", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetZeroTimeOffset(IntPtr log);

        /// <summary>
        /// Return the current size of a log
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_size", CallingConvention = CallingConvention.Cdecl)]
        static internal extern ulong GetSize(IntPtr log);

        /// <summary>
        /// update a record with the data in buffer
        /// </summary>
        /// <param name="log">pointer to log object</param>
        /// <param name="record_id">record id</param>
        /// <param name="buffer">record data</param>
        /// <param name="buff_len">length of buffer</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_update", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint Update(IntPtr log, [MarshalAs(UnmanagedType.U2)]RecordIds record_id, Byte[] buffer, uint buff_len);

        /// <summary>
        /// Write a sample to a record within the log.
        /// </summary>
        /// <param name="log">pointer to log object</param>
        /// <param name="record_id">record id</param>
        /// <param name="buffer">sample data</param>
        /// <param name="buff_len">bytes in the passed buffer</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_write", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int Write(IntPtr log, [MarshalAs(UnmanagedType.U2)]RecordIds record_id, Byte[] buffer, uint buff_len);

        /// <summary>
        /// Write a sample stamped with a caller supplied millisecond offset.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_write_user_stamped", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int WriteStamped(IntPtr log, ushort ms_offset,
            [MarshalAs(UnmanagedType.U2)]RecordIds record_id, Byte[] buffer, uint buff_len);

        /// <summary>
        /// Append a sample, time stamped by the API.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_write_time_append", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int WriteAppend(IntPtr log,
            [MarshalAs(UnmanagedType.U2)]RecordIds record_id, Byte[] buffer, uint buff_len);

        /// <summary>
        /// Add a record type to the log.
        /// </summary>
        /// <returns>pointer to the new record or IntPtr.Zero</returns>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_record_type", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr AddRecordType(IntPtr log, [MarshalAs(UnmanagedType.U2)]RecordIds record_id, ushort record_length, [MarshalAs(UnmanagedType.U4)]RecordFlags flags);

        /// <summary>
        /// Set the encoding of a record.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_record_encoding", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddRecordEncoding(IntPtr rec, [MarshalAs(UnmanagedType.U4)]RecordEncoding encoding);

        /// <summary>
        /// Associate a source device with this record
        /// </summary>
        /// <param name="rec">pointer to a record</param>
        /// <param name="product">product id</param>
        /// <param name="serial">serial number</param>
        /// <param name="version">software version</param>
        /// <param name="httversion">additional version number</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_record_source", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddRecordSource(IntPtr rec, uint product, ulong serial, uint version, ushort httversion);

        /// <summary>
        /// Associate a 16 byte UUID source with this record
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_record_source_as_uuid", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddRecordSource(IntPtr rec, Byte[] uuid);

        /// <summary>
        /// Add a channel to a record
        /// </summary>
        /// <returns>pointer to the channel or IntPtr.Zero</returns>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_channel", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr AddChannel(IntPtr rec, uint channel_id, uint channel_data_size, [MarshalAs(UnmanagedType.U1)]Efi.Sdk.CoreTypes channel_data_type, uint flags);

        /// <summary>
        /// add minimum and maximum represented value for this channel
        /// </summary>
        /// <param name="channel">pointer to a channel as returned by AddChannel or GetChannel</param>
        /// <param name="min">minimum value</param>
        /// <param name="max">maximum value</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_range", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddRange(IntPtr channel, float min, float max);

        /// <summary>
        /// add a string to the channel
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_channel_string", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddChannelString(IntPtr channel, uint string_id, [MarshalAs(UnmanagedType.LPStr)]string str);

        /// <summary>
        /// Add an annotation to the log
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_annotate", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int Annotate(IntPtr log, ushort record_id, ushort channel_id, ulong rtc, Byte[] buffer, ushort buff_len);

        /// <summary>
        /// add a textual note to a record
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_note", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddNote(IntPtr log, ushort record_id, StringIds str_id, [MarshalAs(UnmanagedType.LPStr)]string note);

        /// <summary>
        /// Flush the log to file
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_flush", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int Flush(IntPtr log);

        /// <summary>
        /// Truncate the log at the specified start time.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_truncate_start", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int TruncateStart(IntPtr log, ulong start_time);

        /// <summary>
        /// Truncate the log at the specified end time.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_truncate_end", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int TruncateEnd(IntPtr log, ulong end_time);

        /// <summary>
        /// cut a time section from the log
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_cut", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int Cut(IntPtr log, ulong start_time, ulong end_time);

        /// <summary>
        /// change the zero time offset of the log
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_set_zerotime_offset", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int SetZeroTimeOffset(IntPtr log, uint offset);

        /// <summary>
        /// Get the start and end time of the log.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_duration", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int GetDuration(IntPtr log, ref ulong start_time, ref ulong end_time);

        /// <summary>
        /// correct the end of file of the log
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_correct_eof", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int CorrectEof(IntPtr log);
    }

    /// <summary>
    /// .NET interop interface to the 32 bit PritatiaDatalog API.
    /// </summary>
    public class PritatiaDatalogAPI32
    {
        /// <summary>
        /// This is the 32-bit twin of PritatiaDatalogAPI and must be used only from a 32-bit
        /// process. DllImport loads the library on the first call, so a bitness mismatch surfaces
        /// as BadImageFormatException at that first call, not when the class is touched.
        /// </summary>
        public const string DLLNAME = "PritatiaDatalog32.dll";
        /// <summary>
        /// This works like PritatiaDatalogAPI.ApiVersion but is read from the 32-bit library. The
        /// two libraries can report different versions.
        /// </summary>
        static public Version ApiVersion
        {
            get
            {
                // The values are zero-initialised so the result is defined even if the native side
                // leaves them untouched.
                byte maj = 0;
                byte minor = 0;
                ushort build = 0;
                PritatiaDatalogAPI32.GetApiVersion(ref maj, ref minor, ref build);
                return new Version((int)maj, (int)minor, (int)build);
            }
        }

        /// <summary>
        /// Provides the native API version as major, minor, build
        /// </summary>
        /// <param name="major">Major version</param>
        /// <param name="minor">Minor version</param>
        /// <param name="build">Build version</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_api_version", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr GetApiVersion(ref byte major, ref byte minor, ref ushort build);

        /// <summary>
        /// fetch the last error as set by a dll method call
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_errno", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint LastError();

        /// <summary>
        /// Open or create a datalog
        /// </summary>
        /// <param name="path">log file name to open or create</param>
        /// <param name="flags">open flags</param>
        /// <returns>open log handle or IntPtr.Zero on error</returns>
        [DllImport(DLLNAME, EntryPoint = "hdl_open", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr Open([MarshalAs(UnmanagedType.LPStr)]string path, [MarshalAs(UnmanagedType.U4)]DatalogOpenFlags flags);

        /// <summary>
        /// Get the version of an open log
        /// </summary>
        /// <param name="log">pointer to a live log object</param>
        /// <param name="major">major version</param>
        /// <param name="minor">minor version</param>
        /// <param name="build">build version</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_log_version", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr GetLogVersion(IntPtr log, ref byte major, ref byte minor, ref ushort build);

        /// <summary>
        /// Save and release a live logfile.
        /// </summary>
        /// <param name="log">pointer to a previously opened log</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_close", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint Close(IntPtr log);

        /// <summary>
        /// Read an existing file into memory
        /// </summary>
        /// <param name="log">pointer to a log object</param>
        /// <param name="rd">read descriptor</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_read", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint Read(IntPtr log, ref ReadDescriptor rd);

        /// <summary>
        /// Record Count; Return number of records
        /// </summary>
        /// <param name="log">pointer to previously opened datalog</param>
        /// <param name="rc">receives the record count</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_record_count", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint RecordCount(IntPtr log, ref uint rc);

        /// <summary>
        /// Fill a caller allocated array with the record ids of the file.
        /// </summary>
        /// <param name="log">pointer to open log</param>
        /// <param name="recs">array allocated by the caller to receive the record id list</param>
        /// <param name="count">count of record ids</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_record_ids", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint RecordIds(IntPtr log, IntPtr recs, ref uint count);

        /// <summary>
        /// Retrieve a record descriptor by Id.
        /// </summary>
        /// <param name="log">pointer to loaded log object</param>
        /// <param name="id">Id of the record to find</param>
        /// <returns>pointer to record descriptor or IntPtr.Zero</returns>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_record", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr GetRecord(IntPtr log, ushort id);

        /// <summary>
        /// Get the length in bytes of an individual record
        /// </summary>
        /// <param name="rec">pointer to a record</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_record_length", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetRecordLength(IntPtr rec);

        /// <summary>
        /// Query the encoding and flags of a datalog record
        /// </summary>
        /// <param name="rec">pointer to a record</param>
        /// <param name="encoding">record encoding</param>
        /// <param name="flags">record flags</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_record_disposition", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetRecordDisposition(IntPtr rec, ref uint encoding, ref uint flags);

        ///<summary>
        /// Return the number of channels held by this record.
        ///</summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_channel_count", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetChannelCount(IntPtr rec);

        /// <summary>
        /// Return the source from a given record, if available
        /// </summary>
        /// <param name="rec">pointer to an individual record</param>
        /// <param name="product">product id</param>
        /// <param name="serial">serial number</param>
        /// <param name="version">software version</param>
        /// <param name="httversion">additional version number</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_source", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetSource(IntPtr rec, ref uint product, ref ulong serial, ref uint version, ref ushort httversion);

        /// <summary>
        /// get the 16 Byte binary UUID of the source of this record.
        /// </summary>
        /// <param name="rec">pointer to record</param>
        /// <param name="uuid">buffer to receive the uuid</param>
        /// <param name="buffer_length">length of the buffer</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_source_as_uuid", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetSource(IntPtr rec, IntPtr uuid, uint buffer_length);

        /// <summary>
        /// Return a handle to the channel at index in a record.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_channel", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr GetChannel(IntPtr rec, uint index);

        /// <summary>
        /// Get the vendor defined channel id for this channel
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_pritatia_id", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetChannelId(IntPtr ch);

        /// <summary>
        /// Retrieve the data type of the channel data in the log
        /// </summary>
        /// <param name="ch">pointer to a channel</param>
        /// <param name="bytes_required">bytes this channel occupies</param>
        /// <param name="flags">channel flags</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_data_type", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetDataType(IntPtr ch, ref uint bytes_required, ref uint flags);

        /// <summary>
        /// retrieve the range of the data in the channel
        /// </summary>
        /// <param name="ch">pointer to a channel</param>
        /// <param name="min">minimum value of the range</param>
        /// <param name="max">maximum value of the range</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_range", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetRange(IntPtr ch, ref float min, ref float max);

        /// <summary>
        /// retrieve the list of notes associated with this channel
        /// </summary>
        /// <param name="ch">pointer to a channel</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_channel_notes", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr GetNotesList(IntPtr ch);

        /// <summary>
        /// As in the 64-bit class, this shares the hdl_get_errno entry point with LastError.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_errno", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int GetErrorCode(IntPtr log);

        /// <summary>
        /// Return the datalog date
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_date", CallingConvention = CallingConvention.Cdecl)]
        static internal extern ulong GetDate(IntPtr log);

        /// <summary>
        /// Return the zero time offset of the datalog
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_zerotime_offset", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint GetZeroTimeOffset(IntPtr log);

        /// <summary>
        /// Return the current size of a log
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_size", CallingConvention = CallingConvention.Cdecl)]
        static internal extern ulong GetSize(IntPtr log);

        /// <summary>
        /// update a record with the data in buffer
        /// </summary>
        /// <param name="log">pointer to log object</param>
        /// <param name="record_id">record id</param>
        /// <param name="buffer">record data</param>
        /// <param name="buff_len">length of buffer</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_update", CallingConvention = CallingConvention.Cdecl)]
        static internal extern uint Update(IntPtr log, [MarshalAs(UnmanagedType.U2)]RecordIds record_id, Byte[] buffer, uint buff_len);

        /// <summary>
        /// Write a sample to a record within the log.
        /// </summary>
        /// <param name="log">pointer to log object</param>
        /// <param name="record_id">record id</param>
        /// <param name="buffer">sample data</param>
        /// <param name="buff_len">bytes in the passed buffer</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_write", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int Write(IntPtr log, [MarshalAs(UnmanagedType.U2)]RecordIds record_id, Byte[] buffer, uint buff_len);

        /// <summary>
        /// Write a sample stamped with a caller supplied millisecond offset.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_write_user_stamped", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int WriteStamped(IntPtr log, ushort ms_offset,
            [MarshalAs(UnmanagedType.U2)]RecordIds record_id, Byte[] buffer, uint buff_len);

        /// <summary>
        /// Append a sample, time stamped by the API.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_write_time_append", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int WriteAppend(IntPtr log,
            [MarshalAs(UnmanagedType.U2)]RecordIds record_id, Byte[] buffer, uint buff_len);

        /// <summary>
        /// Add a record type to the log.
        /// </summary>
        /// <returns>pointer to the new record or IntPtr.Zero</returns>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_record_type", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr AddRecordType(IntPtr log, [MarshalAs(UnmanagedType.U2)]RecordIds record_id, ushort record_length, [MarshalAs(UnmanagedType.U4)]RecordFlags flags);

        /// <summary>
        /// Set the encoding of a record.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_record_encoding", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddRecordEncoding(IntPtr rec, [MarshalAs(UnmanagedType.U4)]RecordEncoding encoding);

        /// <summary>
        /// Associate a source device with this record
        /// </summary>
        /// <param name="rec">pointer to a record</param>
        /// <param name="product">product id</param>
        /// <param name="serial">serial number</param>
        /// <param name="version">software version</param>
        /// <param name="httversion">additional version number</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_record_source", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddRecordSource(IntPtr rec, uint product, ulong serial, uint version, ushort httversion);

        /// <summary>
        /// Associate a 16 byte UUID source with this record
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_record_source_as_uuid", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddRecordSource(IntPtr rec, Byte[] uuid);

        /// <summary>
        /// Add a channel to a record
        /// </summary>
        /// <returns>pointer to the channel or IntPtr.Zero</returns>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_channel", CallingConvention = CallingConvention.Cdecl)]
        static internal extern IntPtr AddChannel(IntPtr rec, uint channel_id, uint channel_data_size, [MarshalAs(UnmanagedType.U1)]Efi.Sdk.CoreTypes channel_data_type, uint flags);

        /// <summary>
        /// add minimum and maximum represented value for this channel
        /// </summary>
        /// <param name="channel">pointer to a channel as returned by AddChannel or GetChannel</param>
        /// <param name="min">minimum value</param>
        /// <param name="max">maximum value</param>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_range", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddRange(IntPtr channel, float min, float max);

        /// <summary>
        /// add a string to the channel
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_channel_string", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddChannelString(IntPtr channel, uint string_id, [MarshalAs(UnmanagedType.LPStr)]string str);

        /// <summary>
        /// Add an annotation to the log
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_annotate", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int Annotate(IntPtr log, ushort record_id, ushort channel_id, ulong rtc, Byte[] buffer, ushort buff_len);

        /// <summary>
        /// add a textual note to a record
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_add_note", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int AddNote(IntPtr log, ushort record_id, StringIds str_id, [MarshalAs(UnmanagedType.LPStr)]string note);

        /// <summary>
        /// Flush the log to file
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_flush", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int Flush(IntPtr log);

        /// <summary>
        /// Truncate the log at the specified start time.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_truncate_start", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int TruncateStart(IntPtr log, ulong start_time);

        /// <summary>
        /// Truncate the log at the specified end time.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_truncate_end", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int TruncateEnd(IntPtr log, ulong end_time);

        /// <summary>
        /// cut a time section from the log
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_cut", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int Cut(IntPtr log, ulong start_time, ulong end_time);

        /// <summary>
        /// change the zero time offset of the log
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_set_zerotime_offset", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int SetZeroTimeOffset(IntPtr log, uint offset);

        /// <summary>
        /// Get the start and end time of the log.
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_get_duration", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int GetDuration(IntPtr log, ref ulong start_time, ref ulong end_time);

        /// <summary>
        /// correct the end of file of the log
        /// </summary>
        [DllImport(DLLNAME, EntryPoint = "hdl_correct_eof", CallingConvention = CallingConvention.Cdecl)]
        static internal extern int CorrectEof(IntPtr log);
    }


    /// <summary>
    /// A self-populating channel creation class 
    /// </summary>
    /// <remarks>
    /// storage size overrides the size of the type as given by PritatiaBitConverter.SizeOf
    /// </remarks>
    public class ChannelInfo : Object
    {
        /// <summary>
        /// This is set once in the constructor and never replaced.
        /// </summary>
        public IDataLogChannelSource Source { get; }
        /// <summary>
        /// Min and Max are doubles, while the native range calls take and return float. Values
        /// beyond float precision are not kept by the native side.
        /// </summary>
        public double Min { get; set; }
        public double Max { get; set; }
        /// <summary>
        /// The type can also be set from elsewhere in this assembly after construction. ByteLength
        /// is not recomputed when that happens.
        /// </summary>
        public Efi.Sdk.CoreTypes Type { get; internal set; }
        /// <summary>
        /// This is the stored byte size from the constructor, and it may differ from the size of
        /// Type.
        /// </summary>
        public int ByteLength { get; private set; }
        
        /// <summary>
        /// This is the raw channel id as passed in. It is kept even when the override flag leaves
        /// ChannelId and Class at their defaults.
        /// </summary>
        public uint Id { get; private set; }
        public ChannelClasses Class { get; private set; }
        public Efi.Sdk.Channels ChannelId { get; private set; }
        /// <summary>
        /// The flags are fixed at construction. The override flag among them decides how Id was
        /// decoded.
        /// </summary>
        public ChannelFlags Flags { get; private set; }

        /// <summary>
        /// There is at most one string per StringIds key. Whether a second add replaces the first
        /// or leaves it depends on which Add method is used.
        /// </summary>
        private Dictionary<StringIds, string> _strings;

        /// <summary>
        /// This constructor is internal, so channels are built only inside this assembly. src is
        /// stored without a null check.
        /// </summary>
        internal ChannelInfo(uint channelId, IDataLogChannelSource src,
            Efi.Sdk.CoreTypes type, ChannelFlags flags, int storageSize)
        {
            this.Id = channelId;
            // With the override flag set, the id is not decoded. ChannelId becomes None and Class
            // becomes the enum default, while Id still keeps the raw value.
            if (flags.HasFlag(ChannelFlags.PritatiaChannelOverride))
            {
                this.ChannelId = Efi.Sdk.Channels.None;
                this.Class = default(ChannelClasses);
            }
            else
            {
                // ChannelId and Class are both derived from the same raw id. Changing how the id
                // is packed changes both.
                this.ChannelId = ChannelBitConverter.ToChannel(channelId);
                this.Class = ChannelBitConverter.ToChannelClass(channelId);
            }

            this.Source = src;
            this.Flags = flags;
            this.Type = type;
            // A size mismatch is only reported and never corrected. For example, a 4-byte type
            // stored with storageSize 2 logs a warning and ByteLength stays 2. This matches the
            // class remark that the storage size overrides the type size.
            this.ByteLength = storageSize;
            // report if the storage size does not match the size of the type
            if (PritatiaBitConverter.SizeOf(type) != storageSize)
            {
                // The constructor does not throw on a mismatch, so callers get a ChannelInfo even
                // when the sizes disagree.
                Datalog.Logger.Warning(
                    "Type size mismatch:" + storageSize + 
                    " != sizeof(" + this.Type + ") Override"
                );
            }
            // The label table starts empty. GetString and the Add methods fill and read it, and it
            // is created before any of them can be called.
            _strings = new Dictionary<StringIds, string>();
        }

        /// <summary>
        /// defaultString is returned as-is when the id has no entry, including when it is null.
        /// </summary>
        public string GetString(StringIds id, string defaultString)
        {
            if (_strings.ContainsKey(id))
            {
                return _strings[id];
            }
            return defaultString;
        }

        /// <summary>
        /// This returns true only when the string was added. An existing entry is left unchanged
        /// and false is returned.
        /// </summary>
        public bool AddStringIfNotExists(StringIds id, string description)
        {
            if (!_strings.ContainsKey(id))
            {
                _strings.Add(id, description);
                return true;
            }
            return false;
        }

        /// <summary>
        /// This returns true when the id already existed and its text was replaced, and false when
        /// a new entry was added. That is the opposite sense to AddStringIfNotExists.
        /// </summary>
        public bool AddString(StringIds id, string description)
        {
            bool exists = _strings.ContainsKey(id);
            if (exists)
            {
                _strings[id] = description;
                // exists is true here, so true signals a replacement.
                return exists;
            }
            _strings.Add(id, description);
            // exists is false here, so false signals a new entry.
            return exists;
        }

        public override string ToString()
        {
            StringWriter sw = new StringWriter();
            // The placeholders are not in argument order. The output shows ChannelId, then Id in
            // hex, then Class, Type, ByteLength, Flags, Min, Max and the label count. For example,
            // Id 26 prints as 1A.
            sw.Write(string.Format("Ch[{0}({2:X})]]:{1} {4} bytes:{3} {5} min:{6} max:{7} ({8} labels):[",
                this.ChannelId, this.Class, this.Id, this.ByteLength, this.Type, this.Flags, Min, Max, _strings.Count));
            // Labels are written in the dictionary's enumeration order, which is not guaranteed to
            // be insertion order.
            foreach (StringIds sId in _strings.Keys)
            {
                sw.Write(" {" + sId.ToString() + ":" + _strings[sId] + "} ");
            }
            sw.Write("]");
            return sw.ToString();
        }
    };
};
