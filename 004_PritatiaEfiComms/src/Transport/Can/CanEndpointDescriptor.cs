/*
 * Describes a CAN endpoint as a 32-bit id on top of the shared endpoint base. The low 11 bits hold
 * the serial, the three-argument constructor puts a CAN endpoint id from bit 11 upward, and the
 * sub-typed constructor puts a subtype in bits 24-31. The constructors pack these fields and
 * Serial and SubType unpack them. TryToProduct maps a subtype to a product. ToString formats the
 * endpoint for logs, together with any announcement bytes kept by SetExtendedBuffer.
 */
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Comms.Transport.Can
{
    public class CanEndpointDescriptor : EndpointDescriptor
    {
        /// <summary>
        /// Gives the source to the base as the id, then ORs the subtype into the top byte. For
        /// example, subtype 0x12 on a base id of 0x0805 gives 0x12000805, from which Serial reads 5
        /// and SubType reads 0x12.
        /// </summary>
        public CanEndpointDescriptor(short source, byte subtypeid) : base(EfiEndpointTypes.SubTypedDevice, (uint)source)
        {
            _Id |= (uint)subtypeid << 24;
        }

        /// <summary>
        /// Keeps everything after the first byte of the announce response, so a 4-byte payload
        /// leaves a 3-byte buffer. A null or one-byte payload leaves the buffer as it was.
        /// </summary>
        internal bool SetExtendedBuffer(byte[] entireAnnounceResponsePayload)
        {
            if (entireAnnounceResponsePayload != null && entireAnnounceResponsePayload.Length > 1)
            {
                ExtendedAnnoucementBuffer = new byte[entireAnnounceResponsePayload.Length - 1];
                Array.Copy(entireAnnounceResponsePayload, 1, ExtendedAnnoucementBuffer, 0, entireAnnounceResponsePayload.Length - 1);
            }

            return false;
        }

        /// <summary>
        /// Announce response bytes after the first one; stays null until SetExtendedBuffer receives
        /// more than one byte.
        /// </summary>
        public byte[]? ExtendedAnnoucementBuffer { get; protected set; }


        public CanEndpointDescriptor(EfiEndpointTypes type, short source) : base(type, (uint)source)
        {
        }

        /// <summary>
        /// Places the CAN endpoint id from bit 11 upward and keeps only the low 11 bits of the
        /// serial, so serial 0x0FFF is stored as 0x07FF. Id 1 with serial 5 gives 0x0805.
        /// </summary>
        public CanEndpointDescriptor(EfiEndpointTypes type, CanEndpointIds id, short serial) : base(type, (((uint)((byte)id)) << CanId.SourceIdPosition) | (uint)(serial & CanId.EndPointSerialMask))
        {
        }

        /// <summary>
        /// Low 11 bits of the id; the endpoint-id and subtype bits above them are masked off.
        /// </summary>
        public short Serial
        {
            get => (short)(_Id & CanId.EndPointSerialMask);
        }

        /// <summary>
        /// Reads bits 24-31, where the sub-typed constructor stores the subtype.
        /// </summary>
        public byte SubType
        {
            get => (byte)((_Id & 0xFF000000) >> 24);
        }

        public override TransportTypes Transport => TransportTypes.UsbCan;

        /// <summary>
        /// Maps only sub-typed devices. Any other endpoint type, and any subtype not listed, gives
        /// Products.Unknown. All four GDI subtypes map to the same product.
        /// </summary>
        public static Products TryToProduct(CanEndpointDescriptor descriptor)
        {
            if (descriptor.Type == EfiEndpointTypes.SubTypedDevice)
            {
                switch ((EfiEndpointSubTypes)descriptor.SubType)
                {
                    // These three subtypes break out of the switch and so also give
                    // Products.Unknown.
                    case EfiEndpointSubTypes.MsdNtkWbO2:
                    case EfiEndpointSubTypes.MsdNtk5Ch:
                    case EfiEndpointSubTypes.MsdNtkWbO2Ana:
                        {
                            break;
                        }
                    case EfiEndpointSubTypes.InjectorDrvr8Ch:
                        {
                            return Products.Inj8Ph;
                        }
                    case EfiEndpointSubTypes.Egt1Channel:
                        {
                            return Products.Egt1Channel;
                        }
                    case EfiEndpointSubTypes.Egt4Channel:
                        {
                            return Products.Egt4Channel;
                        }
                    case EfiEndpointSubTypes.Egt8Channel:
                        {
                            return Products.Egt8Channel;
                        }
                    case EfiEndpointSubTypes.CanBridge:
                        {
                            return Products.CanBridge;
                        }
                    case EfiEndpointSubTypes.TransCtrl:
                        {
                            return Products.TransControl;
                        }
                    case EfiEndpointSubTypes.TransCtrl_Gm:
                        {
                            return Products.TransControlGM6;
                        }
                    case EfiEndpointSubTypes.MsdCdi8:
                        {
                            return Products.MsdCdi8;
                        }
                    case EfiEndpointSubTypes.CanIo:
                        {
                            return Products.CanIo;
                        }
                    case EfiEndpointSubTypes.NosMini:
                        {
                            return Products.NosMini;
                        }
                    case EfiEndpointSubTypes.Gdi:
                    case EfiEndpointSubTypes.GdiVvt:
                    case EfiEndpointSubTypes.GdiPump:
                    case EfiEndpointSubTypes.GdiDiag:
                        {
                            return Products.Gdi;
                        }
                }
            }

            return Products.Unknown;
        }

        /// <summary>
        /// Software endpoints print as Unknown, the same as unrecognised types. Sub-typed devices
        /// print the name of their subtype.
        /// </summary>
        public override string ToString()
        {
            string type = "";
            switch (Type)
            {
                case EfiEndpointTypes.ECU:
                    type = "ECU";
                    break;
                case EfiEndpointTypes.DashOrHandheld:
                    type = "SW/Handheld";
                    break;

                case EfiEndpointTypes.SubTypedDevice:
                    type = $"SubTyped({(EfiEndpointSubTypes)this.SubType})";
                    break;
                case EfiEndpointTypes.Software:
                default:
                    type = "Unknown";
                    break;
            }

            string ret = $"CanEndPt[Type:{type},srcserial:{this.Serial}]";

            // Extended bytes are appended as dash-separated hex pairs, the way
            // BitConverter.ToString formats them, e.g. ext:01-A2.
            if (this.ExtendedAnnoucementBuffer != null && this.ExtendedAnnoucementBuffer.Length > 0)
            {
                ret += " ext:" + BitConverter.ToString(this.ExtendedAnnoucementBuffer);
            }

            return ret;
        }
    }
}
