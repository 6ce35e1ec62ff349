/*
 * Read-only lookups against a static product database that turn parameter, channel, enumeration
 * and error ids into display text, unit formats and dependency trees. The constructor sets the
 * SQLite converter, the database file name and the read-only default flag, and each query method
 * then builds its command on the inherited _connection. Most lookups start from a fallback value,
 * overwrite it only when a first result row is read, and log and swallow any exception so the
 * caller still gets the fallback. GetDependencies reads a recursive query and uses FindDependency
 * to place each row under the right parent.
 */
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.Sdk;
using System;
using System.Linq;

namespace Pritatia.Efi.Database
{
    /// <summary>
    /// Marked as the default read-only database; it declares no method that writes.
    /// </summary>
    public class PritatiaProductDb : PritatiaDatabase
    {
        /// <summary>
        /// Converter is get-only, so it can only be given a value here; Name and
        /// IsDefaultReadOnlyDb are fixed here as well.
        /// </summary>
        public PritatiaProductDb(IPritatiaLogger logger, IPermissionService permissionService) :
            base(logger, null, permissionService)
        {
            Converter = new SQLiteConverter();
            Name = "pritatia-efi-static.db";
            IsDefaultReadOnlyDb = true;
        }

        /// <summary>
        /// Same as the two-argument constructor with a null permission service.
        /// </summary>
        public PritatiaProductDb(IPritatiaLogger logger) : this(logger, null)
        {
        }

        internal override IPritatiaDbValueConverter Converter { get; }

        internal override string Name { get; set; }

        /// <summary>
        /// The matching row gives two display strings: column 0 (zero) is shown for false and
        /// column 1 (nonZero) for true. paramId is formatted straight into the SQL text.
        /// </summary>
        private const string LookupBoolFormatQueryFormat = "select zero, nonZero from tblBooleanUnits u join tblBooleanParameters p on p.booleanId = u.Id where p.parameterId = {0}";

        /// <summary>
        /// Returns the stored label for the value, or value.ToString() ("True"/"False") when no row
        /// matches or the query fails. Example: value true with row ("Off", "On") returns "On".
        /// </summary>
        public string FormatBoolParameter(uint paramId, bool value)
        {
            string ret = value.ToString();
            try
            {
                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = string.Format(LookupBoolFormatQueryFormat, paramId);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            ret = value ? reader[1].ToString() : reader[0].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"BoolFrmtLu pid={paramId}:{ex.Message}");
            }
            return ret;
        }
        /// <summary>
        /// Uses the same query as FormatBoolParameter but hands back both labels at once. The
        /// bool.TrueString and bool.FalseString defaults are kept when no row matches or the query
        /// throws.
        /// </summary>
        public void GetBoolParameterTrueFalse(uint paramId, out string trueVal, out string falseVal)
        {
            trueVal = bool.TrueString;
            falseVal = bool.FalseString;

            try
            {
                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = string.Format(LookupBoolFormatQueryFormat, paramId);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            trueVal = reader[1].ToString();
                            falseVal = reader[0].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"BoolFrmtLu pid={paramId}:{ex.Message}");
            }
        }

        /// <summary>
        /// Columns are read by position: 0 is prefix, 1 is suffix and 2 is the format string from
        /// luFormats.
        /// </summary>
        private const string LookupScalarFormatQueryFormat = "select prefix, suffix, format from tblScalarUnits u join tblScalarParameters p on u.id = p.unitId join luFormats f on f.id = u.formatId where p.parameterId = {0}";
        public string FormatScalarParameter(uint paramId, object value)
        {
            // value.ToString() is the fallback. A null value throws here, before the try block, so
            // that exception is not logged and reaches the caller.
            string ret = value.ToString();
            try
            {
                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = string.Format(LookupScalarFormatQueryFormat, paramId);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // FormatScalar receives format, suffix and prefix in that order, the
                            // reverse of the column order, so changing the select list means
                            // changing these indices too.
                            ret = ScalarUtility.FormatScalar(value, reader[2].ToString(), reader[1].ToString(), reader[0].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"ScalarFrmtLu pid={paramId}:{ex.Message}");
            }
            return ret;
        }
        private const string LookupUnitInfoQueryFormat =
            @"select u.id, u.description, u.prefix, u.suffix, u.type, f.format from tblScalarUnits u 
                                                    join luFormats f on u.formatId = f.id 
                                                    join tblScalarParameters p on p.unitId = u.id
                                                    where p.parameterId = {0}";
        /// <summary>
        /// prefix is always set to null. The unit's prefix is one of the selected columns that
        /// DeserializeFrom gets for the returned UnitItem.
        /// </summary>
        public UnitItem GetScalarParameterFormats(uint paramId, out string prefix)
        {
            prefix = null;
            return DeserializeFrom<UnitItem>(string.Format(LookupUnitInfoQueryFormat, paramId));
        }
        private const string LookupChannelUnitInfoQueryFormat =
                 @"select u.id, u.description, u.prefix, u.suffix, u.type, f.format from tblScalarUnits u 
                                                    join luFormats f on u.formatId = f.id 
                                                    join tblScalarChannels c on c.unitId = u.id
                                                    where c.channelId = {0}";
        /// <summary>
        /// Same as GetScalarParameterFormats, but the unit is reached through tblScalarChannels by
        /// channel id instead of by parameter.
        /// </summary>
        public UnitItem GetScalarChannelFormats(uint channelId, out string prefix)
        {
            prefix = null;
            return DeserializeFrom<UnitItem>(string.Format(LookupChannelUnitInfoQueryFormat, channelId));
        }

        /// <summary>
        /// Returns the name of the table that holds the descriptions for the parameter's
        /// enumeration; the second query in LookupEnumDescription reads from that table.
        /// </summary>
        private const string LookupSourceQueryFormat = "select e.source from tblUnifiedParameterEnumerations ue join tblEnumerations e on ue.enumId = e.id where parameterId = {0};";
        /// <summary>
        /// Two-step lookup. It returns "Unmapped Enum" when the parameter has no enumeration row,
        /// and "Unknown" when reading the description column throws. Errors in the queries
        /// themselves are not caught here and propagate.
        /// </summary>
        public string LookupEnumDescription(uint paramId, uint id)
        {
            string description = "";
            string key = string.Format(LookupSourceQueryFormat, paramId);
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = key;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var tableName = reader[0].ToString();
                        // The second command runs on the same connection while the first reader is
                        // still open.
                        using (var cmd = _connection.CreateCommand())
                        {
                            cmd.CommandText = $"select description from {tableName} where id = {id}";
                            using (var rdr = cmd.ExecuteReader())
                            {
                                // Read's result is not checked. When no row has this id, the
                                // exception from reading column 0 is what leads to "Unknown".
                                rdr.Read();
                                try
                                {
                                    description = rdr[0].ToString();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error($"LookupEnumDescription {id} - {ex.Message}");
                                    description = "Unknown";
                                }
                            }
                        }
                    }
                    else
                    {
                        description = "Unmapped Enum";
                    }
                }
            }
            return description;
        }
        /// <summary>
        /// Returns defaultDescription (null unless given) when the query fails, the id is absent,
        /// or the scalar is not a non-empty string. Example: a numeric description column makes the
        /// as-cast yield null, so the default is kept.
        /// </summary>
        public string Lookup(string lookupTableName, int id, string defaultDescription = null)
        {
            string description = defaultDescription;
            try
            {
                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = $"select description from  {lookupTableName} where id={id}";
                    var temp = cmd.ExecuteScalar() as string;
                    if (temp != null && !string.IsNullOrEmpty(temp))
                    {
                        description = temp;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"lu:{lookupTableName}({id}) - {ex.Message}");
            }
            return description;
        }

        private const string UnknownErrorDescriptionFormat = "Unknown error ({0})";
        private const string ErrorQueryString = "select description from tblErrors where id = @id;";
        public string ErrorDescription(Sdk.Errors error)
        {
            string description = string.Format(UnknownErrorDescriptionFormat, error);
            try
            {
                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = ErrorQueryString;
                    cmd.Parameters.Add(CreateSqlCommandParameter(cmd, "@id", error));
                    using (var rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            description = rdr[0].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("errlook:" + error.ToString() + ":" + ex.Message);
            }
            return description;
        }

        public string GetProductInfo(uint id, StringIds key)
        {
            return "";
        }

        /// <summary>
        /// The recursive CTE starts with the target's own rows and then adds the rows of each
        /// dependent already found. Because it uses UNION, duplicate rows are dropped, so a cycle
        /// of repeating rows ends the recursion.
        /// </summary>
        private const string TreeQuery = @"WITH RECURSIVE dep_tree_for(parameterId, dependent, value) as (
                                    select dt.parameterId, dt.dependencyId, dt.value from tblParameterDependencyTree dt where parameterId = @id
                                    UNION
                                    select dt.parameterId, dt.dependencyId, dt.value from tblParameterDependencyTree dt join dep_tree_for on
                                    dep_tree_for.dependent = dt.parameterId)
                                    select* from dep_tree_for";
        /// <summary>
        /// Builds the tree from the query rows in arrival order. Rows for the target fill the root,
        /// and each change of parameterId moves into the SubDependencies of the item with that id
        /// anywhere in the tree built so far. For example, rows (A,B), (A,C), (B,D) put B and C under the
        /// root and D under B. A parameterId not found in the tree makes the lookup throw; this is
        /// logged and the tree built so far is returned.
        /// </summary>
        public DependencyTree GetDependencies(Parameters targetId)
        {
            var root = new DependencyTree();
            try
            {
                // The enum's numeric value is bound as @id. current starts at targetId so that the
                // target's own rows go into root without a search.
                var param = Convert.ToInt32(targetId);
                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = TreeQuery;
                    cmd.Parameters.Add(CreateSqlCommandParameter(cmd, "@id", param));
                    using (var rdr = cmd.ExecuteReader())
                    {
                        Parameters current = targetId;
                        var currentTree = root;
                        while (rdr.Read())
                        {
                            // Columns are read by the names declared in the CTE header, converted
                            // back to Parameters through Converter.
                            var thisId = (Parameters)Converter.ToPritatiaType(typeof(Parameters), rdr["parameterId"]);
                            var d = new Dependency
                            {
                                Id = (Parameters)Converter.ToPritatiaType(typeof(Parameters), rdr["dependent"]),
                                Value = rdr["value"]
                            };
                            if (!thisId.Equals(current))
                            {
                                current = thisId;
                                currentTree = FindDependency(root, thisId).SubDependencies;
                            }
                            currentTree.Add(d);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("errlook:" + targetId.ToString() + ":" + ex.Message);
            }
            return root;
        }
        /// <summary>
        /// Depth-first search that checks each item before its subtree and returns the first match,
        /// or null when the id is absent. If an id appears in several branches, the earliest one in
        /// tree order receives the children.
        /// </summary>
        private static Dependency FindDependency(DependencyTree tree, Parameters id)
        {
            foreach (var item in tree)
            {
                if (item.Id.Equals(id))
                {
                    return item;
                }
                var found = FindDependency(item.SubDependencies, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
        private const string TableChannelQueryFormat = "select defaultChannelId from tblDefaultTableChannels dc where dc.parameterId = {0};";
        /// <summary>
        /// Reads the default channel id for a table component parameter from
        /// tblDefaultTableChannels as a nullable UInt32; null is passed as the second argument to
        /// GetScalar.
        /// </summary>
        public UInt32? GetAxisChannel(UInt32 tableComponentParamId)
        {
            string cmd = string.Format(TableChannelQueryFormat, tableComponentParamId);
            return GetScalar<UInt32?>(cmd, null);
        }
        #region Dispose
        private bool _disposedValue;
        /// <summary>
        /// Only the flag is guarded; base.Dispose runs on every call, including repeated ones.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _disposedValue = true;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
