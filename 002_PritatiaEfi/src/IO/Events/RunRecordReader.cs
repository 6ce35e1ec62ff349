using Pritatia.Efi.IO;
using Pritatia.Efi.Text;

namespace Pritatia.Efi.IO.Events
{
    /// <summary>
    /// Has no members beyond an empty constructor.
    /// </summary>
    internal class RunRecordReader
    {

        public RunRecordReader()
        {

        }
    }
}
