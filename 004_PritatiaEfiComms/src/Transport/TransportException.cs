using System;
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Comms.Transport
{
  /// <summary>
  /// Thrown by the <see cref="TransportManager"/> when there is a problem that indicates the transport should be reset.
  /// </summary>
  public class TransportException : CommunicationsException
  {
    public ITransport Transport { get; private set; }
    public EndpointDescriptor Endpoint { get; private set; }
    public TransportException(ITransport transport, EndpointDescriptor endpoint, Errors error, string message, Exception inner)
      : base(error, $"{transport.Type}:{endpoint}:{message}", inner)
    {
      Transport = transport;
      Endpoint = endpoint;
    }

    public TransportException(ITransport transport, EndpointDescriptor endpoint, string message)
      : this(transport, endpoint, Errors.CommsUnknown, message, null)
    {
    }
  }

  /// <summary>
  /// Thrown when a transport has timed out. The transport may be operational for other endpoints.
  /// Its inner TimeoutException is what marks it as a timeout to the transport manager and the
  /// endpoint provider.
  /// </summary>
  public class TransportTimeout : TransportException
  {
    public TransportTimeout(ITransport transport, EndpointDescriptor endpoint, string message)
      : base(transport, endpoint, Errors.CommsUnknown, message, new TimeoutException(message))
    {

    }
  }
}
