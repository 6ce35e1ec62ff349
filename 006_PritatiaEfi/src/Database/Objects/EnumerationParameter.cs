using Pritatia.Efi.Db;

namespace Pritatia.Efi.Database.Objects
{
    /// <summary>
    /// Represents all of the attributes of an enumeration,, this inherits from a skinny parameter for cache manipulation as a virtual "Enumeration"
    /// type to consumers of this DB library.
    /// </summary>
    public class EnumerationParameter : Parameter
    {
        #region ORM Group
        /// <summary>
        /// Maps to the enumId field of the tblParameter table of the database
        /// </summary>
        [DbFieldName("enumId")]
        public int EnumId { get; set; }

        /// <summary>
        /// Maps to an array of EnumerationValue objects, which embody the luEnumerations table entries for this enum.
        /// </summary>
        public EnumerationValue[] Values { get; protected internal set; }
        #endregion

        /// <summary>
        /// Marks this parameter as an enumeration for consumers.
        /// </summary>
        public override PritatiaDbValueTypes Class => PritatiaDbValueTypes.Enumeration;

        public EnumerationParameter(EnumerationParameter e)
            : base(e)
        {
            // Shares the same array as the source and does not copy it.
            Values = e.Values;
        }

        public EnumerationParameter(Parameter p)
            : base(p)
        {
            // An empty array instead of null, so ToString and callers can enumerate Values safely.
            Values = new EnumerationValue[0];
        }

        public EnumerationParameter()
        {
            Values = new EnumerationValue[0];
        }

        public override string ToString()
        {
            string t = base.ToString();

            t += "|values:{ ";
            // Each value is printed through EnumerationValue.ToString, which is its Description.
            foreach (var s in Values)
            {
                t += $"\"{s}\" ";
            }
            t += "}";

            return t;
        }
    }
}
