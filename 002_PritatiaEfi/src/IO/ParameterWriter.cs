/*
 * Writes typed parameter values into a stream in module byte order, at locations taken from a
 * translation table. VerifyAndMove, which ParameterReader also uses, checks the requested type and
 * the row and column against the table record, then positions the stream; every Write overload
 * calls it before writing. The bool and float overloads take the type from the record, so they
 * accept more than one storage form.
 */
using System;
using System.IO;
using Pritatia.Efi.HTL;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.IO
{
    public class ParameterWriter
    {
        private TranslationTable Htt { get; set; }
        private EndianessWriter _endianessWriter;

        /// <summary>
        /// Throws PritatiaSystemException with InvalidParameter when the type does not match or the
        /// index is out of range; otherwise sets the stream position to the element.
        /// </summary>
        internal static void VerifyAndMove(Stream baseStream, TranslationTable htt, Parameters parameterId, CoreTypes type, Int32 row, Int32 col)
        {
            var record = htt[parameterId];

            if (record.Type != type) throw new PritatiaSystemException(Errors.InvalidParameter, "Type Mismatch: req:" + type + " htl:" + record);

            // Row must be below Rows, and col below Columns.
            if (row >= record.Rows || col >= record.Columns)
                throw new PritatiaSystemException(Errors.InvalidParameter, "Out of bounds: req:[" + row + "][" + col + "] htl:" + record);

            // The offset is row-major. For example, with 2-byte elements, 10 columns and a
            // location of 100, row 2 and column 3 give 100 + 2*10*2 + 3*2 = 146.
            baseStream.Position = record.Location + row * record.Columns * PritatiaBitConverter.SizeOf(type) + col * PritatiaBitConverter.SizeOf(type);
        }

        public ParameterWriter(Stream target, TranslationTable htt)
        {

            Htt = htt;
            _endianessWriter = new EndianessWriter(target, PlatformTarget.Module);
        }

        public void Write(Parameters parameterId, bool value, int row = 0, int col = 0)
        {

            // Any record type passes the check here. Boolean32 records get a 32-bit 1 or 0, and
            // every other type gets a single byte.
            var type = Htt[parameterId].Type;
            VerifyAndMove(_endianessWriter.BaseStream, Htt, parameterId, type, row, col);

            if (type == CoreTypes.Boolean32)
            {
                _endianessWriter.Write((UInt32)(value ? 1 : 0));
                return;
            }

            _endianessWriter.Write((byte)(value ? 1 : 0));
        }


        public void Write(Parameters parameterId, byte value, int row = 0, int col = 0)
        {
            VerifyAndMove(_endianessWriter.BaseStream, Htt, parameterId, CoreTypes.U8, row, col);
            // A single byte needs no byte-order handling, so it goes straight to the base stream.
            _endianessWriter.BaseStream.WriteByte(value);
        }

        public void Write(Parameters parameterId, float value, int row = 0, int col = 0)
        {
            var writeValue = value;
            var type = Htt[parameterId].Type;

            VerifyAndMove(_endianessWriter.BaseStream, Htt, parameterId, type, row, col);


            // A record that is not Float is treated as fixed point, and the value is converted for
            // that record type before it is written.
            if (type != CoreTypes.Float)
            {
                writeValue = PritatiaBitConverter.ToPritatiaFp(value, type);
            }

            // The record type is passed along so the writer encodes writeValue in that type's
            // stored form.
            _endianessWriter.Write(writeValue, type);
        }

        public void Write(Parameters parameterId, UInt32 value, int row = 0, int col = 0)
        {

            VerifyAndMove(_endianessWriter.BaseStream, Htt, parameterId, CoreTypes.U32, row, col);
            _endianessWriter.Write(value);
        }

        public void Write(Parameters parameterId, UInt16 value, int row = 0, int col = 0)
        {
            VerifyAndMove(_endianessWriter.BaseStream, Htt, parameterId, CoreTypes.U16, row, col);
            _endianessWriter.Write(value);
        }

        public void Write(Parameters parameterId, UInt64 value, int row = 0, int col = 0)
        {
            VerifyAndMove(_endianessWriter.BaseStream, Htt, parameterId, CoreTypes.U64, row, col);
            _endianessWriter.Write(value);
        }
    }
}
