/*
 * Maps one row of tblChannels to an object. Each property's DbFieldName attribute names its
 * column, and XmlIgnore keeps label, tooltip and description out of XML serialization while Id is
 * written as an attribute. The boolean and scalar channel classes add their own columns on top of
 * these.
 */
using Pritatia.Efi.Sdk;
using System.Drawing;
using System.Xml.Serialization;
using Drawing = System.Drawing;

namespace Pritatia.Efi.Database.Objects
{
    public class Channel : BaseDbObject, IChannel, IDbSingleTableObjectMapping
    {
        #region Constants
        public static string TableSource = "tblChannels";
        #endregion

        public Channel()
        {
        }

        [XmlAttribute]
        [DbFieldName("id")]
        public Sdk.Channels Id { get; set; }

        [XmlIgnore]
        [PritatiaString(StringIds.Name)]
        [DbFieldName("label")]
        public string Label { get; set; }

        [XmlIgnore]
        [PritatiaString(StringIds.ToolTip)]
        [DbFieldName("tooltip")]
        public string Tooltip { get; set; }

        [XmlIgnore]
        [PritatiaString(StringIds.Description)]
        [DbFieldName("description")]
        public string Description { get; set; }

        [DbFieldName("color")]
        public Drawing.Color? Color { get; set; }

        #region IDbObject
        /// <summary>
        /// Table returns the shared TableSource value, so assigning TableSource changes it for
        /// every channel.
        /// </summary>
        public string Table { get { return TableSource; } }
        #endregion

        #region ToString
        public override string ToString()
        {
            // The text is the channel decoded by ChannelBitConverter from the numeric id, then the
            // enum name of the id, then the label.
            return "DbCh:" + ChannelBitConverter.ToChannel((uint)Id).ToString() + "(" + Id.ToString() + "):" + Label;
        }
        #endregion
    }
}
