/*
 * Command-parameter keys that choose which fill FillTableCells performs.
 */
namespace Pritatia.Efi.Primitives.Tables
{
    public class FillOperations
    {
        public const string
            Values = "f",
            Rows = "r",
            Columns = "c";
    }
}
