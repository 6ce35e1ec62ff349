using System.IO;
using System.Collections.Generic;

using Pritatia.Efi;
using Pritatia.Efi.IO;
using Pritatia.Efi.Datalog.IO;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;

namespace Pritatia.Efi.Datalog
{
    /// <summary>
    /// Wraps one stored log resource identified by Id; creating and deleting go straight to the
    /// resource.
    /// </summary>
    public class Datalog : IDatalogApiV2
    {
        /// <summary>
        /// Shared by every instance; replacing it affects all log handling in the process.
        /// </summary>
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
        /// Builds a string block from the log's existing strings plus the given note, ending with a
        /// zero terminator.
        /// </summary>
        static byte[] GetNoteBuffer(string path, string notes)
        {
            var ncob = new MemoryStream();
            using (var log = new DatalogReader(path, null, null))
            {
                // Reads records until the notes are found or the reader returns null at end of
                // file.
                do
                {
                }while(log.ReadNext(RecordIds.Invalid) != null && log.Notes == null);

                // Notes still null means the whole file was read without finding them.
                if (log.Notes == null)
                {
                    throw new DatalogException(Sdk.Errors.InvalidDatalogContent,
                        "This version of log doesn't support editing of notes"
                        );
                }

                var w = new StringStreamWriter(ncob);

                foreach(var entry in log.Strings)
                {
                    // Key zero is skipped because zero is written as the terminator below.
                    if (entry.Key == 0) continue;
                    w.Write(entry.Key, entry.Value);
                }
                // The new note is written after the copied entries.
                w.Write(StringIds.Note, notes);
                // terminate
                w.Write(0);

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
        /// Reads the source from a freshly opened reader without reading any records first.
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

        public override string ToString()
        => $"Dl:{Id.ToString()}";

    }
}
