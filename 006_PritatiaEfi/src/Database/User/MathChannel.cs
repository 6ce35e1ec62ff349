/*
 * Stores a user-defined math channel as a row of tblMathChannels: a label and an expression
 * string, keyed by a UUID marked with DbInsertOnlyField.
 */
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Db;
using System.Data.SQLite;
using System.Xml.Serialization;

namespace Pritatia.Efi.Database.User
{
    public class MathChannel : BaseDbObject, IDbSingleTableObjectMapping
    {
        public MathChannel()
        {
        }
        /// <summary>
        /// Sets only the label and the expression, leaving Id unassigned.
        /// </summary>
        public MathChannel(string label, string expression)
        {
            Label = label;
            Expression = expression;
        }

        [DbInsertOnlyField(true)]
        [DbFieldName("uuid")]
        public PritatiaUUID Id { get; set; }
        [PritatiaString(StringIds.Expression)]
        [DbFieldName("expression")]
        public string Expression { get; set; }
        [PritatiaString(StringIds.Name)]
        [DbFieldName("name")]
        public string Label { get; set; }

        #region Table Support
        public string Table => "tblMathChannels";
        #endregion

        public override string ToString()
        {
            // For example, label Boost and expression a*2 give "Boost[a*2]".
            return Label + "[" + Expression + "]";
        }
    }
}
