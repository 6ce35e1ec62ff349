/*
 * User-side database of product instances, tuners, calibrations, master calibrations with their
 * snapshots, tags, channel preferences and chart views. Create lays out the whole schema on a
 * connection the caller supplies, while the other methods work through the inherited connection.
 * NonQuery carries Update and both Delete overloads. The three revision queries choose either an
 * initial-revision statement or a revision-specific one, bind the master calibration id (plus the
 * revision id when it is not initial), and return two lists whose entries line up index by index.
 */
using Pritatia.Efi.Calibration;
using Pritatia.Efi.Hardware;
using System;
using System.Collections.Generic;
using System.Data;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;

namespace Pritatia.Efi.Database
{
    /// <summary>
    /// User database of controllers and calibration revisions. Each method that runs a command
    /// holds _monitor for the whole command, logs a failure and rethrows it as
    /// PritatiaDatabaseException.
    /// </summary>
    public class PritatiaUserDb : PritatiaDatabase, IMigratableDb
    {
        public void Migrate(int targetDb)
        {
            throw new NotImplementedException("TODO");
        }
        /// <summary>
        /// Runs the whole multi-statement schema in one ExecuteNonQuery on the given connection
        /// rather than the inherited one, without taking _monitor. The plain create table
        /// statements need a database that has none of these tables yet.
        /// </summary>
        public void Create(IDbConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = CreateSchema;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The tables and columns the user-side objects and queries read and write.
        /// </summary>
        private const string CreateSchema = @"
create table tblSettings (name text primary key, value text);
create table tblTuners (uuid text primary key, username text, first text, initials text, last text, email text);
create table tblCalibrations (uuid text primary key, tuner_uid text, owner_uid text, name text, description text, notes text, path text, path_flags integer,
    parent_uid text, product_id integer, htt_version integer, target_firmware integer, created_timestamp integer, modified_timestamp integer);
create table tblSnapshots (id integer primary key autoincrement, calibration_uid text, parent integer, name text, description text, timestamp integer);
create table tblSnapshotHashes (snap_id integer, icf_hash text, icf integer);
create table tblMasterCalibrations (uuid text primary key, name text, description text, owner_uid text, tuner_uid text, created_timestamp integer,
    modified_timestamp integer, path_flags integer, path text, controller_config_id integer);
create table tblMasterCalibrationSnapshots (id integer primary key autoincrement, calibration_uid text, parent integer, name text, description text, timestamp integer);
create table tblMasterCalibrationCalibrations (master_uid text, calibration_uid text, controller_uid text, revision_id integer, calibration_revision_id integer);
create table tblProductInstances (uuid text primary key, product_id integer, serial text, name text, notes text);
create table tblTags (uuid text primary key, name text, color text);
create table tblTagCalibration (uuid text primary key, tag_id text, mastersnapshot_id integer);
create table tblUserCollections (id integer primary key autoincrement, key text, max_items integer);
create table tblUserCollectionItems (stack_id integer, position integer, value text, key text);
create table tblMathChannels (uuid text primary key, expression text, name text);
create table tblScalarProperties (parameter_Id integer primary key, units integer, format text);
create table tblChannelPreferences (collection_id integer, product_id integer, product_inst_uid text, channel_id integer, auto_scale integer, axis_visible integer,
    axis_orientation integer, min real, max real, format text, units integer);
create table tblIndexedChannelPreferences (collection_id integer, product_id integer, product_inst_uid text, channel_id integer, datalog_index integer, label text,
    visible integer, color text, line_style integer, point_style integer, line_weight real, line_smoothing integer);
create table tblChartViewCollections (id integer primary key autoincrement, name text, path text, chassis_uid text, created_timestamp integer,
    modified_timestamp integer, path_flags integer);
create table tblChartViewCollectionViews (id integer primary key autoincrement, collection_id integer, list_order integer, name text, chart_group integer, visibility integer);
create table tblChartViewChannels (view_id integer, channel_id integer, product_id integer, product_inst_uid text, list_order integer);
create table tblTrackRuns (id integer primary key autoincrement, name text, run_type_id integer, driver_uid text, lane_uid text, path text, notes text);
create table tblImportedDatalogs (uuid text primary key, run_id integer, source_uid text);
";
        /// <summary>
        /// Sets Converter and Name like the product database does, but does not set
        /// IsDefaultReadOnlyDb.
        /// </summary>
        public PritatiaUserDb(IPritatiaLogger logger, IPermissionService permissionService) :
            base(logger, null, permissionService)
        {
            Converter = new SQLiteConverter();
            Name = "pes-user.db";
        }

        public PritatiaUserDb(IPritatiaLogger logger) : this(logger, null)
        {
        }

        internal override IPritatiaDbValueConverter Converter { get; }

        internal override string Name { get; set; }
        /// <summary>
        /// Runs one statement under _monitor and returns the affected row count. A null or empty
        /// statement throws ArgumentNullException before the lock is taken. Any execution failure
        /// is logged and rethrown as PritatiaDatabaseException, keeping only the message.
        /// </summary>
        private int NonQuery(string sqlStatement)
        {
            int count = 0;
            Exception ex = null;
            if (String.IsNullOrEmpty(sqlStatement))
            {
                throw new ArgumentNullException("NonQuery:sql stm null");
            }
            try
            {
                System.Threading.Monitor.Enter(_monitor);
                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = sqlStatement;
                    count = command.ExecuteNonQuery();
                }
            }
            catch (Exception executeNonQueryEx)
            {
                var msg = "NonQuery:UserDb:[" + executeNonQueryEx.Message + "]";
                Logger.Error(msg);
                // The original exception is not kept as an inner exception, so its stack trace is
                // only lost, not logged.
                ex = new PritatiaDatabaseException(msg);
            }
            finally
            {
                System.Threading.Monitor.Exit(_monitor);
            }
            // The exception is raised only after Monitor.Exit has run in finally, so the lock is
            // already released when the caller sees it.
            if (ex != null)
            {
                throw ex;
            }
            return count;
        }
        /// <summary>
        /// Update and Delete(string) both go straight to NonQuery, so any statement kind is
        /// accepted; the names only mark what the caller means to do.
        /// </summary>
        public int Update(string sqlUpdate)
        {
            return NonQuery(sqlUpdate);
        }

        public int Delete(string sqlDelete)
        {
            return NonQuery(sqlDelete);
        }
        /// <summary>
        /// An object with an auto row id that is still null has never been inserted, so this logs
        /// and returns 0 without touching the database. Objects that do not implement
        /// IPritatiaAutoRowId skip this check. The row is chosen by the where clause that GetWhere
        /// builds for the object.
        /// </summary>
        public int Delete<T>(T obj) where T : IDbSingleTableObjectMapping
        {
            IPritatiaAutoRowId pritatiaObj = obj as IPritatiaAutoRowId;
            if (pritatiaObj != null)
            {
                if (pritatiaObj.Id == null)
                {
                    Logger.Error($"obj doesn't exist yet:{obj?.ToString()}");
                    return 0;
                }
            }
            var cmd = $"delete from {obj.Table} {GetWhere(obj)}";
            var count = NonQuery(cmd);
            // Only when exactly one row is removed is an IDbObject marked as not existing and
            // dirty. A count of 0, or more than 1, leaves its flags unchanged.
            if (count == 1)
            {
                if (obj is IDbObject dbObj)
                {
                    dbObj.Exists = false;
                    dbObj.Dirty = true;
                }
            }
            return count;
        }
        private const string ControllerQueryString = @"select * from tblProductInstances join
                                                tblMasterCalibrationCalibrations on uuid = controller_uid
                                                where master_uid = @MasterId and controller_uid != '0' and revision_id = @RevisionId;";
        private const string InitialControllerQueryString = @"select * from tblProductInstances join
                                                tblMasterCalibrationCalibrations on uuid = controller_uid
                                                where master_uid = @MasterId and controller_uid != '0' and timestamp = 0;";
        /// <summary>
        /// Each row gives one controller from ObjectFrom plus a CalibrationRevision built from
        /// calibration_uid and calibration_revision_id. Both are added together, so index i in one
        /// list matches index i in the other, and rows where ObjectFrom returns null are skipped in
        /// both. Failures surface with the fixed message "Error Updating User Database"; the detail
        /// appears only in the log.
        /// </summary>
        public Tuple<IEnumerable<CalibrationRevision>, IEnumerable<UserProductInstance>> GetControllers(CalibrationRevision masterCalRevision)
        {
            var calrev = new List<CalibrationRevision>();
            var controllers = new List<UserProductInstance>();
            Exception ex = null;
            try
            {
                System.Threading.Monitor.Enter(_monitor);
                using (var cmd = Connection.CreateCommand())
                {
                    if (masterCalRevision.IsInitialRevision)
                    {
                        cmd.CommandText = InitialControllerQueryString;
                    }
                    else
                    {
                        cmd.CommandText = ControllerQueryString;
                        cmd.Parameters.Add(CreateSqlCommandParameter(cmd, "RevisionId", masterCalRevision.RevisionId.ToString()));
                    }
                    // Both ids are bound as their ToString text. MasterId is bound on both paths;
                    // RevisionId is bound only on the non-initial path.
                    cmd.Parameters.Add(CreateSqlCommandParameter(cmd, "MasterId", masterCalRevision.CalibrationId.ToString()));
                    // The single using covers the while loop, so the reader is disposed after the
                    // last row.
                    using (var rdr = cmd.ExecuteReader())
                    while (rdr.Read())
                    {
                        var controller = ObjectFrom<UserProductInstance>(rdr);
                        if (controller != null)
                        {
                            var calUUID = (PritatiaUUID)Converter.ToPritatiaType(typeof(PritatiaUUID), rdr["calibration_uid"]);
                            var revuuid = Convert.ToInt64(rdr["calibration_revision_id"]);

                            calrev.Add(new CalibrationRevision(calUUID, revuuid));

                            controllers.Add(controller);
                        }
                    }
                }
            }
            catch (Exception queryEx)
            {
                Logger.Error("GetControllers: " + queryEx.Message);
                ex = new PritatiaDatabaseException("Error Updating User Database");
            }
            finally
            {
                System.Threading.Monitor.Exit(_monitor);
            }
            if (ex != null)
            {
                throw ex;
            }
            return new Tuple<IEnumerable<CalibrationRevision>, IEnumerable<UserProductInstance>>(calrev, controllers);
        }
        private const string CalibrationQueryString = @"select m.controller_uid, s.* from tblMasterCalibrationCalibrations m 
                                                        join tblSnapshots s on m.calibration_revision_id = s.id
                                                        where master_uid = @MasterId and m.calibration_uid != '0' and revision_id = @RevisionId;";
        private const string InitialCalibrationQueryString = @"select m.controller_uid, s.* from tblMasterCalibrationCalibrations m 
                                                        join tblSnapshots s on m.calibration_revision_id = s.id
                                                        where master_uid = @MasterId and m.calibration_uid != '0' and timestamp = 0;";
        /// <summary>
        /// Obtains the controllers for a calibration revision.  A controller may refer to a physical controller
        /// or be a generic place holder. 
        /// In the case of a physical controller, that controller will be returned in the collection. In the case
        /// of a placeholder, an UnknownController of the type is returned
        /// </summary>
        /// <param name="revision">The revision to enumerate.</param>
        /// <returns></returns>
        public Tuple<IEnumerable<UserProductInstance>, IEnumerable<CalibrationRevision>> GetControllerCalibrations(CalibrationRevision revision)
        {
            var controllers = new List<UserProductInstance>();
            var revisions = new List<CalibrationRevision>();
            Exception ex = null;
            try
            {
                System.Threading.Monitor.Enter(_monitor);
                using (var cmd = Connection.CreateCommand())
                {
                    if (revision.IsInitialRevision)
                    {
                        cmd.CommandText = InitialCalibrationQueryString;
                    }
                    else
                    {
                        cmd.CommandText = CalibrationQueryString;
                        cmd.Parameters.Add(CreateSqlCommandParameter(cmd, "RevisionId", revision.RevisionId.ToString()));
                    }
                    cmd.Parameters.Add(CreateSqlCommandParameter(cmd, "MasterId", revision.CalibrationId.ToString()));
                    using (var rdr = cmd.ExecuteReader())
                    while (rdr.Read())
                    {
                        // The Snapshot is read from the s.* columns, and controller_uid comes from
                        // the link table in the same row.
                        var snapshot = ObjectFrom<Snapshot>(rdr);
                        if (snapshot != null)
                        {
                            // controller_uid is quoted into the SQL text. A uuid of '0' is
                            // excluded here, so such links always take the placeholder branch.
                            var instanceSql = $"select * from tblProductInstances where uuid = '{rdr["controller_uid"]}' and uuid != '0';";
                            // A found controller costs two queries, one to test and one to add.
                            // Both run while the outer reader is open and _monitor is held.
                            if (DeserializeFrom<UserProductInstance>(instanceSql) != null)
                            {
                                // they have a controller reference and their revision points to it
                                controllers.Add(DeserializeFrom<UserProductInstance>(instanceSql));
                            }
                            else
                            {
                                // create a placehold "controller" based on the type of the calibration
                                var pid = PritatiaBitConverter.ToProduct(GetScalar(
                                    $"select product_id from tblCalibrations where uuid = '{snapshot.CalibrationId}';"));
                                controllers.Add(new UnknownController(pid));
                            }
                            // The Snapshot itself goes into the revisions list.
                            revisions.Add(snapshot);
                        }
                    }
                }
            }
            catch (Exception queryEx)
            {
                Logger.Error("GetControllers: " + queryEx.Message);
                ex = new PritatiaDatabaseException("Error retrieving calibrations:" + queryEx.Message);
            }
            finally
            {
                System.Threading.Monitor.Exit(_monitor);
            }
            if (ex != null)
            {
                throw ex;
            }
            return new Tuple<IEnumerable<UserProductInstance>, IEnumerable<CalibrationRevision>>(controllers, revisions);

        }

        /// <summary>
        /// Runs the same statements as GetControllerCalibrations but returns the raw controller_uid
        /// values as PritatiaUUID instead of loading product instances, so no extra queries run per
        /// row. A controller_uid of '0' is not filtered out here.
        /// </summary>
        public Tuple<IEnumerable<PritatiaUUID>, IEnumerable<CalibrationRevision>> GetCalibrations(CalibrationRevision revision)
        {
            var uuids = new List<PritatiaUUID>();
            var revisions = new List<CalibrationRevision>();
            Exception ex = null;
            try
            {
                System.Threading.Monitor.Enter(_monitor);
                using (var cmd = Connection.CreateCommand())
                {
                    if (revision.IsInitialRevision)
                    {
                        cmd.CommandText = InitialCalibrationQueryString;
                    }
                    else
                    {
                        cmd.CommandText = CalibrationQueryString;
                        cmd.Parameters.Add(CreateSqlCommandParameter(cmd, "RevisionId", revision.RevisionId.ToString()));
                    }
                    cmd.Parameters.Add(CreateSqlCommandParameter(cmd, "MasterId", revision.CalibrationId.ToString()));
                    using (var rdr = cmd.ExecuteReader())
                    while (rdr.Read())
                    {
                        var snapshot = ObjectFrom<Snapshot>(rdr);
                        if (snapshot != null)
                        {
                            uuids.Add((PritatiaUUID)Converter.ToPritatiaType(typeof(PritatiaUUID),
                                 rdr["controller_uid"]));
                            revisions.Add(snapshot);
                        }
                    }
                }
            }
            catch (Exception queryEx)
            {
                Logger.Error("GetControllers: " + queryEx.Message);
                ex = new PritatiaDatabaseException("Error retrieving calibrations:" + queryEx.Message);
            }
            finally
            {
                System.Threading.Monitor.Exit(_monitor);
            }
            if (ex != null)
            {
                throw ex;
            }
            return new Tuple<IEnumerable<PritatiaUUID>, IEnumerable<CalibrationRevision>>(uuids, revisions);

        }
        #region Dispose
        private bool disposedValue;
        /// <summary>
        /// As in the product database, only the flag is guarded and base.Dispose runs on every
        /// call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
