using System;
using System.IO;
using Pritatia.Efi.HTL;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// Parameter stream writer using binary format.
    /// </summary>
    public class ParameterStreamWriter
    {
        CoreTypeWriter _binaryWriter;
        TranslationTable _htt;

        /// <summary>
        /// Constructs a new binary parameter stream writer
        /// </summary>
        /// <param name="htt">The source of Translation Records for parameters</param>
        /// <param name="stringOutputStream">The target stream : IParameterStreamProvider.Write()</param>
        public ParameterStreamWriter(TranslationTable htt, Stream stringOutputStream)
        {
            _htt = htt;
            // The output is written in host byte order.
            _binaryWriter = new CoreTypeWriter(stringOutputStream, PlatformTarget.Host);

            WriteHeader();
        }

        void WriteHeader()
        {
            throw new Exception("TODO");
        }

        /// <summary>
        /// Write a parameter
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        public void Write(Parameters id, float value)
        {
            // Each entry is written as the parameter id followed by the value, converted to fixed
            // point when the declared type is not Float.
            var record = _htt[id];
            var sz = value;
            if (record.Type != CoreTypes.Float)
            {
                sz = PritatiaBitConverter.ToPritatiaFp(value, record.Type);
            }

            _binaryWriter.Write(id);
            ((BinaryWriter)_binaryWriter).Write(sz);
        }

        /// <summary>
        /// Flushes the underlying writer.
        /// </summary>
        public void Flush()
        {
            _binaryWriter.Flush();
        }
    }
}
