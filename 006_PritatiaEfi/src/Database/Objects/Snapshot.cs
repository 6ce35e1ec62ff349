using Pritatia.Efi.Sdk;
using System;
using System.Collections.Generic;

namespace Pritatia.Efi.Database.Objects
{
    /// <summary>
    /// Maps one saved calibration snapshot row.
    /// </summary>
    public class Snapshot : IDbSingleTableObjectMapping
    {
        public static string TableSource = "tblSnapshots";
        public string Table => TableSource;

        /// <summary>
        /// Id is a numeric row id, not a UUID, and is written on insert only.
        /// </summary>
        [DbInsertOnlyField(true)]
        [DbFieldName("id")]
        public long Id { get; internal set; }

        /// <summary>
        /// It's possible that the tuner takes some existing calibration and then
        /// does a save-as to a new device with the orignal snapshot. In that case
        /// the snapshost that is saved is based on another device. Thus the taker
        /// snapshot could either be the same or different. 
        /// </summary>
        [DbFieldName("calibration_uid")]
        public PritatiaUUID OriginalCalId { get; internal set; }

        [DbFieldName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Milliseconds since the Unix epoch; ToString converts it with FromUnixTimeMilliseconds.
        /// </summary>
        [DbFieldName("timestamp")]
        public long Timestamp { get; internal set; }

        /// <summary>
        /// Has no column attribute and stays null until set from inside this assembly, so callers
        /// of IcfHashes must handle null.
        /// </summary>
        internal Dictionary<ParameterGroups, string> _icfs = null;
        public Dictionary<ParameterGroups, string> IcfHashes => _icfs;

        public override string ToString()
        {
            var dtTimestamp = DateTimeOffset.FromUnixTimeMilliseconds(Timestamp);
            return $"Snapshot: {Description} @ {dtTimestamp} dbId:{Id} org calId:{OriginalCalId}";
        }
    }
}
