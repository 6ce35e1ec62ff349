/*
 * Converts channel bytes to float through the Transform delegate, which reads the buffer at the
 * given offset as a Scalar core type and casts the result.
 */
using System;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public class FloatChRW : IChannelReaderWriter<float>
{
    public Func<byte[], int, int, float> Transform
    {
        get {
            return (buffer, length, offset) =>
            {
                return (float)PritatiaBitConverter.ToCTS(buffer, CoreTypes.Scalar, offset);
            };
        } 
    }

    public float ReadNext(out int status)
    {
        status = 0;
        return 0.0f;
    }

    public void Write(byte[] buffer, int length, int offset = 0)
    {
        Transform(buffer, length, offset);
    }
}
