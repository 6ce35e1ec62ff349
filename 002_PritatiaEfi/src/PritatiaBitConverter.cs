/*
 * Converts between the module's raw values and .NET values, and does so in three groups that share
 * no state. SizeOf, ToCTSType, DefaultCTS and ToCTS each switch on CoreTypes to give a field's
 * byte width, its .NET type, a zero default and its decoded value, with fixed-point values scaled
 * to floating point. The ToX translators turn raw numbers into enum members and fall back to an
 * Invalid-style member when the number is not defined. The endianness helpers swap byte order on
 * little-endian hosts, and because a swap is its own inverse each ModuleToHost method reuses its
 * HostToModule counterpart.
 */
using Pritatia.Efi.Calibration;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Pritatia.Efi
{
    public static class PritatiaBitConverter
    {
        /// <summary>
        /// 8 matches the largest width SizeOf returns, for the 64-bit and FloatChannel types, so a
        /// buffer of this size can hold any value that SizeOf gives a width for.
        /// </summary>
        public static int MaxTypeByteSize = 8;

        /// <summary>
        /// Gives the width in bytes of a raw value. Any type not listed, such as Undefined,
        /// FixedPoint13_3 or FixedPoint7_1, falls to the default and gives 0, so a caller should
        /// read 0 as "width unknown" rather than as an empty field.
        /// </summary>
        public static int SizeOf(CoreTypes type)
        {
            switch (type)
            {
                case CoreTypes.Boolean8:
                case CoreTypes.U8:
                case CoreTypes.S8:
                case CoreTypes.Enumeration8:
                case CoreTypes.Flags8:
                case CoreTypes.PritatiaEnum8:
                // FixedPoint4_Power2_Exponent2 is the only fixed-point type stored in one byte.
                case CoreTypes.FixedPoint4_Power2_Exponent2:
                    return 1;
                case CoreTypes.U16:
                case CoreTypes.S16:
                case CoreTypes.FixedPoint5_11:
                case CoreTypes.FixedPoint9_7:
                case CoreTypes.FixedPoint12_4:
                case CoreTypes.Enumeration16:
                case CoreTypes.Flags16:
                    return 2;
                case CoreTypes.Boolean32:
                case CoreTypes.U32:
                case CoreTypes.S32:
                case CoreTypes.Float:
                case CoreTypes.Enumeration32:
                case CoreTypes.Flags32:
                case CoreTypes.IoId:
                case CoreTypes.FixedPoint9_23:
                case CoreTypes.PritatiaEnum32:
                    return 4;
                case CoreTypes.U64:
                case CoreTypes.S64:
                case CoreTypes.Double:
                case CoreTypes.Enumeration64:
                // FloatChannel counts as 8 bytes because it holds a 4-byte float followed by a
                // 4-byte status, as SplitFloatChannel reads them.
                case CoreTypes.FloatChannel:
                case CoreTypes.Flags64:
                    return 8;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Picks the .NET type that a decoded value of each CoreTypes has. Every fixed-point type
        /// maps to float because its scaled integer is decoded to a fraction, and any type not
        /// listed, such as IoId, Flags64 or FloatChannel, throws NotImplementedException.
        /// </summary>
        public static Type ToCTSType(CoreTypes type)
        {
            switch (type)
            {
                case CoreTypes.Undefined:
                    return typeof(object);
                case CoreTypes.Boolean8:
                case CoreTypes.Boolean32:
                    return typeof(bool);
                case CoreTypes.U8:
                case CoreTypes.Flags8:
                case CoreTypes.Enumeration8:
                case CoreTypes.PritatiaEnum8:
                    return typeof(byte);
                case CoreTypes.S8:
                    return typeof(char);
                case CoreTypes.U16:
                case CoreTypes.Flags16:
                case CoreTypes.Enumeration16:
                    return typeof(ushort);
                case CoreTypes.S16:
                    return typeof(short);
                case CoreTypes.U32:
                case CoreTypes.Flags32:
                case CoreTypes.Enumeration32:
                case CoreTypes.PritatiaEnum32:
                    return typeof(uint);
                case CoreTypes.S32:
                    return typeof(int);
                case CoreTypes.U64:
                    return typeof(ulong);
                case CoreTypes.S64:
                case CoreTypes.Enumeration64:
                    return typeof(long);
                case CoreTypes.Float:
                    return typeof(float);
                case CoreTypes.Double:
                    return typeof(double);
                case CoreTypes.FixedPoint5_11:
                case CoreTypes.FixedPoint9_7:
                case CoreTypes.FixedPoint12_4:
                case CoreTypes.FixedPoint9_23:
                case CoreTypes.FixedPoint4_Power2_Exponent2:
                case CoreTypes.FixedPoint13_3:
                case CoreTypes.FixedPoint7_1:
                    return typeof(float);
                default:
                    throw new NotImplementedException($"ToCTSType({type})");
            }
        }

        /// <summary>
        /// Gives a boxed zero of the width for each type. Boolean types give false, FloatChannel
        /// gives a channel with value 0 and status 0, the four fixed-point types listed throw
        /// NotImplementedException, and Undefined or any other type throws SystemException.
        /// </summary>
        public static object DefaultCTS(CoreTypes type)
        {
            switch (type)
            {
                case CoreTypes.Boolean8:
                case CoreTypes.Boolean32:
                    return false;
                    
                case CoreTypes.U8: // Simple types are here
                case CoreTypes.Flags8: // We will let Container handle individual parsing of enums and confirm if whole flag is valid.
                case CoreTypes.S8:
                case CoreTypes.Enumeration8:
                case CoreTypes.PritatiaEnum8:
                    return (byte)0;
                case CoreTypes.U16:
                case CoreTypes.Enumeration16:
                case CoreTypes.Flags16:
                    return (ushort)0;
                case CoreTypes.S16:
                    return (short)0;
                case CoreTypes.U32: // Simple types are here
                case CoreTypes.IoId:
                case CoreTypes.Flags32: // We will let Container handle individual parsing of enums and confirm if whole flag is valid.
                case CoreTypes.Enumeration32:
                case CoreTypes.PritatiaEnum32:
                    return (uint)0;
                case CoreTypes.S32:
                    return (int)0;
                case CoreTypes.U64:
                case CoreTypes.Enumeration64:
                case CoreTypes.Flags64:
                    return (ulong)0;
                case CoreTypes.S64:
                    return (long)0;
                case CoreTypes.Float:
                    return (float)0.0;
                case CoreTypes.Double:
                    return (double)0.0;
                case CoreTypes.FloatChannel:
                    return new FloatChannel(0.0f, 0);
                case CoreTypes.FixedPoint5_11:
                case CoreTypes.FixedPoint9_7:
                case CoreTypes.FixedPoint12_4:
                case CoreTypes.FixedPoint9_23:
                    // These cases are caught here so that they do not reach the default branch and
                    // throw SystemException.
                    throw new NotImplementedException("TODO: Default map:" + type);
                case CoreTypes.Undefined:
                default:
                    throw new SystemException("Unsupported Type:" + type);
            }
        }

        /// <summary>
        /// Reads an 8-byte float channel from the buffer. The float comes from bytes
        /// offset..offset+3 and the status int from offset+4..offset+7, both in host byte order, so
        /// the buffer needs at least offset+8 bytes.
        /// </summary>
        public static float SplitFloatChannel(byte[] bytes, out int status, int offset = 0)
        {
            var val = BitConverter.ToSingle(bytes, offset);
            status = BitConverter.ToInt32(bytes, offset + 4);
            return val;
        }

        /// <summary>
        /// Does the same split but converts the float to T with Convert.ChangeType. For an integer
        /// T the value is rounded to the nearest integer with ties to even, so 2.5f gives 2, and a
        /// value that does not fit T throws OverflowException.
        /// </summary>
        public static T SplitFloatChannel<T>(byte[] bytes, out int status, int offset = 0)
        {
            var value = Convert.ChangeType(BitConverter.ToSingle(bytes, offset), typeof(T));
            status = BitConverter.ToInt32(bytes, offset + 4);
            return (T)value;
        }

        /// <summary>
        /// Decodes one value at the offset with BitConverter, which reads in host byte order, and
        /// returns it boxed. For Undefined or any type not listed, the CoreTypes value itself is
        /// returned rather than a decoded number.
        /// </summary>
        public static object ToCTS(byte[] bytes, CoreTypes type, int offset = 0)
        {
            switch (type)
            {
                case CoreTypes.Boolean8:
                case CoreTypes.Boolean32:
                    // For both boolean widths only the single byte at the offset is tested, and
                    // any nonzero value gives true.
                    return bytes[offset] != 0;
                case CoreTypes.U8: // Simple types are here
                case CoreTypes.Flags8: // We will let Container handle individual parsing of enums and confirm if whole flag is valid.
                case CoreTypes.S8:
                case CoreTypes.PritatiaEnum8:
                case CoreTypes.Enumeration8:
                    // S8 is returned as an unsigned byte like the other one-byte types, so 0xFF
                    // gives 255 and not -1.
                    return bytes[offset];
                case CoreTypes.U16:
                case CoreTypes.Flags16: // We will let Container handle individual parsing of enums and confirm if whole flag is valid.
                case CoreTypes.Enumeration16:
                    return BitConverter.ToUInt16(bytes, offset);
                case CoreTypes.S16:
                    return BitConverter.ToInt16(bytes, offset);
                case CoreTypes.U32: // Simple types are here
                case CoreTypes.Enumeration32:
                case CoreTypes.Flags32:
                case CoreTypes.IoId:
                case CoreTypes.PritatiaEnum32:
                    return BitConverter.ToUInt32(bytes, offset);
                case CoreTypes.S32:
                    return BitConverter.ToInt32(bytes, offset);
                case CoreTypes.U64:
                case CoreTypes.Enumeration64:
                case CoreTypes.Flags64:
                    return BitConverter.ToUInt64(bytes, offset);
                case CoreTypes.S64:
                    return BitConverter.ToInt64(bytes, offset);
                case CoreTypes.Float:
                    return BitConverter.ToSingle(bytes, offset);
                case CoreTypes.Double:
                    return BitConverter.ToDouble(bytes, offset);
                case CoreTypes.FloatChannel:
                    // Only the float half of a channel is returned, and its status word is not
                    // read; SplitFloatChannel reads both.
                    return BitConverter.ToSingle(bytes, offset);
                case CoreTypes.FixedPoint5_11:
                    // Fixed-point values are a signed raw integer divided by 2 to the power of the
                    // fraction bits. With 11 fraction bits, a raw 3072 gives 3072 / 2048 = 1.5.
                    return BitConverter.ToInt16(bytes, offset) / 2048.0f;
                case CoreTypes.FixedPoint9_7:
                    // With 7 fraction bits, a raw 320 gives 320 / 128 = 2.5.
                    return BitConverter.ToInt16(bytes, offset) / 128.0f;
                case CoreTypes.FixedPoint12_4:
                    // With 4 fraction bits, a raw 40 gives 40 / 16 = 2.5, which is the inverse of
                    // ToPritatiaFp.
                    return BitConverter.ToInt16(bytes, offset) / 16.0f;
                case CoreTypes.FixedPoint9_23:
                    // The divisor 8388608 is 2 to the power 23, so a raw 12582912 gives 1.5. This
                    // case divides in double and returns a boxed double, unlike the float results
                    // of the 16-bit fixed-point cases.
                    return (double)BitConverter.ToInt32(bytes, offset) / 8388608.0;
                case CoreTypes.Undefined:
                default:
                    return type;
            }
        }

        public static float FromPritatiaFp(byte[] buffer, CoreTypes type)
        {
            // Always decodes from offset 0 and unboxes the result as float. The type must
            // therefore be one for which ToCTS returns a boxed float, because unboxing any other
            // boxed type throws InvalidCastException.
            return (float)PritatiaBitConverter.ToCTS(buffer, type, 0);
        }

        /// <summary>
        /// Encodes the value as the scaled integer of the fixed-point types that ToCTS reads, for
        /// example 2.5 gives 40 for FixedPoint12_4. Other types return the value unchanged.
        /// </summary>
        public static float ToPritatiaFp(float value, CoreTypes type)
        {
            // The product is only rounded and is not clamped. For FixedPoint12_4, a value of 3000
            // gives 48000, which is outside the range of the 16-bit raw field, so a caller must
            // check the range before narrowing.
            switch (type)
            {
                case CoreTypes.FixedPoint5_11:
                    return MathF.Round(value * 2048.0f);
                case CoreTypes.FixedPoint9_7:
                    return MathF.Round(value * 128.0f);
                case CoreTypes.FixedPoint12_4:
                    return MathF.Round(value * 16.0f);
                case CoreTypes.FixedPoint9_23:
                    return MathF.Round(value * 8388608.0f);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Firmware Protocol outputs are downshifted by 4 bits, losing the major version information. However, Firmware
        /// only use their main version in all these cases, and zeros out their minor versions as they are mirroring
        /// the compiled PCB Hardware version. We can undo that shift if Hardware provides only 1 decimal place for
        /// its version (not 2 decimal places). :)
        /// </summary>
        /// <param name="fwVersion">Pritatia Shifted Firmware Timestamp</param>
        /// <returns>FirmwareVersion</returns>
        public static FirmwareVersion FromDb(uint fwVersion)
        {
            // Restores the four low bits that the module drops. For example, 0x123 becomes 0x1230,
            // the low nibble is always zero, and any bits in the top four positions of the input
            // are shifted out.
            return new FirmwareVersion(fwVersion << 4);
        }

        public static uint ToDb(FirmwareVersion fwVersion)
        {
            // Shifts the converted FirmwareVersion value right by four bits, which discards its
            // low nibble. For example, 0x1234 gives 0x123.
            return (uint)fwVersion >> 4;
        }

        public static uint ToUint32(Products product)
        {
            return (uint)product;
        }

        /// <summary>
        /// Enum.TryParse on a decimal string accepts any number, even one with no member, so
        /// Enum.IsDefined is what keeps out unknown codes; a code with no member gives Undefined.
        /// </summary>
        public static CoreTypes ToPritatiaType(byte type)
        {
            var val = CoreTypes.Undefined;
            if (Enum.TryParse(type.ToString(), out CoreTypes number))
            {
                if (Enum.IsDefined(typeof(CoreTypes), number))
                {
                    val = (CoreTypes)number;
                }
            }
            return val;
        }

        public static Version ToVersion(ushort pritatiaShortVersion)
        {
            // Uses the short value as the major version and sets the other parts to zero, so 5
            // gives 5.0.0.0.
            return new Version(pritatiaShortVersion, 0, 0, 0);
        }

        /// <summary>
        /// Translates a group number. If the number itself is not a member, it is retried with bits
        /// 16 to 19 set; for example, 0x12 is retried as 0xF0012, and that value is returned only
        /// if it is a member. Otherwise the result is Invalid.
        /// </summary>
        public static ParameterGroups ToGroup(uint group)
        {
            var val = ParameterGroups.Invalid;
            if (Enum.TryParse(group.ToString(), out ParameterGroups number))
            {
                if (Enum.IsDefined(typeof(ParameterGroups), number))
                {
                    val = (ParameterGroups)number;
                }
                else
                {
                    number |= (ParameterGroups)0xF0000;
                    if (Enum.IsDefined(typeof(ParameterGroups), number))
                    {
                        val = number;
                    }
                }
            }
            return val;
        }

        public static TEnum ToEnum<TEnum>(object objVal)
        {
            // Enum.Parse accepts the member name or a number in the value's string form. A numeric
            // string parses even when no member has that value, and any other text throws instead
            // of falling back.
            return (TEnum)Enum.Parse(typeof(TEnum), $"{objVal}");
        }

        public static TEnum ToEnum<TEnum>(uint enumVal)
        {
            return (TEnum)Enum.Parse(typeof(TEnum), $"{enumVal}");
        }

        /// <summary>
        /// Convert from number to appropriate type of Atomic enumerator ( channels or parameters ).
        /// </summary>
        /// <typeparam name="TAtomicEnum">Type of Atomic enumerator</typeparam>
        /// <param name="enumVal">number (either long or uint)</param>
        /// <returns>TAtomicEnum type</returns>
        /// <exception cref="Exception">If not of an Atomic type nor Channels or Parameters</exception>
        public static TAtomicEnum ToAtomic<TAtomicEnum>(object enumVal)
        {
            if (typeof(TAtomicEnum) == typeof(Sdk.Channels))
            {
                // The value goes through its string form, so any number type or numeric string
                // works. Channels are parsed as long and passed to ChannelBitConverter.ToChannel.
                return (TAtomicEnum)Convert.ChangeType(ChannelBitConverter.ToChannel(long.Parse(enumVal.ToString())), typeof(TAtomicEnum));
            }
            else if (typeof(TAtomicEnum) == typeof(Parameters))
            {
                // Parameters are parsed as uint, so a negative or non-numeric value throws here. A
                // number that is not defined gives PARAM_INVALID through ToParameter.
                return (TAtomicEnum)Convert.ChangeType(ToParameter(uint.Parse(enumVal.ToString())), typeof(TAtomicEnum));
            }
            throw new Exception("Only Atomic types, channels or parameters");
        }

        public static bool IsValidContainerFlags(uint flags)
        {
            const uint kLegacyUint32U32FlagMask = 7;
            // Only the values 0 to 7 pass, which means only the low three bits may be set; for
            // example, 8 gives false.
            return kLegacyUint32U32FlagMask >= flags;
        }

        public static bool IsFlagType(CoreTypes type)
        {
            // Only the four FlagsN types count; Enumeration and PritatiaEnum types do not.
            return type == CoreTypes.Flags8 ||
                type == CoreTypes.Flags16 ||
                type == CoreTypes.Flags32 ||
                type == CoreTypes.Flags64;
        }

        /// <summary>
        /// Translate from a number to enumerator of System Object Types
        /// </summary>
        /// <param name="typeId">number to translate</param>
        /// <returns>SystemObjectId type or SystemObjectId.InvalidOid if invalid number</returns>
        public static SystemObjectId ToSystemId(uint typeId)
        {
            // An undefined number falls back to InvalidOid rather than throwing.
            var val = SystemObjectId.InvalidOid;
            if (Enum.TryParse(typeId.ToString(), out SystemObjectId type))
            {
                if (Enum.IsDefined(typeof(SystemObjectId), type))
                {
                    val = type;
                }
            }
            return val;
        }

        /// <summary>
        /// Translate from byte to Enumlator of StringTableTypes.
        /// </summary>
        /// <param name="type">byte to translate</param>
        /// <returns>StringTableTypes type, or StringTableTypes.Invalid if invalid enumerator.</returns>
        public static StringTableTypes ToTableType(this byte type)
        {
            var val = StringTableTypes.Invalid;
            if (Enum.TryParse(type.ToString(), out StringTableTypes table))
            {
                if (Enum.IsDefined(typeof(StringTableTypes), table))
                {
                    val = table;
                }
            }
            return val;
        }

        /// <summary>Convert from nullable int to Parameter if valid.</summary>
        /// <param name="parameter">nullable int version of a parameter if there is one.</param>
        /// <returns>Nullable Parameter, if valid, otherwise null.</returns>
        public static Parameters? ToNullableParameter(int? parameter)
        {
            if (!parameter.HasValue)
            {
                return null;
            }
            // A negative int wraps when cast to uint, so -1 becomes 4294967295. That number is
            // then looked up like any other and gives PARAM_INVALID unless it is defined.
            return ToParameter((uint)parameter.Value);
        }

        public static Parameters ToParameter(int parameter)
        {
            return ToParameter((uint)parameter);
        }

        /// <summary>
        /// Follows the same TryParse and IsDefined check as the other translators. Any number with
        /// no member gives PARAM_INVALID, so the result is never an undefined value.
        /// </summary>
        public static Parameters ToParameter(uint parameter)
        {
            var val = Parameters.PARAM_INVALID;
            if (Enum.TryParse(parameter.ToString(), out Parameters type))
            {
                if (Enum.IsDefined(typeof(Parameters), type))
                {
                    val = type;
                }
            }
            return val;
        }

        /// <summary>
        /// An undefined unit-type number falls back to ScalarTypes.Undefined.
        /// </summary>
        public static ScalarTypes ToUnitType(int ut)
        {
            var val = ScalarTypes.Undefined;
            if (Enum.TryParse(ut.ToString(), out ScalarTypes scalarType))
            {
                if (Enum.IsDefined(typeof(ScalarTypes), scalarType))
                {
                    val = scalarType;
                }
            }
            return val;
        }

        public static ScalarUnits ToUnit(int u)
        {
            // Unlike the other translators, the fallback here is an ordinary member, Number,
            // rather than an invalid marker. An unknown unit code therefore cannot be told apart
            // from a real Number unit.
            var val = ScalarUnits.Number;
            if (Enum.TryParse(u.ToString(), out ScalarUnits scalarUnit))
            {
                if (Enum.IsDefined(typeof(ScalarUnits), scalarUnit))
                {
                    val = scalarUnit;
                }
            }
            return val;
        }

        public static Products ToProduct(ushort product) => ToProduct((uint)product);
        /// <summary>
        /// The cast keeps only the low 32 bits of the long, so 0x1_0000_0005 is looked up as 5.
        /// </summary>
        public static Products ToProduct(long product) => ToProduct((uint)product);
        public static Products ToProduct(int product) => ToProduct((uint)product);
        public static Products ToProduct(uint product)
        {
            // The value is parsed as an int, so a uint above int.MaxValue wraps to a negative
            // number before the lookup.
            var prod = (int)product;
            var val = Products.Invalid;
            if (Enum.TryParse(prod.ToString(), out Products type))
            {
                if (Enum.IsDefined(typeof(Products), type))
                {
                    val = type;
                }
            }
            return val;
        }

        /// <summary>
        /// Convert from number to Calibration state.
        /// </summary>
        /// <param name="state">number to convert</param>
        /// <returns>state or CalibrationState.Invalid if number doesn't match</returns>
        public static CalibrationState ToCalibrationState(int state)
        {
            // Follows the same TryParse and IsDefined check as the other translators, with Invalid
            // as the fallback for an unknown state number.
            var val = CalibrationState.Invalid;
            if (Enum.TryParse(state.ToString(), out CalibrationState calibState))
            {
                if (Enum.IsDefined(typeof(CalibrationState), calibState))
                {
                    val = calibState;
                }
            }
            return val;
        }

        public static Products ToProductFromLegacyDatalogOid(uint oid)
        {
            // ECUs transmit different oid on response to :T datalog start command:
            /*
             * Product     OID
             * Dominator   8778783
             * Sniper TBI  8888783
             * Terminator  9778783
            */
            if (oid == 8778783)
            {
                return Products.Dominator;
            }
            if (oid == 8888783)
            {
                return Products.SniperTbi;
            }
            if (oid == 9778783)
            {
                return Products.TerminatorX;
            }
            // Any OID other than these three gives Invalid.
            return Products.Invalid;
        }

        #region Endianess
        /// <summary>
        /// Broken out to handle endianess in case we work on little-endian platforms like Intel/AMD.
        /// </summary>
        /// <param name="value">Given value - Host usually is little-endian</param>
        /// <returns>Big-Endian version of value.</returns>
        public static uint HostToModuleOrder(uint value)
        {
            // On a little-endian host the bytes are reversed, so 0x11223344 becomes 0x44332211. On
            // a big-endian host the value already has the module's order and is returned as is.
            if (BitConverter.IsLittleEndian)
            {
                var temp = BitConverter.GetBytes(value);
                Array.Reverse(temp);
                return BitConverter.ToUInt32(temp, 0);
            }
            // Assume we are Module Ready Protocol.
            return value;
        }

        /// <summary>
        /// Gets the bytes of the swapped value in host order. On a little-endian host, 0x11223344
        /// therefore gives the bytes 11 22 33 44, which is the value in big-endian order.
        /// </summary>
        public static byte[] HostToModuleOrderBytes(uint value) => BitConverter.GetBytes(HostToModuleOrder(value));

        /// <summary>
        /// Reversing the bytes twice restores the value, so one routine serves both directions.
        /// </summary>
        public static uint ModuleToHostOrder(uint value) => HostToModuleOrder(value);
        public static byte[] ModuleToHostOrderBytes(uint value) => BitConverter.GetBytes(HostToModuleOrder(value));

        public static ulong HostToModuleOrder(ulong rtc)
        {
            // This is the 8-byte form of the same swap. On a little-endian host all eight bytes
            // are reversed.
            if (BitConverter.IsLittleEndian)
            {
                var temp = BitConverter.GetBytes(rtc);
                Array.Reverse(temp);
                return BitConverter.ToUInt64(temp, 0);
            }
            return rtc;
        }
        public static byte[] HostToModuleOrderBytes(ulong value) => BitConverter.GetBytes(HostToModuleOrder(value));
        public static ulong ModuleToHostOrder(ulong value) => HostToModuleOrder(value);
        public static byte[] ModuleToHostOrderBytes(ulong value) => BitConverter.GetBytes(ModuleToHostOrder(value));

        public static ushort HostToModuleOrder(ushort value)
        {
            // This is the 2-byte form of the swap, so 0x1122 becomes 0x2211 on a little-endian
            // host.
            if (BitConverter.IsLittleEndian)
            {
                var temp = BitConverter.GetBytes(value);
                Array.Reverse(temp);
                return BitConverter.ToUInt16(temp, 0);
            }
            return value;
        }
        public static ushort ModuleToHostOrder(ushort value) => HostToModuleOrder(value);

        public static float HostToModuleOrder(float value)
        {
            // Reverses the four bytes of the float's bit pattern. The result is another float that
            // holds the module's byte order, not a numeric conversion.
            if (BitConverter.IsLittleEndian)
            {
                var temp = BitConverter.GetBytes(value);
                Array.Reverse(temp);
                return BitConverter.ToSingle(temp, 0);
            }
            return value;
        }
        public static float ModuleToHostOrder(float value) => HostToModuleOrder(value);
        #endregion

        /// <summary>
        /// Practical min/max values are stored as text, # or 0xAABB.
        /// </summary>
        /// <typeparam name="T">Type to parse</typeparam>
        /// <param name="input">string</param>
        /// <param name="defaultLimit">default</param>
        /// <returns>default type T or number in string format</returns>
        public static T ParseLimit<T>(string input, T defaultLimit)
        {
            // Any exception from parsing or conversion is caught, including format errors, null
            // input and overflow, and the default is returned instead. For example, "0xFFFF" read
            // as a byte overflows and gives defaultLimit.
            try
            {
                // Convert.ChangeType parses decimal text only, so a "0xAABB" limit is read as a
                // hexadecimal number first.
                if (input != null && input.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    // The hex digits after the prefix are read as ulong and then narrowed to T, so
                    // "0x10" gives 16.
                    return (T)Convert.ChangeType(Convert.ToUInt64(input, 16), typeof(T));
                }
                // Decimal text is converted with Convert.ChangeType, which uses the current
                // culture, so the decimal separator depends on the thread's culture settings.
                return (T)Convert.ChangeType(input, typeof(T));
            }
            catch
            {
            }
            return defaultLimit;
        }

        /// <summary>
        /// Practical min/max values are stored as text, # or 0xAABB.
        /// </summary>
        /// <param name="input">string input</param>
        /// <returns>float.MinValue or number in string format</returns>
        public static float ParseLimit(string input)
        {
            // Null fails parsing and returns float.MinValue, which callers must treat as "no
            // limit".
            return ParseLimit(input, float.MinValue);
        }

        public static ReleaseType ToReleaseType(string relType)
        {
            var type = ReleaseType.Unknown;
            // Accepts a member name in any letter case or a numeric string. Because a numeric
            // string parses even without a matching member, IsDefined rejects unknown numbers and
            // the result falls back to Unknown.
            if (Enum.TryParse(relType, ignoreCase: true, out ReleaseType releasetype))
            {
                if (Enum.IsDefined(releasetype))
                {
                    type = releasetype;
                }
            }
            return type;
        }

        public static ReleaseType ToReleaseType(int relType)
        {
            const byte mask = (byte)0xFF; // Lowest byte is type.
            // The higher bytes are cleared before the lookup, so 0x0102 is looked up as 2.
            relType = relType & mask;
            var type = ReleaseType.Unknown;
            if (Enum.TryParse(relType.ToString(), out ReleaseType releasetype))
            {
                if (Enum.IsDefined(releasetype))
                {
                    type = releasetype;
                }
            }
            return type;
        }

        public static bool IsEnumeration(CoreTypes pritatiaType)
        {
            // The test uses numeric ranges, so it depends on the order in which CoreTypes declares
            // its values. Any member whose value lies between Enumeration8 and Enumeration64, or
            // between PritatiaEnum8 and PritatiaEnum32, also counts as an enumeration.
            if (pritatiaType >= CoreTypes.Enumeration8 && pritatiaType <= CoreTypes.Enumeration64 ||
                pritatiaType >= CoreTypes.PritatiaEnum8 && pritatiaType <= CoreTypes.PritatiaEnum32)
            {
                return true;
            }
            return false;
        }
    }
}
