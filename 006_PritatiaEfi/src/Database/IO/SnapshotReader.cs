/*
 * Loads one stored snapshot and its per-group ICF hashes from the user database, then lets the
 * caller read each referenced ICF in turn through the calibration locator. All constructors except
 * the one taking a Snapshot fetch through GetMostRecentSnapshot or GetSnapshot. Those helpers
 * catch and log any failure, which leaves Snapshot null, and Exists reports whether a snapshot was
 * found. ReadNext walks the hash dictionary in its enumeration order, with _currIndex as the
 * cursor.
 */
using Pritatia.Efi.Calibration;
using Pritatia.Efi.IO;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Database.IO;

public class SnapshotReader
{
    private PritatiaUserDb _userDb;
    /// <summary>
    /// Index of the next group entry to read. It advances before the read is attempted, so an entry
    /// that cannot be opened is skipped and not retried.
    /// </summary>
    private int _currIndex = 0;
    public Snapshot? Snapshot { get; }
    public bool Exists => Snapshot != null;
    public SnapshotReader(PritatiaUserDb userDb, Snapshot snap)
    {
        _userDb = userDb;
        Snapshot = snap;
    }
    public SnapshotReader(PritatiaUserDb userDb, PritatiaUUID calId)
    {
        _userDb = userDb;
        Snapshot = GetMostRecentSnapshot(calId);
    }
    /// <summary>
    /// Finds the snapshot with this calibration and exact timestamp, then reloads it by its
    /// RevisionId so that the hash rows are included. If no row matches, Snapshot stays null.
    /// </summary>
    public SnapshotReader(PritatiaUserDb userDb, PritatiaUUID calId, long timestamp)
    {
        _userDb = userDb;
        var getSnap = $"select * from tblSnapshots where calibration_uid = '{calId}' and timestamp = {timestamp}";
        var req = _userDb.DeserializeFrom<Snapshot>(getSnap);
        if (req != null)
        {
            Snapshot = GetSnapshot(req.RevisionId);
        }
    }

    public SnapshotReader(PritatiaUserDb userDb, CalibrationRevision rev)
    {
        _userDb = userDb;
        Snapshot = GetSnapshot(rev.RevisionId);
    }
    public SnapshotReader(PritatiaUserDb userDb, long snapId)
    {
        _userDb = userDb;
        Snapshot = GetSnapshot(snapId);
    }

    /// <summary>
    /// Requires Exists, since IcfHashes is read from Snapshot. Null is returned both when every
    /// entry has been visited and when the current entry's resource is unavailable or does not hold
    /// an IndividualConfigurationFile.
    /// </summary>
    public IndividualConfigurationFile? ReadNext()
    {
        if (_currIndex < Snapshot.IcfHashes.Count)
        {
            var ourIndex = _currIndex;
            _currIndex++;
            var group = Snapshot.IcfHashes.Keys.ElementAt(ourIndex);
            var hash = Snapshot.IcfHashes[group];
            var locator = LocatorProvider.Instance.GetLocator<ICalibrationLocator>();
            var res = locator.Locate(hash);
            if (res.Available)
            {
                {
                    // The resource stream is disposed when this inner block ends, after the first
                    // object has been read from it.
                    using var tempStream = res.Open();
                    var reader = new PritatiaObjectReader(tempStream);
                    var icf = reader.ReadNext() as IndividualConfigurationFile;
                    if (icf != null)
                    {
                        return icf;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// The inner subqueries find the latest timestamp for this calibration and the snapshot id
    /// carrying it. Because the where clause tests snap_id from the joined hash table, a latest
    /// snapshot with no hash rows produces no rows and null is returned.
    /// </summary>
    private Snapshot? GetMostRecentSnapshot(PritatiaUUID calId)
    {
        Snapshot? snap = null;
        try
        {
            using (var command = _userDb.Connection.CreateCommand())
            {
                command.CommandText = @"select s.*, icf_hash, icf from tblSnapshots s left join tblSnapshotHashes on id = snap_id where calibration_uid = @id
                                                                and
                                                                snap_id =
                                                                (
                                                                    select id from tblSnapshots where timestamp = 
	                                                                (select max(timestamp) from tblSnapshots where calibration_uid = @id)
                                                                );";
                command.Parameters.Add(PritatiaDatabase.CreateSqlCommandParameter(command, "@id", calId));   // The first Snapshot is stored in tblSnapshots table
                using (var idr = command.ExecuteReader())
                {
                    if (idr.Read())
                    {
                        // The first row builds the Snapshot, and the do/while then adds each row's
                        // group and hash, starting with that same first row. A group that appears
                        // twice makes Add throw, which the catch logs before returning null.
                        var retval = _userDb.ObjectFrom<Snapshot>(idr);
                        retval._icfs = new Dictionary<ParameterGroups, string>();
                        do
                        {
                            retval._icfs.Add(PritatiaBitConverter.ToGroup(Convert.ToUInt32(idr["icf"])), (string)idr["icf_hash"]);
                        }
                        while (idr.Read());
                        snap = retval;
                    }
                }
            }
        }
        catch (Exception e)
        {
            _userDb.Logger.Error($"qrecentsnap:{calId}:{e.Message}");
        }
        return snap;
    }
    /// <summary>
    /// Same row-to-snapshot pattern keyed by id. With the left join, a snapshot with no hashes
    /// returns one row whose icf column is null, so converting it throws, and the catch logs the
    /// error and returns null.
    /// </summary>
    private Snapshot? GetSnapshot(long snapshotId)
    {
        Snapshot? snap = null;
        try
        {
            using (var command = _userDb.Connection.CreateCommand())
            {
                command.CommandText = @"select s.*, icf_hash, icf from tblSnapshots s left join tblSnapshotHashes on id = snap_id where id = @id;";
                command.Parameters.Add(PritatiaDatabase.CreateSqlCommandParameter(command, "@id", snapshotId));   // The first Snapshot is stored in tblSnapshots table
                using (var idr = command.ExecuteReader())
                {
                    if (idr.Read())
                    {
                        var retval = _userDb.ObjectFrom<Snapshot>(idr);
                        retval._icfs = new Dictionary<ParameterGroups, string>();
                        do
                        {
                            retval._icfs.Add(PritatiaBitConverter.ToGroup(Convert.ToUInt32(idr["icf"])), (string)idr["icf_hash"]);
                        }
                        while (idr.Read());
                        snap = retval;
                    }
                }
            }
        }
        catch (Exception e)
        {
            _userDb.Logger.Error($"qsnap:{snapshotId}:{e.Message}");
        }
        return snap;
    }
}
