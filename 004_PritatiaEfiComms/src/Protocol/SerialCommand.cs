using Pritatia.Efi.Sdk;
using Pritatia.Efi.Comms.Transport;
using Pritatia.Efi.Comms.Transport.Can;

namespace Pritatia.Efi.Comms.Protocol
{
    /// <summary>
    /// Builds the 32-bit command word of a transaction: the device type in the high-order byte, the
    /// command type (read, write, crc) in bits 20 to 23, and the command or parameter group in the
    /// low 20 bits. ECU commands that already fill the top byte (the FIRMWARE_ codes) go as they are.
    /// </summary>
    internal static class SerialCommand
    {
        internal enum DeviceType : byte
        {
            Unknown = 0x00,
            /// <summary>An ECU reached over CAN through the adapter.</summary>
            EcuCanExternal = (byte)CanEndpointIds.Ecu,
            SubTyped = (byte)CanEndpointIds.SubTyped,
        }

        /// <summary>
        /// The device type of the endpoint a stream talks to; Unknown for streams that are not CAN
        /// endpoint streams.
        /// </summary>
        internal static DeviceType GetDeviceType(Stream stream)
        {
            if (stream is TransportStream ts && ts._endpoint is CanEndpointDescriptor can)
            {
                switch (can.Type)
                {
                    case EfiEndpointTypes.ECU:
                        return DeviceType.EcuCanExternal;
                    case EfiEndpointTypes.SubTypedDevice:
                        return DeviceType.SubTyped;
                }
            }
            return DeviceType.Unknown;
        }

        internal static uint ToCommand(DeviceType device, uint command, CommandTypes type)
        {
            return ((uint)device << 24) | (((uint)type & 0xF) << 20) | (command & 0xFFFFF);
        }

        internal static uint ToCommand(DeviceType device, PritatiaModuleCommands command, CommandTypes type)
        {
            return ToCommand(device, (uint)command, type);
        }

        internal static uint ToCommand(DeviceType device, EcuCommands command)
        {
            uint cmd = (uint)command;
            return (cmd & 0xFF000000) != 0 ? cmd : ((uint)device << 24) | cmd;
        }

        internal static uint ToMemoryCommand(byte highOrderProtocolByte, ParameterGroups group, CommandTypes type)
        {
            return ToCommand((DeviceType)highOrderProtocolByte, (uint)group, type);
        }
    }
}
