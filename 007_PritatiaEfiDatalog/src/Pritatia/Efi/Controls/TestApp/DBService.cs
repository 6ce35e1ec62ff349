/*
 * Stores a math channel expression in the user database under a freshly generated uuid, passing
 * both values as command parameters.
 */
using System.Windows;
using Pritatia.Efi.Database;

namespace Pritatia.Efi.Controls.TestApp
{
    class DBService
    {
        private const string InsertItem = "insert into tblMathChannels (uuid, expression) values (@uuid, @expression)";
        public static void DBMiddleware(string expression)
        {
            using (var cmd = ((PritatiaDatabase)DatabaseProvider.Instance.GetDatabase<PritatiaUserDb>()).Connection.CreateCommand())
            {
                // Each call makes a new uuid, so inserting the same expression twice gives two
                // rows.
                var uuid = PritatiaUUID.New().ToString();
                cmd.CommandText = InsertItem;

                var uuidParam = cmd.CreateParameter();
                uuidParam.ParameterName = "@uuid";
                uuidParam.Value = uuid;
                cmd.Parameters.Add(uuidParam);

                var expressionParam = cmd.CreateParameter();
                expressionParam.ParameterName = "@expression";
                // A null expression is stored as an empty string, not a database null.
                expressionParam.Value = expression ?? string.Empty;
                cmd.Parameters.Add(expressionParam);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
