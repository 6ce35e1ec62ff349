/*
 * Reads float channel values, each followed by its status when the header declares one.
 */
using System.IO;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public class ScalarReader : ChannelStreamReader<float>
{
    public ScalarReader(Stream input) : base(input)
    {
    }

    public override float Read(out int status)
    {
        float value = ReadSingle();
        status = ReadStatus();
        return value;
    }
}
