/*
 * Registers a system object under the datalog container id. Serialize and Deserialize pass
 * straight to the base class and add no fields, so Id is neither written nor read here.
 */
using System;
using System.IO;
using System.Reflection.PortableExecutable;

using Pritatia.Efi.Sdk;
using Pritatia.Efi.Database;

namespace Pritatia.Efi.Objects
{
    /// <summary>
    /// This Object is Deprecated.
    /// </summary>
    public class DatalogContainer : PritatiaSystemObject
    {
        public DatalogContainer() : base(SystemObjectId.DatalogContainerOid)
        {}

        // Primary key in SystemObject Database
        public PritatiaUUID Id { get; private set; }
        public override void Deserialize(Stream input)
        {
            base.Deserialize(input);
        }

        public override void Serialize(Stream output)
        {
            base.Serialize(output);
        }
    }
}
