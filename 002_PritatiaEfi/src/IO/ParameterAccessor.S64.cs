namespace Pritatia.Efi.IO
{
    public partial class ParameterAccessor
    {
        /// <summary>
        /// The 64-bit cell read as signed.
        /// </summary>
        public long ReadPritatiaS64(uint parameterId, int row = 0, int col = 0)
        {
            return (long)ReadPritatiaU64(parameterId, row, col);
        }
    }
}
