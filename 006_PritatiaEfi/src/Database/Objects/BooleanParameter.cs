using Pritatia.Efi.Db;
using System.Xml.Serialization;

namespace Pritatia.Efi.Database.Objects
{
    /// <summary>
    /// Represents all of the attributes of a boolean, this inherits from a skinny parameter for cache manipulation as a virtual "Boolean"
    /// type to consumers of this DB library.
    /// </summary>
    public class BooleanParameter : Parameter
    {
        #region ORM Group
        [DbFieldName("zero")]
        public string False { get; internal set; }

        [DbFieldName("nonZero")]
        public string True { get; internal set; }

        [DbFieldName("unitId")]
        public Sdk.BooleanUnits Units { get; internal set; }
        #endregion
        /// <summary>
        /// Reports the boolean class, so consumers can tell it apart from the scalar base.
        /// </summary>
        public override PritatiaDbValueTypes Class => PritatiaDbValueTypes.Boolean;

        /// <summary>
        /// Copy constructor: the base copies identity and text and clears Dirty.
        /// </summary>
        public BooleanParameter(BooleanParameter b)
            : base(b)
        {
            False = b.False;
            True = b.True;
            Units = b.Units;
        }
        /// <summary>
        /// Upgrades a plain parameter using default labels "true"/"false" with on/off units, since
        /// no boolean data is available.
        /// </summary>
        public BooleanParameter(Parameter p)
            : base(p)
        {
            False = "false";
            True = "true";
            Units = Sdk.BooleanUnits.OnOff;
        }

        public BooleanParameter()
        {

        }

        #region ToString
        public override string ToString()
        {
            return base.ToString() + "|: true=>" + True + " false=>" + False + " type:" + Units.ToString();
        }
        #endregion
    }
}
