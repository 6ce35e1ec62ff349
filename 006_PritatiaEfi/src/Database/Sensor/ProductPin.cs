/*
 * Maps a row with an id and a description to a pin object whose fields are set only inside this
 * assembly.
 */
namespace Pritatia.Efi.Database.Sensor
{
    public class ProductPin : IDbSingleTableObjectMapping
    {
        [DbFieldName("id")]
        public long Id { get; internal set; }

        [PritatiaString(StringIds.Description)]
        [DbFieldName("description")]
        public string Description { get; internal set; }

        public string Table => "tblParameterGroups";
    }
}
