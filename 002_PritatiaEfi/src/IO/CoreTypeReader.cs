/*
 * Reads SDK-specific values from a stream: each method reads a primitive through the inherited
 * EndianessReader and converts it into a product, group, parameter, channel, type, firmware
 * version, UUID or calibration revision. The PlatformTarget given to the constructor, Host by
 * default, is passed to the base reader. Strings go through a separate StringStreamReader on the
 * same base stream.
 */
using Pritatia.Efi.Calibration;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using System.IO;

namespace Pritatia.Efi.IO
{
    public class CoreTypeReader : EndianessReader
    {
        public CoreTypeReader(Stream input,PlatformTarget source = PlatformTarget.Host) : base(input,source)
        {
        }

        public Products ReadProduct()
        {
            // Products take two bytes on the wire, which are widened to uint for the converter,
            // whereas groups, parameters and channels take four.
            return PritatiaBitConverter.ToProduct((uint)ReadUInt16());
        }

        public ParameterGroups ReadGroup()
        {
            return PritatiaBitConverter.ToGroup(ReadUInt32());
        }

        public int ReadEncodedStatus()
        {
            return Read7BitEncodedInt();
        }

        public PritatiaPathFlags ReadPathFlags()
        {
            return (PritatiaPathFlags)ReadUInt32();
        }

        public Parameters ReadParameter()
        {
            return PritatiaBitConverter.ToParameter(ReadUInt32());
        }

        public FirmwareVersion ReadFirmwareVersion()
        {
            return new FirmwareVersion(ReadUInt32());
        }

        public PritatiaUUID ReadUUID()
        {
            return new PritatiaUUID(ReadBytes(16));
        }

        public CalibrationRevision ReadRevision()
        {
            // The revision layout is the 16 UUID bytes followed by an 8-byte Int64.
            return new CalibrationRevision (new PritatiaUUID(ReadBytes(16)), ReadInt64());
        }

        public Sdk.Channels ReadChannel()
        {
            return ChannelBitConverter.ToChannel(ReadUInt32());
        }

        public CoreTypes ReadType()
        {
            return PritatiaBitConverter.ToPritatiaType(ReadByte());
        }

        public string ReadPritatiaString(out StringIds strId)
        {
            StringStreamReader reader = new StringStreamReader(BaseStream);

            StringIds readId = StringIds.Invalid;
            string theString = null;
            // The handler keeps the last id and text raised; if ReadNext raises nothing, the
            // caller gets null and StringIds.Invalid.
            reader.NextString += (StringIds id, string str) => { readId=id; theString = str; };

            reader.ReadNext();

            strId = readId;
            return theString;
        }

    }
}
