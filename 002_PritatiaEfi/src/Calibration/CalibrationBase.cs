/*
 * Base for calibration-type objects mapped to one database table: each property names the column
 * it is stored under, and each subclass supplies the table through Table.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Resources;

namespace Pritatia.Efi.Calibration
{
    /// <summary>
    /// The identity, ownership and path fields shared by calibration-like objects and their rows.
    /// </summary>
    public abstract class CalibrationBase : PritatiaSystemObject, IDbSingleTableObjectMapping, IPritatiaPath
    {
        /// <summary>
        /// The object type comes from the subclass and is passed on to the system object.
        /// </summary>
        protected CalibrationBase(SystemObjectId type) : base(type)
        {
        }

        [DbInsertOnlyField(true)]
        [DbFieldName("uuid")]
        public PritatiaUUID Id { get; set; }

        [DbFieldName("name")]
        public string Name { get; set; }

        [DbFieldName("description")]
        public string Description { get; set; }

        [DbFieldName("owner_uid")]
        public PritatiaUUID OwnerId { get; set; }

        [DbFieldName("tuner_uid")]
        public PritatiaUUID TunerId { get; set; }

        [DbFieldName("created_timestamp")]
        public long Created { get; set; }

        [DbFieldName("modified_timestamp")]
        public long Modified { get; set; }

        [DbFieldName("path_flags")]
        public PritatiaPathFlags PathFlags { get; set; }

        [DbFieldName("path")]
        public string Path { get; set; }

        /// <summary>
        /// The single table name for the whole mapping; each concrete subclass must supply it.
        /// </summary>
        public abstract string Table { get; }
    }
}
