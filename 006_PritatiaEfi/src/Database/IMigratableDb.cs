/*
 * Internal contract: migrate to a target, or create on a connection.
 */
using System.Data;

namespace Pritatia.Efi.Database
{
    internal interface IMigratableDb
    {
        void Migrate(int targetDb);
        void Create(IDbConnection newDbConnection);
    }
}
