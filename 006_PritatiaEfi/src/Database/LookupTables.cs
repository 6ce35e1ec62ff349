/*
 * Holds the table names of two lookup tables as string constants.
 */
namespace Pritatia.Efi.Database
{
    public static class LookupTables
    {
        public const string Languages = "luLanguages";
        public const string Locales = "luLocales";
    }
}
