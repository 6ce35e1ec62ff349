using System;

using Pritatia.Efi.Comms.Transport;

namespace Pritatia.Efi.Comms.Endpoints
{
    /// <summary>
    /// Abstract base class for notional endpoint descriptors.
    /// </summary>
    public abstract class EndpointDescriptor : IEquatable<EndpointDescriptor>
    {
        protected uint _Id;

        /// <summary>
        /// Design intent: this property allows a specific endpoint to override the default communications endpoint. (i.e. a CAN TesterPresentNode endpoint could override the default CAN communications endpoint with onw of it's own.)
        /// </summary>
        public abstract TransportTypes Transport { get; }

        public uint Id { get => _Id; }

        public EfiEndpointTypes Type { get; private set; }

        public EndpointDescriptor(EfiEndpointTypes type, uint id)
        {
            _Id = id;
            this.Type = type;            
        }

        /// <summary>
        /// temporary explicit cast operator. This hides the complexity of the endpoint ID to CAN Node CAN arbitration identifier conversion.
        /// </summary>
        /// <param name="ep"></param>
        /// <returns></returns>
        public static explicit operator short(EndpointDescriptor ep)
        {
            // The cast keeps only the low 16 bits of the id, so ids above 0xFFFF lose their high
            // bits and different endpoints can map to the same value.
            return (short)ep._Id;
        }

        public override string ToString()
        {
            // Id is padded to eight hex digits, e.g. 0x7E0 prints as 0x000007E0.
            return $@"EndPt[{Type}{this.Transport}|0x{_Id:X8}]";
        }

        public static bool operator ==(EndpointDescriptor lhs, EndpointDescriptor rhs)
        {
            // object.Equals handles null on either side, so two null descriptors compare equal and
            // one null never throws.
            return object.Equals(lhs, rhs);
        }
        public static bool operator !=(EndpointDescriptor lhs, EndpointDescriptor rhs)
        {
            return !object.Equals(lhs, rhs);
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null))
                return false;

            //This is safe because reference equality implies *value* equality.
            if (object.ReferenceEquals(obj, this))
                return true;

            EndpointDescriptor d = obj as EndpointDescriptor;
            return d is not null ? Equals(d) : false;
        }
        public override int GetHashCode()
        {
            // Hashes on the id alone, which stays consistent with Equals because equal endpoints
            // always share an id; the unchecked cast maps ids above int.MaxValue to negative
            // hashes.
            return (int)_Id;
        }

        #region implementation of IEquatable<EndpointDescriptor>

        public virtual bool Equals(EndpointDescriptor other)
        {
            if (object.ReferenceEquals(other, default(EndpointDescriptor)))
                return false;

            // Equality needs both id and kind; Transport plays no part, so endpoints differing
            // only in transport compare equal.
            return other._Id.Equals(this._Id) && other.Type == this.Type;
        }

        #endregion
    }
}
