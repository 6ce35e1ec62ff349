
/*
 * Internal class with only an empty constructor and no state.
 */
namespace Pritatia.Efi.IO.Events
{
    internal class RunReader
    {

        public RunReader()
        {

        }
    }
}
