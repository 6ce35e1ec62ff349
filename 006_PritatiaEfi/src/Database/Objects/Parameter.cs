using Pritatia.Efi.Db;
using Pritatia.Efi.Sdk;
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Pritatia.Efi.Database.Objects
{
    public class Parameter : BaseDbObject, IDbSingleTableObjectMapping
    {
        #region Constants
        public static string TableSource = "tblParameters";
        #endregion

        /// <summary>
        /// Copies identity and text fields, marks the copy as not dirty and carries over Exists
        /// from the source.
        /// </summary>
        public Parameter(Parameter p)
        {
            Id = p.Id;
            Label = p.Label;
            Tooltip = p.Tooltip;
            Description = p.Description;
            DbId = p.DbId;
            if (this is IDbObject t && p is IDbObject u)
            {
                t.Dirty = false;
                t.Exists = u.Exists;
            }
        }

        public Parameter()
        {

        }
        #region ORM
        /// <summary>
        /// Maps to the id field of the tblParameters table in the database. The id field is actually of type int in the database,
        /// but it is returned from the Database.Objects.Parameter class as a uint. 
        /// </summary>
        [DbFieldName("id")]
        public uint DbId { get; set; }

        /// <summary>
        /// Maps to the id field of the tblParameters table in the database, returned as a parameter identifier.
        /// </summary>
        [DbInsertOnlyField(true)]
        [DbFieldName("id")]
        public Sdk.Parameters Id { get; set; }
        [PritatiaString(StringIds.Name)]
        [DbFieldName("label")]
        public string Label { get; set; }

        [PritatiaString(StringIds.ToolTip)]
        [DbFieldName("tooltip")]
        public string Tooltip { get; set; }

        [PritatiaString(StringIds.Description)]
        [DbFieldName("description")]
        public string Description { get; set; }

        private string _fullName = null;
        [DbFieldName("fullName")]
        public string FullName
        {
            // Falls back to Label when no full name is stored.
            get => Utility.GetString(_fullName, Label);
            set => _fullName = value;
        }
        #endregion

        public virtual PritatiaDbValueTypes Class => PritatiaDbValueTypes.Scalar;

        #region IDbObject Support
        public string Table => TableSource;
        #endregion

        #region ToString
        public override string ToString()
        {
            return DbId.ToString() + ":[lbl:" + Label + "]" + "[desc:" + Description + "]" + "[tooltp:" + Tooltip + "]";
        }
        #endregion
        /// <summary>
        /// Two parameters are equal when their DbId values match, regardless of subtype or text.
        /// GetHashCode uses DbId to stay consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Database.Objects.Parameter p)
                return p.DbId == DbId;
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            // Values above int.MaxValue wrap to negative numbers, which is still a valid hash.
            return (int)DbId;
        }
    }
}
