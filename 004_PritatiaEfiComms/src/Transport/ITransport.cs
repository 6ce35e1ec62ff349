namespace Pritatia.Efi.Comms.Transport;

using Endpoints;

/// <summary>
/// Disposable transport contract: connect and disconnect, open per-endpoint streams, read and write
/// buffers by endpoint descriptor, and adjust timeout and bitrate.
/// </summary>
public interface ITransport : IDisposable
{
    event EndpointAvailableHandler EndpointAvailable;

    event EventHandler<EventArgs> LinkEvents;

    TransportTypes Type { get; }
    bool Available { get; set; }

    bool Connect();
    bool Connected { get; }

    bool Disconnect();

    /// <summary>
    /// Open returns a TransportStream for one endpoint; Close takes the same kind of descriptor.
    /// </summary>
    TransportStream Open (EndpointDescriptor targetEndpoint);

    void Close (EndpointDescriptor endpointId);

    /// <summary>
    /// Read and Write take buffer, offset and count in Stream style; only Read returns an int.
    /// </summary>
    int Read (EndpointDescriptor endpointId, byte[] buffer, int offset, int count);

    void Write (EndpointDescriptor endpointId, byte[] buffer, int offset, int count);

    int Timeout { get; set; }

    bool SetBitrate (uint targetBitrate);
    uint GetBitrate ();

    string Id { get; }
    
    void Advertise();
    
    int Overhead { get; }
}
