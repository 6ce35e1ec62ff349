/*
 * Once the base constructor parses the header, each Read fills a type-sized buffer, reads any
 * status, then converts the bytes to an object.
 */
using System.IO;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public class CTSChannelStreamReader : ChannelStreamReader<object>
{
    private byte[] _buffer;

    public CTSChannelStreamReader(Stream input) : base(input)
    {
        _buffer = new byte[PritatiaBitConverter.SizeOf(Type)];
    }

    public override object Read(out int status)
    {
        Read(_buffer, 0, _buffer.Length);
        status = ReadStatus();
        return PritatiaBitConverter.ToCTS(_buffer, Type);
    }
}
