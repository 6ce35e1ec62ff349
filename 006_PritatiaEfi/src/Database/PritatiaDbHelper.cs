/*
 * Opens and inspects SQLite databases through the general IDbConnection interface.
 * IsDbSynchronized, GetCoreVersion and GetUserVersion each act only on a connection that is
 * already open and is a SQLiteConnection. In any other case they return a fallback value without
 * touching the connection. CreateConnection builds the connection but does not open it, so the
 * caller must open it before using the discovery methods.
 */
using Pritatia.Efi;
using System;
using System.Data;
using System.Data.SQLite;

namespace Pritatia.Efi.Database
{
  internal static class PritatiaDbHelper
  {
    #region Constants

    internal const int UnknownVersion = -1;

    #endregion

    #region DB Discovery

    /*
     * This determines if a connection is synchronized
     * (works for file-based connections as well as in-memory connections)
     * */
    internal static bool IsDbSynchronized(IDbConnection connection)
    {
      bool synced = false;

      if ((connection.State == ConnectionState.Open) && (connection is SQLiteConnection))
      {
        using (var command = connection.CreateCommand())
        {
          command.CommandText = "pragma compile_options;";

          using (var reader = command.ExecuteReader())
          {
            if (reader.Read() == true)
            {
              synced = true;
            }
          }    
        }
      }

      return synced;
    }   

    internal static Version GetCoreVersion(IDbConnection connection)
    {
      // A new Version() is 0.0, and it is returned unchanged when the connection is closed or is
      // not SQLite.
      Version coreVer = new Version();

      if (connection is SQLiteConnection sq3Conn && (connection.State == ConnectionState.Open))
      {
        Version.TryParse(sq3Conn.ServerVersion, out coreVer);
      }

      return coreVer;
    }

    internal static int GetUserVersion(IDbConnection connection)
    {
      // -1 is returned for a closed or non-SQLite connection, so a database whose user_version is
      // 0 can still be told apart.
      int version = -1;

      //Only SQLite for now      
      if ((connection.State == ConnectionState.Open) && (connection is SQLiteConnection))
      {
        using (var command = connection.CreateCommand())
        {
          command.CommandText = "pragma user_version;";
         
          using (var reader = command.ExecuteReader())
          {
            if (reader.Read() == true)
            {
              version = Convert.ToInt32(reader["user_version"]);
            }
          }
        }
      }

      return version;
    }

    #endregion 

    public static IDbConnection CreateConnection(Uri location, bool readOnly = false)
    {
      var connStr = new SQLiteConnectionStringBuilder()
      {
        Version = 3,
        DataSource = location.IsAbsoluteUri ? location.LocalPath : location.ToString(),
        ForeignKeys = true,
        ReadOnly = readOnly,
        DefaultTimeout = 5 //Max 5 seconds to lock before timing out      
      };
      return new SQLiteConnection(connStr.ConnectionString);
    }
  }
}
