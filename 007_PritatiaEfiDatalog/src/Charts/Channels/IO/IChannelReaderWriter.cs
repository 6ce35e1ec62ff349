/*
 * Pairs raw byte writes with typed reads that report a status.
 */
namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

public interface IChannelReaderWriter<TCTSType>
{
    void Write(byte[] buffer, int length, int offset = 0);

    TCTSType ReadNext(out int status);
}
