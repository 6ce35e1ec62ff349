using System;

namespace Pritatia.Efi.Comms.Transport
{
  /// <summary>
  /// Stores event data when a transport has been announced, or removed.
  /// </summary>
  public class TransportAvailableEventArgs : EventArgs,IEquatable<TransportAvailableEventArgs>
  {
    internal TransportAvailableEventArgs(ITransport transport, Availability id,TransportManager tm)
    {
      Transport = transport;
      Availability = id;
      Manager = tm;
    }

    /// <summary>
    /// The transport that has delivered this message.
    /// </summary>
    public ITransport Transport { get; private set; }

    /// <summary>
    /// The availibility of this transport.
    /// </summary>
    public Availability Availability { get; private set; }

    /// <summary>
    /// The manager which raised this event
    /// </summary>
    public TransportManager Manager { get; private set; }

    public override bool Equals(object other)
    {
      var otherargs = other as TransportAvailableEventArgs;

      if (otherargs != null)
      {
        return Equals(otherargs);
      }

      return false;
    }

    public bool Equals(TransportAvailableEventArgs other)
    {
      // Identity is the Availability together with the transport Id, so repeated announcements of
      // one transport compare equal.
      return (other != null)
        && Availability == other.Availability
        && Transport?.Id == other.Transport?.Id;
    }

    public override string ToString()
    {
      return $"{Transport.Id}({Availability})";
    }

    public override int GetHashCode()
    {
      int hashCode = this.Availability.GetHashCode();

      if (Transport != null)
      {
        // The hash uses Transport.Type rather than Id; this is consistent with Equals only if a
        // given Id always has the same Type.
        hashCode ^= Transport.Type.GetHashCode();
      }

      return hashCode;
    }
  }
}
