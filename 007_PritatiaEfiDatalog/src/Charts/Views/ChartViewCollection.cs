/*
 * Represents one row of tblChartViewCollections, a named collection of chart views with its
 * chassis uuid, creation and modification timestamps, path and path flags. Equality and hashing
 * look only at Id and IsDefault, so two copies of a stored collection compare equal even if their
 * names differ.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Resources;
using System;

namespace Pritatia.Efi.Datalog.Charts.Views
{
    public class ChartViewCollection : BaseDbObject, IDbSingleTableObjectMapping, IPritatiaAutoRowId, IPritatiaPath
    {
        public static String TableName = "tblChartViewCollections";

        [DbInsertOnlyField(true)]
        [DbFieldName("id")]
        public long? Id { get; set; }
        [DbFieldName("name")] public string Name { get; set; }
        [DbFieldName("path")] public string Path { get; set; }
        [DbFieldName("chassis_uid")] public PritatiaUUID ChassisId { get; set; }
        [DbFieldName("created_timestamp")] public Int64 Created { get; set; }
        [DbFieldName("modified_timestamp")] public Int64 Modified { get; set; }
        [DbFieldName("path_flags")] public PritatiaPathFlags PathFlags { get; set; }

        public string Table => TableName;

        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;
            if(obj is ChartViewCollection col)
            {
                return col.Id == Id && col.IsDefault == IsDefault;
            }
            // Objects that are not collections fall back to the base comparison.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // A null Id hashes as 0, and IsDefault clears the lowest bit; e.g. Id 5 gives 5 ^ 1 =
            // 4 when not default and 5 when default.
            int hashCode = (int)(Id ?? 0);
            hashCode ^= IsDefault ? 0 : 1;
            return hashCode.GetHashCode();
        }

        public override string ToString() => $"cvc:({Id}:{Name}[{Path}]def:{IsDefault})";

        public ChartViewCollection()
        {
            // ChassisId starts as the empty uuid rather than null, so its bytes can always be
            // written out.
            ChassisId = PritatiaUUID.Empty;
        }
        public ChartViewCollection(string name) : this()
        {
            Name = name;
        }

        /// <summary>
        /// With a null source only the base copy runs, and ChassisId is not set to Empty because
        /// this() is not called.
        /// </summary>
        public ChartViewCollection(ChartViewCollection existingCollection) : base(existingCollection)
        {
            if (existingCollection is not null)
            {
                Id = existingCollection?.Id;
                Name = existingCollection.Name;
                Path = existingCollection.Path;
                ChassisId = existingCollection.ChassisId;
                Created = existingCollection.Created;
                Modified = existingCollection.Modified;
                PathFlags = existingCollection.PathFlags;
                //Chart Collections don't have Mutability
            }
        }
    }
}
