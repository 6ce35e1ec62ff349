/*
 * Reads typed parameter values from a stream in module byte order, using a translation table to
 * find each value. Each typed read first calls ParameterWriter.VerifyAndMove, which checks the
 * requested type and the row and column against the parameter's record and then sets the stream
 * position. The endian-aware reader then reads the value at that position. ReadBytes does not
 * seek: it reads the record's full storage size from the current position.
 */
using System;
using System.IO;
using Pritatia.Efi.HTL;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.IO
{
    public class ParameterReader
    {
        /// <summary>
        /// Indexed by parameter id; the record it returns supplies the type, storage size,
        /// location, rows and columns.
        /// </summary>
        private TranslationTable Htt { get; set; }
        private EndianessReader _endianessReader;


        public ParameterReader(Stream source, TranslationTable htt)
        {
            // Multi-byte values are read in the module's byte order, not the host's.
            _endianessReader = new EndianessReader(source, PlatformTarget.Module); ;
            Htt = htt;
        }


        public byte[] ReadBytes(Parameters parameterId)
        {
            // No VerifyAndMove call here, so the bytes come from wherever the stream already
            // points.
            var buffer = new byte[Htt[parameterId].StorageSize];
            _endianessReader.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        public byte ReadPritatiaByte(Parameters parameterId, int row = 0, int col = 0)
        {
            ParameterWriter.VerifyAndMove(_endianessReader.BaseStream, Htt, parameterId, CoreTypes.U8, row, col);
            return _endianessReader.ReadByte();
        }

        public UInt32 ReadPritatiaU32(Parameters parameterId, int row = 0, int col = 0)
        {
            ParameterWriter.VerifyAndMove(_endianessReader.BaseStream, Htt, parameterId, CoreTypes.U32, row, col);

            return _endianessReader.ReadUInt32();
        }

        public UInt64 ReadPritatiaU64(Parameters parameterId, int row = 0, int col = 0)
        {
            ParameterWriter.VerifyAndMove(_endianessReader.BaseStream, Htt, parameterId, CoreTypes.U64, row, col);

            return _endianessReader.ReadUInt64();
        }

        public UInt16 ReadPritatiaU16(Parameters parameterId, int row = 0, int col = 0)
        {

            ParameterWriter.VerifyAndMove(_endianessReader.BaseStream, Htt, parameterId, CoreTypes.U16, row, col);

            return _endianessReader.ReadUInt16();
        }

        public float ReadPritatiaFloat(Parameters parameterId, int row = 0, int col = 0)
        {
            ParameterWriter.VerifyAndMove(_endianessReader.BaseStream, Htt, parameterId, CoreTypes.Float, row, col);

            return _endianessReader.ReadSingle();
        }

        public Int64 ReadPritatiaS64(Parameters parameterId, int row = 0, int col = 0)
        {
            ParameterWriter.VerifyAndMove(_endianessReader.BaseStream, Htt, parameterId, CoreTypes.S64, row, col);

            return _endianessReader.ReadInt64();
        }

        public float ReadPritatiaFixedPoint(Parameters parameterId, int row = 0, int col = 0)
        {
            // The type is taken from the record itself, so the type check in VerifyAndMove always
            // passes here; row and column are still checked against the bounds.
            var record = Htt[parameterId];
            var type = record.Type;

            ParameterWriter.VerifyAndMove(_endianessReader.BaseStream, Htt, parameterId, type, row, col);

            //fixed point values are stored reversed and swapped back before conversion
            var buffer = new byte[record.StorageSize];
            _endianessReader.Read(buffer,0,record.StorageSize);
            Array.Reverse(buffer);
            // The fixed-point type from the record tells the converter how to turn the reversed
            // bytes into a float.
            return PritatiaBitConverter.FromPritatiaFp(buffer, type);
        }
    }
}
