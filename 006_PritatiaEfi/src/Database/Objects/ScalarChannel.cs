/*
 * Extends a channel with the scalar display fields: min and max descriptions, format, unit suffix,
 * scalar type and unit. Each is read from its column and kept out of XML.
 */
using Pritatia.Efi.Sdk;
using System;
using System.Xml.Serialization;

namespace Pritatia.Efi.Database.Objects
{
    public class ScalarChannel : Channel
    {
        #region ORM
        private ScalarTypes _type;
        private ScalarUnits _unit;

        [XmlIgnore]
        [PritatiaString(StringIds.MinDescription)]
        [DbFieldName("minDescription")]
        public string MinDescription { get; set; }

        [XmlIgnore]
        [PritatiaString(StringIds.MaxDescription)]
        [DbFieldName("maxDescription")]
        public string MaxDescription { get; set; }

        [XmlIgnore]
        [PritatiaString(StringIds.Format)]
        [DbFieldName("format")]
        public string Format { get; set; }

        [XmlIgnore]
        [PritatiaString(StringIds.Units)]
        [DbFieldName("suffix")]
        public string Units { get; set; }

        /// <summary>
        /// Type and Unit are plain backed properties, unlike ScalarParameter, whose matching
        /// setters go through SetDbProperty.
        /// </summary>
        [XmlIgnore]
        [DbFieldName("type")]
        public ScalarTypes Type
        { get => _type; set => _type = value; }

        [XmlIgnore]
        [DbFieldName("unit")]
        public ScalarUnits Unit
        { get => _unit; set => _unit = value; }
        #endregion
        #region ToString
        public override string ToString()
        {
            // Appends the range, format and suffix to the base channel text; Type and Unit are
            // left out.
            return base.ToString() + "| min:" + MinDescription + " max:" + MaxDescription + " format:" + Format + " units:" + Units;
        }
        #endregion
    }
}
