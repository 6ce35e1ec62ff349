namespace Pritatia.Efi.Resources.Locators
{
    using System;
    using System.IO;

    using Pritatia.Efi.Sdk;

    internal class DatalogLocator : IDatalogLocator
    {
        private string _rootPath;

        internal DatalogLocator()
        {
            _rootPath = Path.Combine(LocatorProvider.Instance.PritatiaDataRootPath, "hdl");
            Directory.CreateDirectory(_rootPath);
        }

        /// <summary>
        /// Get a path the datalog by id
        /// </summary>
        /// <param name="id"><see cref="PritatiaUUID"/></param>
        /// <returns>a Uri</returns>
        public IPritatiaResource Locate( PritatiaUUID id)
        {
            string fileName = $"{id}.hdl";
            // Each datalog lives in a folder named after its id, e.g. id X gives "hdl/X/X.hdl".
            return new DatalogResource(new Uri(Path.Combine(_rootPath, id.ToString(), fileName)));
        }

        /// <summary>
        /// Get a path the datalog by id
        /// </summary>
        /// <param name="id"><see cref="PritatiaUUID"/></param>
        /// <param name="owner">The "owner" id</param>
        /// <returns></returns>
        public IPritatiaResource Locate( PritatiaUUID id, PritatiaUUID owner)
        {
            // The owner id is ignored, so the datalog path depends only on the datalog id.
            return Locate(id);
        }
    }
}
