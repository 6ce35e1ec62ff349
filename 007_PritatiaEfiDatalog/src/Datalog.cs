/*
 * Wraps one datalog file in two ways. Static helpers take a path: GetId and GetNoteBuffer scan it
 * with a DatalogReader until the record they need appears, and the setters go through Edit, which
 * opens the file natively for annotating, applies one change and closes it again. An instance
 * holds an id and a resource and implements IDatalogApiV2 over a native log handle. The Log
 * property opens that handle lazily on first use, and Close releases it. Every interface member
 * goes through Log, so the first call decides whether the file is created or annotated.
 */
using System.IO;
using System.Collections.Generic;

using Pritatia.Efi;
using Pritatia.Efi.IO;
using Pritatia.Efi.Datalog.IO;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;

namespace Pritatia.Efi.Datalog
{
    public class Datalog : IDatalogApiV2
    {
        public static IPritatiaLogger Logger = new DebugLogger("hdl");

        public PritatiaUUID Id { get; private set;}
        public IPritatiaResource Resource { get; private set;}

        public const int MinReadBuffer = 2048;
        public void Create()
        {
            Resource.Create();
        }

        public bool Delete()
        {
            return Resource.Remove();
        }

        public Datalog(PritatiaUUID id, IPritatiaResource resource)
        {
            Id          = id;
            Resource    = resource;
        }

        /// <summary>
        /// Builds the replacement notes record for SetNotes. It reads records until the reader has
        /// notes and throws a DatalogException if the file ends without any. It then writes every
        /// existing string entry, followed by the new note text, into a memory buffer closed by a
        /// zero.
        /// </summary>
        static byte[] GetNoteBuffer(string path, string notes)
        {
            var ncob = new MemoryStream();
            using (var log = new DatalogReader(path, null, null))
            {
                // The empty loop body is intended: each ReadNext advances the reader, and the loop
                // stops at the end of the file (null) or as soon as Notes is filled.
                do
                {
                }while(log.ReadNext(RecordIds.Invalid) != null && log.Notes == null);

                if (log.Notes == null)
                {
                    throw new DatalogException(Sdk.Errors.InvalidDatalogContent,
                        "This version of log doesn't support editing of notes"
                        );
                }

                var w = new StringStreamWriter(ncob);

                foreach(var entry in log.Strings)
                {
                    // Key 0 is skipped because a zero is what closes the list below.
                    if (entry.Key == 0) continue;
                    w.Write(entry.Key, entry.Value);
                }
                // The new note goes after all copied entries.
                w.Write(StringIds.Note, notes);
                // terminate
                w.Write(0);

                // Both flushes run before ToArray so that any bytes the writer still holds reach
                // the memory stream first.
                w.Flush();
                ncob.Flush();

                log.Dispose();
            }
            return ncob.ToArray();
        }

        /// <summary>
        /// Returns PritatiaUUID.Empty when no run info record is found before the end of the file.
        /// </summary>
        public static PritatiaUUID GetId(string path)
        {
            var id = PritatiaUUID.Empty;
            using(var log = new DatalogReader(path, null, null))
            {
                // Scans until a run info record has been read or ReadNext returns null at the end
                // of the file.
                do
                {
                } while(log.ReadNext(RecordIds.Invalid) != null && log.RunInfo == null);
                var ri = log.RunInfo;
                if(ri != null)
                {
                    id = ri.LogId;
                }
            }
            return id;
        }

        /// <summary>
        /// Reads Source right after the reader is opened, without calling ReadNext, and returns
        /// whatever the reader holds at that point, null included.
        /// </summary>
        public static LogSourceIdentifier? GetSource(string path)
        {
            LogSourceIdentifier? src = null;
            using (var log = new DatalogReader(path, null, null))
            {
                src = log.Source;
            }
            return src;
        }

        /// <summary>
        /// Opens the log for editing, applies the change and writes the log back.
        /// </summary>
        static bool Edit(string path, Func<nint, long> change)
        {
            // A zero handle means the open failed; change is then never run and false comes back.
            var log = PritatiaDatalogAPIWrapper.Open(path, DatalogOpenFlags.Annotating);
            if (log == 0)
            {
                return false;
            }
            // Close runs whether or not change succeeded, and both must return 0. For example, a
            // change result of 3 with a clean close still yields false.
            var result = change(log);
            return PritatiaDatalogAPIWrapper.Close(log) == 0 && result == 0;
        }

        /// <summary>
        /// Drops the records before startMs and marks it as the log's start.
        /// </summary>
        public static bool SetStartTime(string path, ulong startMs)
        => Edit(path, log => PritatiaDatalogAPIWrapper.TruncateStart(log, startMs));

        /// <summary>
        /// Passes endMs to TruncateEnd inside one Edit open/close session.
        /// </summary>
        public static bool SetEndTime(string path, ulong endMs)
        => Edit(path, log => PritatiaDatalogAPIWrapper.TruncateEnd(log, endMs));

        /// <summary>
        /// Passes offsetMs to the native SetZeroTimeOffset inside one Edit session.
        /// </summary>
        public static bool SetZeroTimeOffset(string path, uint offsetMs)
        => Edit(path, log => PritatiaDatalogAPIWrapper.SetZeroTimeOffset(log, offsetMs));

        public static bool SetNotes(string path, string notes)
        {
            // The buffer is built first, and GetNoteBuffer's reader is already disposed, before
            // Edit opens the same file natively.
            var buffer = GetNoteBuffer(path, notes);
            return Edit(path, log => PritatiaDatalogAPIWrapper.Update(log, RecordIds.Notes, buffer, (uint)buffer.Length));
        }

        public static bool SetRunInfo(string path, Records.RunInfo runInfo)
        {
            // The run info is serialized up front, so the Edit lambda only hands bytes and their
            // length to Update.
            var buffer = runInfo.ToArray();
            return Edit(path, log => PritatiaDatalogAPIWrapper.Update(log, RecordIds.RunInfo, buffer, (uint)buffer.Length));
        }

        #region IDatalogApiV2
        /// <summary>
        /// Native log handle; 0 means it is not open yet or has been closed.
        /// </summary>
        private nint _log;

        /// <summary>
        /// The resource's log, opened on first use: created when the file is empty or missing,
        /// else opened for editing.
        /// </summary>
        private nint Log
        {
            get
            {
                if (_log == 0)
                {
                    var path = Resource.Location.LocalPath;
                    // A missing or zero-byte file counts as new and is opened with Encoding; any
                    // file with content is opened with Annotating.
                    var flags = File.Exists(path) && new FileInfo(path).Length != 0 ? DatalogOpenFlags.Annotating : DatalogOpenFlags.Encoding;
                    _log = PritatiaDatalogAPIWrapper.Open(path, flags);
                    if (_log == 0)
                    {
                        // The native last-error code is cast to Sdk.Errors for the exception.
                        throw new DatalogException((Sdk.Errors)PritatiaDatalogAPIWrapper.LastError(), $"Can't open log:{path}");
                    }
                }
                return _log;
            }
        }

        /// <summary>
        /// Releases the handle and sets it back to 0, so a later member call makes Log open the
        /// file again. A second Close does nothing.
        /// </summary>
        public void Close()
        {
            if (_log != 0)
            {
                PritatiaDatalogAPIWrapper.Close(_log);
                _log = 0;
            }
        }

        public void Read(ref ReadDescriptor rd) => PritatiaDatalogAPIWrapper.Read(Log, ref rd);

        public int RecordCount()
        {
            uint count = 0;
            // The status returned by the native call is not checked; count is returned as whatever
            // it holds afterwards, cast to int.
            PritatiaDatalogAPIWrapper.RecordCount(Log, ref count);
            return (int)count;
        }

        public IRecordApiV2 GetRecord(ushort id)
        {
            var rec = PritatiaDatalogAPIWrapper.GetRecord(Log, id);
            // A zero record handle becomes null; any other handle is wrapped in RecordApiV2.
            return rec == 0 ? null : new RecordApiV2(rec);
        }

        public Version Version
        {
            get
            {
                byte major = 0, minor = 0;
                ushort build = 0;
                // The three parts filled in by the native call become Version(major, minor,
                // build).
                PritatiaDatalogAPIWrapper.GetLogVersion(Log, ref major, ref minor, ref build);
                return new Version(major, minor, build);
            }
        }

        public ulong Date => PritatiaDatalogAPIWrapper.GetDate(Log);

        public ulong Size => PritatiaDatalogAPIWrapper.GetSize(Log);

        /// <summary>
        /// The native Update returns uint; it is cast to int to fit the interface.
        /// </summary>
        public int Update(RecordIds record_id, byte[] buffer, uint buff_len)
        => (int)PritatiaDatalogAPIWrapper.Update(Log, record_id, buffer, buff_len);

        public int Write(RecordIds record_id, byte[] buffer, uint buff_len)
        => PritatiaDatalogAPIWrapper.Write(Log, record_id, buffer, buff_len);

        public int WriteStamped(ushort ms_offset, RecordIds record_id, byte[] buffer, uint buff_len)
        => PritatiaDatalogAPIWrapper.WriteStamped(Log, ms_offset, record_id, buffer, buff_len);

        public IRecordApiV2 AddRecordType(RecordIds record_id, ushort record_length, RecordFlags flags)
        {
            var rec = PritatiaDatalogAPIWrapper.AddRecordType(Log, record_id, record_length, flags);
            // As in GetRecord, a zero handle from the native call is returned as null.
            return rec == 0 ? null : new RecordApiV2(rec);
        }

        public int AddNote(ushort record_id, StringIds str_id, string note)
        => PritatiaDatalogAPIWrapper.AddNote(Log, record_id, str_id, note);

        public void Flush() => PritatiaDatalogAPIWrapper.Flush(Log);

        public int Annotate(ushort record_id, ushort channel_id, ulong rtc, byte[] buffer, ushort buff_len)
        => PritatiaDatalogAPIWrapper.Annotate(Log, record_id, channel_id, rtc, buffer, buff_len);
        #endregion

        public override string ToString()
        => $"Dl:{Id.ToString()}";

    }
}
