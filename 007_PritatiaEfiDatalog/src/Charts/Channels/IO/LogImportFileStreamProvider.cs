/*
 * Prepares an import directory and hands out files in it. The constructor writes a GZip-compressed
 * copy of the existing log as archive.hdl in the resource's directory, and a plain copy at the
 * resource's own path. Each GetStreamFor call then creates a new write-only file there, named
 * either for a source's timestamps or for a channel identifier.
 */
using System.IO;
using System.IO.Compression;
using Pritatia.Efi.Resources;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO;

/// <summary>
/// Special stream provider instance to manage importing the source file into a directory that gets packed
/// into a single file
/// </summary>
internal class LogImportFileStreamProvider : ITargetStreamProvider
{
    private string _rootPath;

    internal LogImportFileStreamProvider(string existinglogPath, IPritatiaResource datalogResource)
    {
        _rootPath = Path.GetDirectoryName(datalogResource.Location.LocalPath);
        // CreateNew throws if the file already exists, so an existing archive or resource file
        // stops construction.
        using (var output = new FileStream(Path.Combine(_rootPath, "archive.hdl"), FileMode.CreateNew))
        {
            using (var compressed = new GZipStream(output, CompressionLevel.Optimal))
            {
                using (var input = new FileStream(existinglogPath, FileMode.Open, FileAccess.Read))
                {
                    input.CopyTo(compressed);
                }
            }
        }

        using (var output = new FileStream(datalogResource.Location.LocalPath, FileMode.CreateNew))
        {
            using (var input = new FileStream(existinglogPath, FileMode.Open, FileAccess.Read))
            {
                input.CopyTo(output);
            }
        }
    }

    public Stream GetStreamFor(DatalogChannelSourceIdentifier chSrcId)
    {
        string name = $"{chSrcId}[TIME]";
        var fo = new FileStream(Path.Combine(_rootPath, name), FileMode.CreateNew,
            FileAccess.Write);
        return fo;
    }

    
    public Stream GetStreamFor(uint channel, DatalogChannelSourceIdentifier chSrcId)
    {
        // Only the low byte of the record id survives the cast, so 0x0123 becomes 0x23.
        ChannelIdentifier ci = new ChannelIdentifier(chSrcId.Product, chSrcId.Serial, channel,
            (byte)(chSrcId.RecordId & 0xFFFF));
        var fo = new FileStream(Path.Combine(_rootPath, ci.ToString()), FileMode.CreateNew,
            FileAccess.Write);
        return fo;
    }
}
