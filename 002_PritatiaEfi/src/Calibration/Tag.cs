/*
 * Named, coloured tag mapped to tblTags, with its id in column uuid marked DbInsertOnlyField;
 * ToString gives "id: name, color".
 */
using Pritatia.Efi.Database;
namespace Pritatia.Efi.Calibration
{
    public class Tag : IDbSingleTableObjectMapping
    {

        public Tag() { }

        [DbInsertOnlyField]
        [DbFieldName("uuid")]
        public PritatiaUUID Id { get; set; }

        [DbFieldName("name")]
        public string Name { get; set; }

        [DbFieldName("color")]
        public string Color { get; set; }

        public string Table => "tblTags";

        public override string ToString()
        {
            return $"{Id}: {Name}, {Color}";
        }
    }
}
