/*
 * Creates a snapshot row on construction and records which ICF content belongs to it, storing each
 * distinct ICF once under its content hash. Each constructor inserts the snapshot immediately,
 * logging and rethrowing any insert failure. Write serializes an ICF, from either a stream or an
 * object, into a checksummed container in memory. It creates the locator resource only when the
 * hash is not already present, and then adds a snapshot, hash and group row. CopyFrom duplicates
 * another snapshot's hash rows under this snapshot's RevisionId.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Pritatia.Efi.Calibration;
using Pritatia.Efi.IO;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Database.IO
{
    public class SnapshotWriter
    {
        PritatiaUserDb _userDb;
        public Snapshot? Snapshot { get; private set; }

        const string ArchiveUpdateStatement = @"update tblSnapshots set timestamp = {0} where timestamp = 0 and calibration_uid = '{1}'";

        public const string SystemCalibrationArchiveDescription = null;

        /// <summary>
        /// {0} is this snapshot's RevisionId and {1} is the snapshot whose hash rows are copied.
        /// </summary>
        const string SnapCopyInsertStatement = @"insert into tblSnapshotHashes (snap_id, icf_hash, icf)
                                                 select {0}, icf_hash, icf from tblSnapshotHashes where snap_id = {1}";


        /// <summary>
        /// The system archive form uses timestamp 0 and parent 0 and names the snapshot with
        /// SystemCalibrationArchiveDescription.
        /// </summary>
        public SnapshotWriter(PritatiaUserDb userDb, PritatiaUUID calId)
        {
            _userDb = userDb;
            Snapshot = new Snapshot
            {
                Name = SystemCalibrationArchiveDescription,
                CalibrationId = calId,
                Timestamp = 0,
                ParentId = 0
            };
            InsertSnap();
        }

        public SnapshotWriter(PritatiaUserDb userDb, PritatiaUUID calId, string name, string? description = null)
        {
            _userDb = userDb;
            Snapshot = new Snapshot(calId, name, description);
            InsertSnap();
        }

        private void InsertSnap()
        {
            try
            {
                _userDb.Serialize(Snapshot);
            }
            catch (Exception e)
            {
                _userDb.Logger.Error($"insert snap {Snapshot}: {e.Message}");
                throw;
            }
        }

        /// <summary>
        /// CopyIn returns the content hash used both to locate the resource and to record the row.
        /// The group comes from the last object type written, and an unknown group throws before
        /// anything is stored.
        /// </summary>
        public void Write(Stream sourceIcfStream, PlatformTarget sourcePlatform = PlatformTarget.PritatiaEfi1)
        {
            using (var ms = new MemoryStream())
            {
                PritatiaObjectWriter outObjectWriter = new PritatiaObjectWriter(ms, PritatiaObjectContainerFlags.PerBlockChecksum | PritatiaObjectContainerFlags.GlobalChecksum);
                var datanalysis = outObjectWriter.CopyIn(sourceIcfStream, sourcePlatform);
                var group = PritatiaBitConverter.ToGroup((uint)outObjectWriter.LastType);
                if (group == ParameterGroups.None)
                {
                    throw new PritatiaDatabaseException($"Invalid/unknown group : {(uint)outObjectWriter.LastType}");
                }
                var locator = LocatorProvider.Instance.GetLocator<ICalibrationLocator>();
                var res = locator.Locate(datanalysis);
                if (!res.Available) // then the resource doesn't exist yet for the computed hash
                {
                    using (var outstream = res.Create())
                    {
                        // The writer leaves the memory stream at its end, and CopyTo starts from
                        // the current position, so without this rewind nothing would be copied.
                        ms.Position = 0;
                        ms.CopyTo(outstream);
                    }
                }
                else
                {
                    _userDb.Logger.Info($"hash exists: {res}");
                }
                // The hash row is added whether the content was newly stored or already present.
                AddSnapShotHash(PritatiaHash.ToString(datanalysis), group);
            }
        }

        /// <summary>
        /// Does nothing unless the snapshot is a valid revision. When a provided hash already
        /// exists in the locator, serialization is skipped entirely. When the provided hash is not
        /// found, the ICF is serialized and the computed hash is used in its place.
        /// </summary>
        public void Write(IndividualConfigurationFile icf, byte[]? providedHash = null)
        {
            if (Snapshot.IsValidRevision)
            {
                var locator = LocatorProvider.Instance.GetLocator<ICalibrationLocator>();

                string hash;
                IPritatiaResource res;
                if (providedHash != null)
                {
                    hash = PritatiaHash.ToString(providedHash);
                    res = locator.Locate(hash);
                    if (res.Available)
                    {
                        _userDb.Logger.Info($"hash already exists");
                        AddSnapShotHash(hash, icf.Group);
                        return;
                    }
                }

                var ms = new MemoryStream();
                PritatiaObjectWriter objectWriter = new PritatiaObjectWriter(ms, PritatiaObjectContainerFlags.PerBlockChecksum | PritatiaObjectContainerFlags.GlobalChecksum);
                hash = PritatiaHash.ToString(objectWriter.Write(icf));
                res = locator.Locate(hash);
                if (!res.Available)
                {
                    // Rewinding is needed for the same reason as in the stream overload, since the
                    // object write leaves the position at the end.
                    ms.Seek(0, SeekOrigin.Begin);
                    using var outstream = res.Create();
                    ms.CopyTo(outstream);
                    outstream.Close();
                }
                AddSnapShotHash(hash, icf.Group);
            }
        }

        public void CopyFrom(long snapId)
        {
            var copy = string.Format(SnapCopyInsertStatement, Snapshot.RevisionId, snapId);
            _userDb.Update(copy);
        }

        /// <summary>
        /// Returns true only when exactly one row was inserted. Exceptions are logged and yield
        /// false, and neither Write overload looks at the result.
        /// </summary>
        internal bool AddSnapShotHash(string hash, ParameterGroups icfGroup)
        {
            bool retval = false;
            try
            {
                using (var command = _userDb.Connection.CreateCommand())
                {
                    command.CommandText = "insert into tblSnapshotHashes (snap_id, icf_hash, icf) values (@snap_id, @icf_hash, @icf);";
                    command.Parameters.Add(PritatiaDatabase.CreateSqlCommandParameter(command, "@snap_id", Snapshot.RevisionId));
                    command.Parameters.Add(PritatiaDatabase.CreateSqlCommandParameter(command, "@icf_hash", hash));
                    command.Parameters.Add(PritatiaDatabase.CreateSqlCommandParameter(command, "@icf", icfGroup));
                    retval = command.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception e)
            {
                _userDb.Logger.Error($"snapinshash:{Snapshot}:{icfGroup.ToString()}:{e.Message}");
            }
            return retval;
        }
    }
}
