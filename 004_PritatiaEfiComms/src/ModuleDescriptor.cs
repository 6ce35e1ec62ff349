using System;
using System.Diagnostics.CodeAnalysis;
using Pritatia.Efi.Comms.Endpoints;

namespace Pritatia.Efi.Comms
{
  /// <summary>
  /// Module descriptor, represents a Pritatia EFI device.
  /// </summary>
  public class ModuleDescriptor : IEquatable<ModuleDescriptor>
  {

    /// <summary>
    /// Transport endpoint description for the module.
    /// </summary>
    public EndpointDescriptor Endpoint { get; private set; }

    /// <summary>
    /// Transport ID value that accompanies the announcement of the device.
    /// </summary>
    public string TransportId { get; private set; }


    public ModuleDescriptor(string transportId, EndpointDescriptor descriptor)
    {
      Endpoint = descriptor;
      TransportId = transportId;
    }

    public override string ToString()
    {
      return ToString(TransportId, Endpoint);
    }

    /// <summary>
    /// Both parts are allowed to be null; for example Id "A" with transport "X" gives "A/X".
    /// </summary>
    public static string ToString(string transportId, EndpointDescriptor descriptor)
    {
      return $"{descriptor?.Id}/{transportId}";
    }

    public bool Equals([AllowNull] ModuleDescriptor other)
    {
      if (other == null) return false;

      if (ReferenceEquals(this, other)) return true;

      // Endpoint uses ==, which is reference equality unless EndpointDescriptor overloads the
      // operator.
      return TransportId == other.TransportId && Endpoint == other.Endpoint;
    }

    public override int GetHashCode()
    {
      // Throws NullReferenceException if either Endpoint or TransportId is null, although Equals
      // tolerates nulls.
      return Endpoint.GetHashCode() ^ TransportId.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      // If parameter is null, return false.
      if (obj == null)
      {
        return false;
      }

      // If parameter cannot be cast to ModuleDescriptor return false.
      ModuleDescriptor p = obj as ModuleDescriptor;
      if ((object)p == null)
      {
        return false;
      }

      return Equals(p);
    }
  }
}
