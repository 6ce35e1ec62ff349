namespace Pritatia.Efi.IO
{
    /// <summary>
    /// Running CRC-32 (reflected polynomial 0xEDB88320, start and final xor 0xFFFFFFFF): feed the
    /// bytes with Compute, read the result from CrcFinal.
    /// </summary>
    public class Crc32
    {
        private static readonly uint[] Table = MakeTable();
        private uint _crc = 0xFFFFFFFF;

        private static uint[] MakeTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        public void Compute(byte[] buffer, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                _crc = Table[(_crc ^ buffer[i]) & 0xFF] ^ (_crc >> 8);
            }
        }

        public uint CrcFinal => _crc ^ 0xFFFFFFFF;
    }
}
