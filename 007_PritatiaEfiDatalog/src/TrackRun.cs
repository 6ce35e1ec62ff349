using Pritatia.Efi.Database;

namespace Pritatia.Efi.Datalog
{
    /// <summary>
    /// A run made from an imported log, stored in the user database.
    /// </summary>
    public class TrackRun : IDbSingleTableObjectMapping, IPritatiaAutoRowId
    {
        public const string TableSource = "tblTrackRuns";
        public string Table => TableSource;

        [DbInsertOnlyField(true)]
        [DbFieldName("id")]
        public long? Id { get; set; }
        [DbFieldName("name")]
        public string Name { get; set; }
        [DbFieldName("run_type_id")]
        public int RunTypeId { get; set; }
        [DbFieldName("driver_uid")]
        public PritatiaUUID DriverId { get; set; }
        [DbFieldName("lane_uid")]
        public PritatiaUUID LaneId { get; set; }
        [DbFieldName("path")]
        public string Path { get; set; }
        [DbFieldName("notes")]
        public string Notes { get; set; }
    }

    /// <summary>
    /// Links an imported log (its id, also written into the log's run info) to its run and source.
    /// </summary>
    public class ImportedDatalog : IDbSingleTableObjectMapping
    {
        public const string TableSource = "tblImportedDatalogs";
        public string Table => TableSource;

        public ImportedDatalog(long runId, PritatiaUUID id, PritatiaUUID sourceId)
        {
            RunId = runId;
            Id = id;
            SourceId = sourceId;
        }

        [DbInsertOnlyField(true)]
        [DbFieldName("uuid")]
        public PritatiaUUID Id { get; set; }
        [DbFieldName("run_id")]
        public long RunId { get; set; }
        [DbFieldName("source_uid")]
        public PritatiaUUID SourceId { get; set; }
    }
}
