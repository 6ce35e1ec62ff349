/*
 * Wraps a 64-bit serial number with value equality, hexadecimal text conversion and implicit
 * conversions to and from ulong, so plain numbers can be passed where a SerialNumber is expected.
 * Zero is the invalid value and all ones the unknown default.
 */
using System;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi
{
    public class SerialNumber
    {
        private ulong _pritatiaSerialNumber;

        private const ulong UnknownSerialNumberValue = 0xFFFFFFFFFFFFFFFF;
        private const ulong InvalidSerialNumberValue = 0x0000000000000000;

        /// <summary>
        /// Invalid and Default build a new instance on each get, so compare them with == rather
        /// than by reference.
        /// </summary>
        public static SerialNumber Invalid
        {
            get
            {
                return new SerialNumber(InvalidSerialNumberValue);
            }
        }

        public static SerialNumber Default
        {
            get
            {
                return new SerialNumber(UnknownSerialNumberValue);
            }
        }

        public SerialNumber(ulong serial)
        {
            _pritatiaSerialNumber = serial;
        }

        public ManufacturingFacilities Manufacturer
        {
            get
            {
                // The top byte is the manufacturer code: 0x12000000000000AB gives 0x12.
                return (ManufacturingFacilities)(_pritatiaSerialNumber >> 56);
            }
        }

        public static implicit operator UInt64(SerialNumber s)
        {
            // A null argument throws NullReferenceException here.
            return s._pritatiaSerialNumber;
        }

        public static implicit operator SerialNumber(ulong s)
        {
            return new SerialNumber(s);
        }

        public static bool operator ==(SerialNumber lhs, SerialNumber rhs)
        {
            if ((object)lhs != null && (object)rhs != null)
            {
                // Return true if the fields match:
                return lhs._pritatiaSerialNumber == rhs._pritatiaSerialNumber;
            }
            // null == null
            return object.Equals(lhs, rhs);
        }

        public static bool operator !=(SerialNumber lhs, SerialNumber rhs)
        {
            return !(lhs == rhs);
        }

        public static SerialNumber Parse(string str)
        {
            // Reads up to 16 hex digits with no "0x" prefix, and more digits overflow and throw;
            // with the "X16" form from ToString the text round-trips.
            return new SerialNumber(ulong.Parse(str, System.Globalization.NumberStyles.HexNumber));
        }

        public override string ToString()
        {
            return _pritatiaSerialNumber.ToString("X16");
        }

        public string ToString(string format)
        {
            return _pritatiaSerialNumber.ToString(format);
        }

        public override bool Equals(object obj)
        {
            SerialNumber snum = obj as SerialNumber;
            if (snum != null)
            {
                return snum._pritatiaSerialNumber == _pritatiaSerialNumber;
            }
            // Unlike PritatiaUUID, a boxed number of the same value is not equal; only another
            // SerialNumber can match.
            return false;
        }

        public override int GetHashCode()
        {
            return _pritatiaSerialNumber.GetHashCode();
        }
    }
}
