using System;
using System.IO;
namespace Pritatia.Efi.Objects
{
    /// <summary>
    /// Base type used for every commonly available pritatia efi object type;
    ///     - Confgiuration & calibration file objects,
    ///     - Configuration file header,
    ///     - Calibration file header,
    ///     - (legacy) file container magic,
    /// </summary>
    public abstract class PritatiaSystemObject
    {
        /// <summary>
        /// Packet header version - use it
        /// </summary>
        public const byte NextGenObjectContainerVersion = 0x0A;

        /// <summary>
        /// OID (we should really call these 'known well object types', or namespace them like we did with sensors..)
        /// </summary>
        public virtual SystemObjectId Type { get; protected set; }

        /// <summary>
        /// Invalid OID
        /// Cast to/from, and initialized to c# null
        /// </summary>
        public static readonly PritatiaSystemObject Invalid = null;

        /// <summary>
        /// type Ctor
        /// </summary>
        /// <param name="type">oid</param>
        public PritatiaSystemObject(SystemObjectId type)
        {
            Type = type;
        }
        /// <summary>
        /// Populate this object from a binary stream
        /// </summary>
        /// <param name="input">Stream that only contains the data for this object</param>
        public virtual void Deserialize(Stream input)
        {
        }

        /// <summary>
        /// Populate a binary stream with our data (the caller manages the stream)
        /// </summary>
        /// <param name="output"></param>
        public virtual void Serialize(Stream output)
        {
        }

        /// <summary>
        /// Easily identify us in test result diffs etc
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "HSO:" + Type.ToString();
        }
        /// <summary>
        /// preformance sensitive? just test the range of legacy ids... this just avoids a case-heavy enum type in preformance counting...
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool IsLegacyIcf(uint oid, byte version)
        {
            // Real parameter groups, other than NoParameterGroup, EfiConfiguration and
            // UserScratch, count as legacy only below the next-gen container version.
            bool isgroup = (((Sdk.ParameterGroups)oid) != Sdk.ParameterGroups.NoParameterGroup) && (Enum.IsDefined(typeof(Sdk.ParameterGroups), (Sdk.ParameterGroups)oid)) &&
                (((Sdk.ParameterGroups)oid) != Sdk.ParameterGroups.EfiConfiguration && ((Sdk.ParameterGroups)oid) != Sdk.ParameterGroups.UserScratch);
            bool ismagic_mismatch = false;
            if (isgroup == false)
            {
                // These fixed header values are treated as legacy whatever the version byte holds.
                ismagic_mismatch = (
                (oid == 0xbeefdead)
                || (oid == 0x3478bf)
                || (oid == 0x53997f)
                || (oid == 0xdeadbeef)
                || (oid == 0xdeedbeaf)
                );
            }
            return ((isgroup && (version < NextGenObjectContainerVersion)) || ismagic_mismatch);
        }

        public static bool IsValidVersion(byte version, SystemObjectId oid)
        {
            // A next-gen version byte is accepted for any oid, including InvalidOid.
            if (version == NextGenObjectContainerVersion)
                return true;
            if (oid == SystemObjectId.InvalidOid)
                return false;
            if (IsLegacyIcf((uint)oid, version))
            {
                // Legacy objects accept only versions 1 to 6.
                return ((version == 1 || version == 2 || version == 3 || version == 4 || version == 5 || version == 6) ? true : false);
            }
            return false;
        }
    }
    /// <summary>
    /// Object carrying the invalid oid
    /// </summary>
    class InvalidPritatiaObject : PritatiaSystemObject
    {
        internal InvalidPritatiaObject() : base(SystemObjectId.InvalidOid) { }
    }
    /// <summary>
    /// Class used to hold a packet with unknown contents
    /// </summary>
    public class RawObject : PritatiaSystemObject
    {
        public RawObject(SystemObjectId id) : base(id)
        {

        }
        /// <summary>
        /// wraps the input object stream 1:1
        /// </summary>
        /// <returns></returns>
        public byte[] ObjectBytes
        {
            get;
            internal set;
        }
    }

    /// <summary>
    /// this is a valid pritatia container, but an invalid opid
    /// </summary>
    public class UnknownPritatiaObject : PritatiaSystemObject
    {
        private readonly uint _type;
        private readonly uint _flags;
        private readonly uint _length;
        private readonly byte _version;
        private PritatiaSystemException? _hex;
        public PritatiaSystemException? PritatiaException
        {
            get
            {
                return _hex;
            }
            internal set
            {
                _hex = value;
                // Setting this to null throws, because the error code is read from the new value.
                Error = (Sdk.Errors)_hex.PritatiaErrorCode;
            }
        }

        public Sdk.Errors Error { get; internal set; }

        public UnknownPritatiaObject(uint type, uint flags, byte version, uint length) : base(PritatiaBitConverter.ToSystemId(type))
        {
            _type = type;
            _flags = flags;
            _length = length;
            _version = version;
            _hex = null;
            Error = Sdk.Errors.Success;
        }
        public uint ObjectId
        {
            get { return _type; }
        }
        public uint RawFlags
        {
            get { return _flags; }
        }
        public uint Length
        {
            get { return _length; }
        }
        public byte Version { get { return _version; } }

        public override string ToString()
        {
            string rv = "Unknown[t:" + _type.ToString() + "(" + (PritatiaBitConverter.ToSystemId(_type)).ToString() + ") l:" + _length.ToString() + " f:" + _flags.ToString() + " v:" + _version.ToString() + " Err:" + Error.ToString() + "]";
            if (_hex != null)
            {
                rv += "{" + _hex.Message + "}";
            }
            return rv;
        }
    }
}
