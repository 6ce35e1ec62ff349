// Stand-in for LibGIS.Net's Motorola S-record reader (S19/S28/S37), written from the calls in
// 009 SRecordStream.cs and 004 Endpoints/GDIBootloaderUpdate.cs.
namespace LibGIS.Net
{
    /// <summary>One record: S&lt;type&gt;, its address, data bytes and checksum byte.</summary>
    public class SRecordStructure
    {
        public int type;
        public uint address;
        public int dataLen;
        public byte[] data;
        public byte checksum;
    }

    /// <summary>Reads one record per line. Status: 0 = record read, 1 = end of input, 2 = malformed line,
    /// 3 = checksum mismatch; Read returns null whenever Status is not 0.</summary>
    public class SRecord
    {
        public int Status { get; private set; }

        public SRecordStructure Read(StreamReader reader)
        {
            string line;
            do
            {
                line = reader.ReadLine();
                if (line == null)
                {
                    Status = 1;
                    return null;
                }
                line = line.Trim();
            } while (line.Length == 0);

            Status = 2;
            if (line.Length < 4 || (line[0] != 'S' && line[0] != 's') || !char.IsDigit(line[1]) || line.Length % 2 != 0)
                return null;
            byte[] bytes;
            try
            {
                bytes = Convert.FromHexString(line.AsSpan(2));
            }
            catch (FormatException)
            {
                return null;
            }
            int type = line[1] - '0';
            int addrLen = type switch { 2 or 6 or 8 => 3, 3 or 7 => 4, 4 => -1, _ => 2 };
            int count = bytes[0];
            if (addrLen < 0 || count != bytes.Length - 1 || count < addrLen + 1)
                return null;

            var rec = new SRecordStructure { type = type, dataLen = count - addrLen - 1, checksum = bytes[bytes.Length - 1] };
            for (int i = 0; i < addrLen; i++)
                rec.address = (rec.address << 8) | bytes[1 + i];
            rec.data = bytes.AsSpan(1 + addrLen, rec.dataLen).ToArray();

            int sum = 0;
            for (int i = 0; i < bytes.Length - 1; i++)
                sum += bytes[i];
            if ((byte)~sum != rec.checksum)
            {
                Status = 3;
                return null;
            }
            Status = 0;
            return rec;
        }
    }
}
