/*
 * Imports a datalog file as a track run. CreateRunFromDatalog reads the source, run info and notes
 * from the file and builds a TrackRun from the run info flags and the file name. It stores the run
 * and an ImportedDatalog entry in the user database, then writes the new id back into the file's
 * run info so the file is marked as imported.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Pritatia.Efi;
using Pritatia.Efi.Database;

using Pritatia.Efi.Datalog.Records;
using Pritatia.Efi.Datalog.IO;

namespace Pritatia.Efi.Datalog
{
    public class RunService 
    {
        private PritatiaUserDb _userDb;

        public RunService(PritatiaUserDb userDb)
        {
            _userDb = userDb;
        }

        int GetRunType(int runType)
        {
            return runType;
        }

        /// <summary>
        /// The driver id comes from the run info unless DriverAsNumeric is set. The lane id comes
        /// from the run info unless LaneAsNumeric or LaneAsTrack is set. Each flagged case gets
        /// PritatiaUUID.Empty.
        /// </summary>
        TrackRun CreateRun(Records.RunInfo datalogRunInfo, string name)
        {
            var run = new TrackRun
            {
                Name = name,
                RunTypeId = GetRunType(datalogRunInfo.RunType),
            };
            if((datalogRunInfo.Flags & RunInfoFlags.DriverAsNumeric) == 0)
            {
                run.DriverId    = datalogRunInfo.DriverUuid;
            }
            else
            {
                run.DriverId = PritatiaUUID.Empty;
            }

            if((datalogRunInfo.Flags & RunInfoFlags.LaneAsNumeric) != 0)
            {
                run.LaneId  = PritatiaUUID.Empty;
            }
            else if((datalogRunInfo.Flags & RunInfoFlags.LaneAsTrack) != 0)
            {
                run.LaneId  = PritatiaUUID.Empty;
            }
            else
            {
                run.LaneId  = datalogRunInfo.LaneUuid;
            }
            return run;
        }

        public Task<TrackRun> CreateRunFromDatalog(string exposedFileSystemDatalog)
        {
            PritatiaUUID sourceId;
            Records.RunInfo? record;
            string? notes;

            // read the required stuff from the datalog
            using(var api = new DatalogReader(exposedFileSystemDatalog, null, null))
            {
                // Reads until source, run info and notes have all been seen or the file ends.
                do
                {
                }while(api.ReadNext(RecordIds.Invalid) != null && (api.Source == null || api.RunInfo == null || api.Notes == null));
                sourceId    = api.Source!.Id;
                record      = api.RunInfo!;
                notes       = api.Notes;
            }

            if(record is null)
            {
                throw new Exception("Don't care in later version where we manage files. But for now, we need space (runinfo allocated record) to tag it.");
            }

            // A set LogId means the id write-back below already ran for this file, so a second
            // import is refused.
            if(!PritatiaUUID.IsNullOrEmpty(record.LogId))
            {
                throw new Exception("Already imported");
            }

            var path = Path.GetDirectoryName(exposedFileSystemDatalog);
            var name = Path.GetFileName(exposedFileSystemDatalog);
            // Drops only the last extension: "lap.2.hdl" gives "lap.2". Because idx must be above
            // 0, a name whose only dot comes first, like ".hdl", stays unchanged.
            var idx = name.LastIndexOf('.');
            if(idx > 0)
            {
                name = name.Remove(idx);
            }
            var uri  = new Uri("file://" + path);

            var run =  CreateRun(record, name);
            run.Path = uri.ToString();

            if(!string.IsNullOrEmpty(notes))
            {
                run.Notes = notes;
            }

            var id = PritatiaUUID.New();


            // The run is serialized before its Id is read for the imported-datalog entry.
            _userDb.Serialize(run);

            var ldgSrc = new ImportedDatalog(run.Id!.Value, id, sourceId);

            _userDb.Serialize(ldgSrc);

            // and now put it back into the datalog as well
            record.LogId = ldgSrc.Id;

            // Writes the updated run info, now carrying the new LogId, back into the file.
            Datalog.SetRunInfo(exposedFileSystemDatalog, record);

            // All work above runs synchronously; the task only hands back the finished run.
            return Task.Factory.StartNew<TrackRun>(() => { return run; });
        }

        public PritatiaUUID AddLog(LogSourceIdentifier logSource, TrackRun run)
        {
            return PritatiaUUID.Empty;
        }
    }
}
