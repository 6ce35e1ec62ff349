using System;
using Pritatia.Efi.Comms.Transport;

namespace Pritatia.Efi.Comms.Endpoints
{
	/// <summary>
	/// Event payload that pairs an endpoint descriptor with its transport and whether it came or
	/// went. Equality and hashing use only Availability and EndpointDescriptor, so two notices for
	/// the same endpoint on different transports compare equal.
	/// </summary>
	public class EndpointAvailableArgs : EventArgs, IEquatable<EndpointAvailableArgs>
	{
		/// <summary>
		/// Indicate availability of endpoint.
		/// </summary>
		public Availability Availability { get; protected set; }

		/// <summary>
		/// The available endpoint connection info.
		/// </summary>
		public EndpointDescriptor EndpointDescriptor { get; protected set; }

		/// <summary>
		/// Creates a new event argument using the specified endpoint.
		/// </summary>
		/// <param name="ep">The endpoint descriptor that describes how to connect to the available ecu/control module.</param>
		public EndpointAvailableArgs(EndpointDescriptor ep, ITransport transport)
			: this(ep, transport, Availability.Available)
		{ }

		/// <summary>
		/// Creates a new event argument using the specified endpoint and availability.
		/// </summary>
		/// <param name="ep">The endpoint descriptor that describes how to connect to the available ecu/control module.</param>
		/// <param name="availability">Indicates if this endpoint is new to the system or if it is an indication from the system that the endpoint has become unavailable.</param>
		public EndpointAvailableArgs(EndpointDescriptor ep, ITransport transport, Availability availability)
		{
			Availability = availability;
			EndpointDescriptor = ep;
			Transport = transport;
		}

		/// <summary>
		/// Gets the transport associated with this connection.
		/// </summary>
		public ITransport Transport { get; protected set; }

		/// <summary>
		/// Determines if the specified object is equivalent to this object.
		/// </summary>
		/// <param name="other">The object to compare this object to.</param>
		/// <returns>True if the other object is equal to this object, false if not.</returns>
		public bool Equals(EndpointAvailableArgs? other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Transport is left out of the comparison on purpose so that it stays consistent with
			// GetHashCode.
			return
					Availability == other.Availability &&
					EndpointDescriptor.Equals(other.EndpointDescriptor);
		}

		public override string ToString()
		{
			// The null-conditional keeps ToString usable when the descriptor is null, unlike
			// Equals and GetHashCode, which would throw in that case.
			return "EndPtEvnt:" + EndpointDescriptor?.ToString() + " avail?" + Availability.ToString();
		}

		public override int GetHashCode()
		{
			// XOR of the availability value with the descriptor hash, so equal args always hash
			// alike. A null descriptor throws here.
			return (int)Availability ^ EndpointDescriptor.GetHashCode();
		}
	}
}
