namespace Pritatia.Efi.Database
{
    /// <summary>
    /// One named application setting stored as text in the user database.
    /// </summary>
    public class ApplicationDbSetting : IDbSingleTableObjectMapping
    {
        public ApplicationDbSetting()
        {
        }

        public ApplicationDbSetting(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [DbInsertOnlyField(true)]
        [DbFieldName("name")]
        public string Name { get; set; }

        [DbFieldName("value")]
        public string Value { get; set; }

        public string Table => "tblSettings";
    }
}
