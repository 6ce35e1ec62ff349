/*
 * Gives the container object id a type that adds no state.
 */
using System.IO.Compression;

using Pritatia.Efi.Sdk;


namespace Pritatia.Efi.Objects
{
    public class Container : PritatiaSystemObject
    {
        public Container() : base(SystemObjectId.ContainerOid)
        {}
    }
}
