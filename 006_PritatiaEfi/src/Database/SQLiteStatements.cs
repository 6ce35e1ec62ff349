/*
 * Holds, as constants, the SQL text used against the SQLite databases; the statements take their
 * values through named placeholders. The parameter and channel info queries fetch display text,
 * the calibration and snapshot statements insert rows, and the snapshot queries read a snapshot
 * together with its stored hash.
 */
namespace Pritatia.Efi.Database
{
    internal class SQLiteStatements
    {
        internal const string QueryDbVersion = "pragma user_version;";

        internal const string ParameterSetCommandString = @"update tblParameters set label = :label, description = :description, tooltip = :tooltip where id = :id;";

        /// <summary>
        /// The left joins keep the parameter row even without a format or unit row; format and
        /// suffix then come back null.
        /// </summary>
        internal const string ParameterInfoQueryString = @"select p.id, p.label, p.toolTip, p.minDescription, p.maxDescription, p.description, pf.format, u.suffix from tblParameters as p
                                                    left join tblParameterFormats as pf on p.id = pf.parameterId
                                                    left join luUnits as u on p.unitId = u.id
                                                    where p.id = @id;";

        /// <summary>
        /// Same shape as the parameter query, but over tblChannels and tblChannelFormats joined on
        /// channelId.
        /// </summary>
        internal const string ChannelInfoQueryString = @"select c.id, c.label, c.toolTip, c.minDescription, c.maxDescription, c.description, cf.format, cu.suffix from tblChannels as c
                                                    left join tblChannelFormats as cf on c.id = cf.channelId
                                                    left join luUnits as cu on c.unitId = cu.id
                                                    where c.id = @id;";

        internal const string InsertCalibrationString = @"insert into tblCalibrations (uuid, name, description, owner_uid, tuner_uid, parent_uid, notes, path, product_id, firmware_version) values (@uuid, @name, @description, @owner_uid, @tuner_uid, @parent_uid, @notes, @path, @product_id, @firmware_version);";

        internal const string AddSnapshotString = @"insert into tblSnapshots (calibration_uid, timestamp, description) values (@calibration_uid, @timestamp, @description);";

        internal const string DeserializeString = @"select * from @table where uuid = @id;";

        /// <summary>
        /// Pulls the snapshot columns plus icf_hash and icf. The left join leaves the latter two
        /// null when the snapshot has no hash row.
        /// </summary>
        internal const string SnapshotQueryString = @"select s.*, icf_hash, icf from tblSnapshots s left join tblSnapshotHashes on id = snap_id where id = @id;";

        /// <summary>
        /// Finds a calibration's newest snapshot by taking max(timestamp) over its snapshots, then
        /// the id with that timestamp. Because snap_id is tested in the where clause, a row is
        /// returned only when that snapshot has a hash row.
        /// </summary>
        internal const string SnapshotMostRecentQueryString = @"select s.*, icf_hash, icf from tblSnapshots s left join tblSnapshotHashes on id = snap_id where calibration_uid = @id
                                                                and
                                                                snap_id =
                                                                (
                                                                    select id from tblSnapshots where timestamp = 
	                                                                (select max(timestamp) from tblSnapshots where calibration_uid = @id)
                                                                );";

        /// <summary>
        /// Stores a hash row keyed by snapshot id, which both snapshot queries join on.
        /// </summary>
        internal const string InsertSnapshotHashString = @"insert into tblSnapshotHashes (snap_id, icf_hash, icf) values (@snap_id, @icf_hash, @icf);";
    }
}
