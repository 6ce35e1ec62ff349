/*
 * Endpoint descriptor for raw CAN traffic whose id packs a frame id with two flags: bit 2 marks an
 * extended id, bit 1 a remote request, and the frame id is shifted into bits 3-31.
 */
using Pritatia.Efi.Comms.Endpoints;
using System.Runtime.CompilerServices;

namespace Pritatia.Efi.Comms.Transport.Can
{
    public class RawCanEndpointDescriptor : EndpointDescriptor
    {
        public uint Id
        {
        	get
			{
                return _Id;
			}
            set
            {
            	_Id = value;
            }
        }

        public RawCanEndpointDescriptor(EfiEndpointTypes type, uint id)
            : base(EfiEndpointTypes.Any, id)
        {
            _Id = id;
        }

        public override TransportTypes Transport => TransportTypes.UsbCan;

        public bool IsExtendedId
        {
        	get { return (_Id & 0x00000004) > 0;  }
        }

		public bool IsRemoteTransmitRequest
		{
			get { return (_Id & 0x00000002) > 0;  }
		}
		
		/// <summary>
		/// For example, SetId(0x123, true, false) gives (0x123 &lt;&lt; 3) | 4 = 0x91C. The top
		/// three bits of frameId are shifted out.
		/// </summary>
		public void SetId(uint frameId, bool extended, bool rtr)
		{
			uint id = 0;
			if (extended)
				id |= 0x00000004;
			if (rtr)
				id |= 0x00000002;
			id |= (frameId << 3) & 0xFFFFFFF8;
			_Id = id; 
		}
		
		/// <summary>
		/// A standard (11-bit) frame id without RTR.
		/// </summary>
		public void SetId(uint frameId) => SetId(frameId, false, false);

		/// <summary>
		/// Equality is by reference, so two descriptors with the same Id are distinct keys in a set
		/// or dictionary.
		/// </summary>
		public override bool Equals(object? obj) => RuntimeHelpers.Equals(this, obj);

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    }
}
