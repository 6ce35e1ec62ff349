/*
 * Represents a firmware version packed into one 32-bit value: major in the top byte, minor in the
 * next byte, a 12-bit build and a 4-bit release nibble at the bottom. Versions come from component
 * numbers, from text such as "1.2.3a" via Parse, TryParse or FromPath, or from a legacy 32-bit
 * value whose hex digits are read as decimal. Equality, hashing and the integer conversions use
 * the packed bits, and the > and < operators also rank release types. CompareTo and Compatible
 * look only at the numeric parts.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi
{
    public class FirmwareVersion : IComparable<FirmwareVersion>
    {
        /// <summary>
        /// The uint constructor falls back to this value's bits when its input fails IsValid.
        /// </summary>
        public static FirmwareVersion Invalid = new FirmwareVersion(0, 0, 0, ReleaseType.All);
        public static FirmwareVersion MinVersion = new FirmwareVersion(0, 0, 0, ReleaseType.Unknown);
        public static FirmwareVersion MaxVersion =new FirmwareVersion(255, 255, 4095, ReleaseType.Unknown);
        /// <summary>
        /// Bit layout is major 24-31, minor 16-23, build 4-15 and release 0-3; the constructors
        /// mask each part, so an out-of-range number loses its high bits instead of spilling into a
        /// neighbouring field.
        /// </summary>
        private const UInt32 MajorMask = 0b11111111u << 24;
        private const int MajorPosition = 24;
        private const UInt32 MinorMask = 0b11111111 << 16;
        private const int MinorPosition = 16;
        private const UInt32 BuildMask = (UInt32)(0b111111111111 << 4);
        private const int BuildPosition = 4;
        private const UInt32 ReleaseMask = 0b1111;
        
        /// <summary>
        /// Parses the text between the first and last dot of the file name, so "fw.1.2.3a.bin"
        /// yields "1.2.3a". A path of two characters or fewer, a name with fewer than two dots, or
        /// text that Parse rejects gives Invalid, because any exception is swallowed.
        /// </summary>
        public static FirmwareVersion FromPath(string path)
        {
            var value = FirmwareVersion.Invalid;
            if (!string.IsNullOrEmpty(path) && path.Length > 2)
            {
                try 
                {
                    System.IO.FileInfo info = new System.IO.FileInfo(path);
                    var startIndex = info.Name.IndexOf('.') + 1;
                    var endIndex  = info.Name.LastIndexOf('.') - 1;
                    if (startIndex > 0 && endIndex > startIndex)
                    {
                        value = FirmwareVersion.Parse(info.Name.Substring(startIndex, endIndex-startIndex + 1));
                    }
                }
                catch {}
            }
            return value;            
        }

        /// <summary>
        /// Decodes through the uint constructor and returns IsValid of the input; when that is
        /// false, the outputs still get filled, holding the parts of Invalid.
        /// </summary>
        public static bool Split(UInt32 version, out byte major, out byte minor, out Int16 build, out ReleaseType release)
        {
            var result = false;
            try
            {
                var firmwareVersion = new FirmwareVersion(version);
                major = (byte)firmwareVersion.Major;
                minor = (byte)firmwareVersion.Minor;
                build = (Int16)firmwareVersion.Build;
                release = firmwareVersion.Release;
                result = FirmwareVersion.IsValid(version);
            }
            catch
            {
                major = 0;
                minor = 0;
                build = 0;
                release = ReleaseType.Unknown;
            }

            return result;
        }

        /// <summary>
        /// Any exception from Parse, a null string included, becomes false, with fwVersion left as
        /// Invalid.
        /// </summary>
        public static bool TryParse(string versionString, out FirmwareVersion fwVersion)
        {
            var result = false;
            fwVersion = FirmwareVersion.Invalid;
            try
            {
                fwVersion = Parse(versionString);
                result = true;
            }
            catch {}
            return result;
        }
        public static FirmwareVersion Parse(string versionString)
        {
            var strings = versionString.Split('.');
            // The pattern caps major at 99 and build at 999, but minor can reach 999 and is then
            // masked to 8 bits, so "1.300.5" becomes 1.44.5.
            var patern = @"^[0-9]{1,2}\.[0-9]{1,3}\.[0-9]{1,3}[aAbBdD]{0,1}$";
            Match m = Regex.Match(versionString, patern);
            if (m.Success && strings.Length == 3)
            {
                string majorStr = strings[0];
                string minorStr = strings[1];
                string buildStr = strings[2];
                if (majorStr.Length > 0 && minorStr.Length > 0 && buildStr.Length > 0)
                {
                    // The last character decides the release type; a trailing digit keeps Release
                    // and the build text as is, while a letter is stripped before Int32.Parse.
                    string releaseTypeStr = buildStr.Substring(buildStr.Length - 1, 1);
                    string buildStrCopy = buildStr;
                    ReleaseType releaseType = ReleaseType.Release;
                    if (releaseTypeStr == "a" || releaseTypeStr == "A")
                    {
                        releaseType = ReleaseType.Alpha;
                        buildStrCopy = buildStr.Substring(0, buildStr.Length-1);
                    }
                    else if (releaseTypeStr == "b" || releaseTypeStr == "B")
                    {
                        releaseType = ReleaseType.Beta;
                        buildStrCopy = buildStr.Substring(0, buildStr.Length-1);
                    }
                    else if (releaseTypeStr == "d" || releaseTypeStr == "D")
                    {
                        releaseType = ReleaseType.Development;
                        buildStrCopy = buildStr.Substring(0, buildStr.Length-1);
                    }
                    var build = Int32.Parse(buildStrCopy);
                    return new FirmwareVersion(Int32.Parse(majorStr), Int32.Parse(minorStr), build,releaseType);
                }
            }
            throw new PritatiaSystemException(Errors.SysInvalidData, "Invalid firmware version string:" + versionString);
        }
        /// <summary>
        /// Accepts only the release nibbles 0, 0xA, 0xB and 0xD, which the Release getter maps to
        /// named types, and needs a bit set outside the nibble, so 0x0000000A is invalid.
        /// </summary>
        public static bool IsValid(UInt32 version)
        {
            var releaseType = ReleaseMask & version;
            return ((releaseType == 0b1010 || releaseType == 0b1011 || releaseType ==0 || releaseType ==0b1101) && 
                   (version & ~ReleaseMask) != 0);
        }
        internal readonly UInt32 _version;

        /// <summary>
        /// System.Version reports an undefined Build as -1, which the build mask turns into 4095;
        /// the release is Unknown.
        /// </summary>
        public FirmwareVersion(System.Version version) : this(version.Major, version.Minor, version.Build) { }

        /// <summary>
        /// Reads the input as the legacy layout that ToLegecyString writes, where hex digits carry
        /// decimal numbers: 0x0102120A formats as "0102120A" and gives major 1, minor 2, build 120
        /// and nibble A. If any of the first seven hex digits is a letter, Int32.Parse throws and
        /// the value is kept bit for bit.
        /// </summary>
        public FirmwareVersion(UInt32 version)
        {
            if (IsValid(version))
            {
            try
                {
                    var str = version.ToString("X8");
                    int major = Int32.Parse(str.Substring(0,2));
                    int minor =  Int32.Parse(str.Substring(2,2));  
                    int build = Int32.Parse(str.Substring(4,3)); 
                    _version = (UInt32)((major << MajorPosition) & MajorMask);
                    _version |= (UInt32)((minor << MinorPosition) & MinorMask);
                    _version |= (UInt32)((build << BuildPosition) & BuildMask);
                    _version |= (version & ReleaseMask);
                }
                catch(Exception)
                {
                    _version = version;
                }
            }
            else
            {
                _version = (uint)FirmwareVersion.Invalid;
            }
        }

        public FirmwareVersion(int major, int minor, int build = 0) : this(major, minor, build, ReleaseType.Unknown) { }

        /// <summary>
        /// Goes through System.Version, so only major, minor and build count: 1.2.3a and 1.2.3
        /// compare as 0 here, although == and &gt; tell them apart.
        /// </summary>
        public int CompareTo(FirmwareVersion version)
        {
            System.Version otherVersion = version.ToSystemVersion();
            System.Version thisVersion = ToSystemVersion();
            return thisVersion.CompareTo(otherVersion);
        }

        /// <summary>
        /// Only the low four bits of the release type's numeric value are stored; the getter names
        /// just 0, 0xA, 0xB and 0xD and reports any other nibble as Unknown.
        /// </summary>
        public FirmwareVersion(int major, int minor, int build, ReleaseType type)
        {
            _version = (UInt32)((major << MajorPosition) & MajorMask);
            _version |= (UInt32)((minor << MinorPosition) & MinorMask);
            _version |= (UInt32)((build << BuildPosition) & BuildMask);
            _version |= ((byte)type & ReleaseMask);
        }

        private int MaskShiftRight(UInt32 mask, int rightShift)
        {
            return (int) ((_version & mask) >> rightShift);
        }
        public int Major { get { return (int) MaskShiftRight(MajorMask,MajorPosition); } }
        public int Minor { get { return (int) MaskShiftRight(MinorMask,MinorPosition); } }
        public int Build { get { return (int) MaskShiftRight(BuildMask,BuildPosition); } }
        public ReleaseType Release
        {
            get 
            {   
                var type = _version & ReleaseMask;
                if (type == 0b1010)
                {
                    return ReleaseType.Alpha;
                }
                else if (type == 0b1011)
                {
                    return ReleaseType.Beta;
                }
                else if (type == 0b1101)
                {
                    return ReleaseType.Development;
                }
                else if (type ==0)
                {
                    return ReleaseType.Release;
                }
                else
                {
                    return ReleaseType.Unknown;
                }
            }
        }   

        public System.Version ToSystemVersion()
        {
            return new System.Version(Major, Minor, Build, 0);
        }

        /// <summary>
        /// An Unknown release gets a "u" suffix, which Parse's pattern does not accept, so such
        /// strings cannot be parsed back.
        /// </summary>
        public override string ToString()
        {
            var str = $"{this.Major}.{this.Minor}.{this.Build}";
            switch (this.Release)
            {
                case ReleaseType.Alpha:
                    str += "a";
                    break;
                case ReleaseType.Beta:
                    str += "b";
                    break;
                case ReleaseType.Development:
                    str += "d";
                    break;
                case ReleaseType.Release:
                    break;
                default:
                    str += "u";
                    break;
            }
            return str;
        }

        /// <summary>
        /// Pads major and minor to two decimal digits and build to three, then appends the release
        /// type's numeric value in hex, which is the digit layout the uint constructor reads.
        /// </summary>
        public string ToLegecyString()
        {
            return $"0x{this.Major:00}{this.Minor:00}{this.Build:000}{((byte)this.Release):X}";
        }

        public override bool Equals(object obj)
        {
            return obj is FirmwareVersion && this._version == ((FirmwareVersion)obj)._version;
        }

        public override int GetHashCode()
        {
            return (int)this._version;
        }

        /// <summary>
        /// Ignores build and release: 1.2.3 and 1.2.900d are compatible, while 1.3.0 is not.
        /// </summary>
        public static bool Compatible(FirmwareVersion lhs, FirmwareVersion rhs)
        {
            return lhs.Major == rhs.Major && lhs.Minor == rhs.Minor;
        }

        public static bool Compatible(System.Version lhs, System.Version rhs)
        {
            return lhs.Major == rhs.Major && lhs.Minor == rhs.Minor;
        }

        /// <summary>
        /// A null on either side gives false. A higher major, minor or build wins through one
        /// unsigned comparison of the bits above the nibble. Only on a tie do release types rank,
        /// with Development below Alpha, below Beta, below Release. Unknown is never greater, and
        /// only Release beats it.
        /// </summary>
        public static bool operator > (FirmwareVersion lhs, FirmwareVersion rhs)
        {
            if ((object)lhs == null || (object)rhs == null)
                return false;
            // Compare Versions
            if ((lhs._version & ~ReleaseMask) > (rhs._version & ~ReleaseMask))
                return true;
            // Not Compare release type if Build + Minor + Major Not Equal
            else if ((lhs._version & ~ReleaseMask) == (rhs._version & ~ReleaseMask) && lhs.Release != rhs.Release)
            {
                // Compare by release type
                switch(lhs.Release)
                {
                    case ReleaseType.Unknown:
                        break;
                    case ReleaseType.Release:
                        return true;
                    case ReleaseType.Alpha:
                        return rhs.Release == ReleaseType.Development;
                    case ReleaseType.Beta:
                        return rhs.Release == ReleaseType.Alpha || rhs.Release == ReleaseType.Development;
                }
            }
            return false;
        }

        /// <summary>
        /// Swaps the operands of &gt;, so a null on either side also gives false.
        /// </summary>
        public static bool operator < (FirmwareVersion lhs, FirmwareVersion rhs)
        {
            return rhs > lhs; 
        }

        /// <summary>
        /// Compares the packed bits, release included; two nulls are equal, and a null and a
        /// non-null are not.
        /// </summary>
        public static bool operator == (FirmwareVersion lhs, FirmwareVersion rhs)
        {
            if ((object)lhs != null && (object)rhs != null)
            {
                return lhs._version == rhs._version;
            }
            return (object)lhs == (object)rhs;
        }

        public static bool operator !=(FirmwareVersion lhs, FirmwareVersion rhs)    
        {    
            return !(lhs == rhs);    
        }    
        public static implicit operator UInt32 (FirmwareVersion v)
        {
            return v._version;
        }
        public static implicit operator int (FirmwareVersion v)
        {
            return (int)v._version;
        }

        /// <summary>
        /// Uses the legacy decimal-digit reading, so casting the packed value of 1.0.16
        /// (0x01000100) yields 1.0.10.
        /// </summary>
        public static explicit operator FirmwareVersion(UInt32 v)
        {
            return new FirmwareVersion(v);
        }


    }

}
