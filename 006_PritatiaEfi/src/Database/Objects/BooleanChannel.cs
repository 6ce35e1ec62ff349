/*
 * Describes a two-state channel. The ORM fills the text shown for zero and for non-zero, and the
 * boolean unit kind, from their columns alongside the base channel fields.
 */
namespace Pritatia.Efi.Database.Objects
{
    public class BooleanChannel : Channel
    {


        #region ORM
        [DbFieldName("zero")]
        public string False { get; internal set; }

        [DbFieldName("nonZero")]
        public string True { get; internal set; }

        [DbFieldName("unitId")]
        public Sdk.BooleanUnits Units { get; internal set; }
        #endregion

        #region ToString
        public override string ToString()
        {
            // The text is the id, label, both state texts and the unit kind, for example "5:Fan:
            // true=>On false=>Off type:OnOff".
            return Id.ToString() + ":" + Label + ": true=>" + True + " false=>" + False + " type:" + Units.ToString();
        }
        #endregion
    }
}
