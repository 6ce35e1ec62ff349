/*
 * Maps a row of tblParameterGroups to a group id, its description text and the parameter id it
 * belongs to, all set only inside this assembly.
 */
namespace Pritatia.Efi.Database.Objects
{
    public class ICFDescription : IDbSingleTableObjectMapping
    {
        [DbFieldName("id")]
        public Sdk.ParameterGroups Id { get; internal set; }

        [PritatiaString(StringIds.Description)]
        [DbFieldName("description")]
        public string Description { get; internal set; }

        [DbFieldName("parameterId")]
        public Sdk.Parameters ParameterId { get; internal set; }

        public string Table => "tblParameterGroups";
    }
}
