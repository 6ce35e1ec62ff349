/*
 * Resolves database resources either under the data root's db folder, which is created on
 * construction, or from a db folder beside the executing assembly, depending on the disposition.
 * The version-range overload builds a file resource from the database name alone and does not
 * consult either version.
 */
using System;
using System.IO;

using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Resources.Locators
{
    internal class DatabaseLocator : IDatabaseLocator
    {
        private string _installedRoot;

        /// <summary>
        /// Instatiate
        /// </summary>
        internal DatabaseLocator()
        {
            _installedRoot = System.IO.Path.Combine(LocatorProvider.Instance.PritatiaDataRootPath, "db");
            Directory.CreateDirectory(_installedRoot);
        }

        ///<inheritdoc cref="IDatabaseLocator.Locate(string, Version, Version)">
        public IPritatiaResource Locate(string databaseName, Version from, Version to)
        {
            //for now, what ever we put in is the name of the target database
            return new FileResource(new Uri(System.IO.Path.Combine(Directory.GetCurrentDirectory(), "db", databaseName + "TODO.sql"), UriKind.Relative), true);
        }

        ///<inheritdoc cref="IDatabaseLocator.Locate(string, DatabaseDisposition)">
        public IPritatiaResource Locate(string databaseName, DatabaseDisposition disposition = DatabaseDisposition.Installed)
        {

            string path = "";
            // Only Installed maps into the data root; every other disposition reads from the db
            // folder next to the executing assembly.
            if (disposition == DatabaseDisposition.Installed)
            {
                path = System.IO.Path.Combine(_installedRoot, databaseName);
            }
            else
            {
                //within the app/db directory
                FileInfo mb = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // If the assembly file has no parent directory the first argument is null, and
                // Path.Combine then throws ArgumentNullException.
                path = System.IO.Path.Combine(mb.Directory?.FullName, "db", databaseName);
            }

            return new DatabaseResource(new Uri(path));
        }
    }
}
