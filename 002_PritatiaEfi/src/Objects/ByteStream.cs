/*
 * Wraps a raw byte array as a system object whose serialized form is just those bytes, with no
 * header or length prefix.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Objects
{
    public class ByteStream : PritatiaSystemObject
    {
        public byte[] Bytes { get; private set; }

        public ByteStream(byte[] buffer) : base(SystemObjectId.ByteStreamOid)
        {
            Bytes = buffer;
        }

        internal ByteStream() : base(SystemObjectId.ByteStreamOid)
        { }

        public override void Deserialize(System.IO.Stream input)
        {
            // The buffer size comes from the stream's total Length, not from the bytes left, so
            // the input must hold only this object.
            this.Bytes = new byte[input.Length];
            input.Read( this.Bytes, 0, Bytes.Length );
        }

        public override void Serialize(System.IO.Stream output)
        {
            output.Write(Bytes, 0, Bytes.Length);
        }
    }
}
