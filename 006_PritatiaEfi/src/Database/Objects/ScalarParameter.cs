using Pritatia.Efi.Db;
using Sdk = Pritatia.Efi.Sdk;
using System.Xml.Serialization;

namespace Pritatia.Efi.Database.Objects
{
    /// <summary>
    /// Represents all of the attributes of a scalar, this inherits from a skinny parameter for cache manipulation as a virtual "Scalar"
    /// type to consumers of this DB library.
    /// </summary>
    public class ScalarParameter : Parameter
    {
        #region ORM Group
        /// <summary>
        /// Maps to the minDescription field of the tblParameters table in the database.
        /// </summary>
        [PritatiaString(StringIds.MinDescription)]
        [DbFieldName("minDescription")]
        public string MinDescription { get; set; }

        /// <summary>
        /// Maps to the maxDescription field of the tblParameters table in the database.
        /// </summary>
        [PritatiaString(StringIds.MaxDescription)]
        [DbFieldName("maxDescription")]
        public string MaxDescription { get; set; }

        /// <summary>
        /// Routed through SetDbProperty so changes go through the object's tracking. The min and
        /// max descriptions are plain properties instead.
        /// </summary>
        private string _format = null;
        /// <summary>
        /// Maps to the format field of the tblParameterFormat table in the database.
        /// </summary>
        [PritatiaString(StringIds.Format)]
        [DbFieldName("format")]
        public string Format
        {
            get => _format;
            set => this.SetDbProperty(ref _format, value);
        }

        private string _units = null;
        /// <summary>
        /// Maps to the suffix field of the tblParameterUnits table in the database.
        /// </summary>
        [DbFieldName("suffix")]
        [PritatiaString(StringIds.Units)]
        public string Units
        {
            get => _units;
            set => this.SetDbProperty(ref _units, value);
        }
        #endregion

        private Sdk.ScalarTypes _type;
        [DbFieldName("type")]
        public Sdk.ScalarTypes Type
        {
            get => _type;
            set => this.SetDbProperty(ref _type, value);
        }

        private Sdk.ScalarUnits _unit;
        [DbFieldName("unit")]
        public Sdk.ScalarUnits Unit
        {
            get => _unit;
            set => this.SetDbProperty(ref _unit, value);
        }

        public ScalarParameter()
        {

        }

        /// <summary>
        /// Copies the scalar fields after the base copy. The setters run SetDbProperty, but the
        /// base copy has already set Dirty to false.
        /// </summary>
        public ScalarParameter(ScalarParameter scalar)
            : base(scalar)
        {
            MinDescription = scalar.MinDescription;
            MaxDescription = scalar.MaxDescription;
            Format = scalar.Format;
            Units = scalar.Units;
            Type = scalar.Type;
            Unit = scalar.Unit;
        }

        public override string ToString()
        {
            return base.ToString() + "| min:" + MinDescription + " max:" + MaxDescription + " format:" + Format + " units:" + Units;
        }

    }
}
