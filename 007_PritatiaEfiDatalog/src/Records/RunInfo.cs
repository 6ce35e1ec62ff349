using System;

namespace Pritatia.Efi.Datalog.Records
{
    /// <summary>
    /// The log's run descriptor (RecordIds.RunInfo). Stored as 54 bytes: log id (16), run type
    /// (int32), flags (int16), driver uuid (16), lane uuid (16), integers little endian.
    /// </summary>
    public class RunInfo
    {
        public const int Size = 54;

        /// <summary>
        /// Empty until the log has been imported as a run.
        /// </summary>
        public PritatiaUUID LogId { get; set; }
        public int RunType { get; }
        public RunInfoFlags Flags { get; }
        public PritatiaUUID DriverUuid { get; }
        public PritatiaUUID LaneUuid { get; }

        public RunInfo(byte[] record)
        {
            LogId = new PritatiaUUID(record[0..16]);
            RunType = BitConverter.ToInt32(record, 16);
            Flags = (RunInfoFlags)BitConverter.ToInt16(record, 20);
            DriverUuid = new PritatiaUUID(record[22..38]);
            LaneUuid = new PritatiaUUID(record[38..54]);
        }

        public byte[] ToArray()
        {
            var record = new byte[Size];
            LogId.ToByteArray().CopyTo(record, 0);
            BitConverter.GetBytes(RunType).CopyTo(record, 16);
            BitConverter.GetBytes((short)Flags).CopyTo(record, 20);
            DriverUuid.ToByteArray().CopyTo(record, 22);
            LaneUuid.ToByteArray().CopyTo(record, 38);
            return record;
        }
    }
}
