/*
 * Drives a USB-CAN adapter as a packet transport between this software node (Me) and CAN
 * endpoints. Connect opens the driver, programs the fixed receive filters and starts a
 * FrameReader. That reader's data, command and raw frame events are routed to per-endpoint
 * StreamBuffers, to raw frame buffers or to the broadcast announcement logic, and announcements
 * reach listeners on a separate event thread. Open must follow a successful Connect: it gives each
 * endpoint a StreamBuffer and one of the 18 hardware filter slots 10–27, which Close disables and
 * returns. Write frames each packet as a start frame carrying its length, paced blocks of data
 * frames and an empty end frame, while Read blocks on the stream buffer with a per-byte timeout.
 * The stream table and the free slot queue are shared across threads under _endpointStreamLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Comms.Transport.Can.Announcement;
using Pritatia.Efi.Configuration;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.UsbCan;

namespace Pritatia.Efi.Comms.Transport.Can;

/// <summary>
/// An instance starts with a running event thread but no driver. Until Connect succeeds, Open
/// throws and Connected is false, and the null-conditional sends (RequestAnnouncement,
/// BroadcastMute) do nothing. Members that use _driver directly need a connection.
/// </summary>
public class UsbCanTransport : ITransport, IDisposable
{
    /// <summary>
    /// Size of the start-of-packet frame sent before every endpoint packet; it is also reported as
    /// Overhead. Bytes 0–3 carry the length and bytes 4–7 a fixed value set in the constructor.
    /// </summary>
    internal const int SyncFrameSize = 8;

    /// <summary>
    /// Classic CAN carries at most 8 data bytes per frame, so writes split data into chunks of this
    /// size; for example, 20 bytes go out as 8, 8 and 4.
    /// </summary>
    internal const int MaxCanFrameSize = 8;

    /// <summary>
    /// filter 0 is reserved for device comms.
    /// </summary>
    internal const ushort CommandAndDataFilterIndex = 0;

    /// <summary>
    /// Slot for the announcement filter programmed in InitializeCanRxFilters.
    /// </summary>
    internal const ushort CANAnnouncementsFilterIndex = 1;



    /// <summary>
    /// filter 2 is reserved for standard bam frame handling.
    /// </summary>
    internal const ushort BAMFramesFilterIndex = 2;

    /// <summary>
    /// filter 3 is reserved for any ids used in raw mode.
    /// </summary>
    internal const ushort RawModeFilterIndex = 3;

    /// <summary>
    /// First slot handed out by Open. With EndpointEndFilterIndex this gives 27 − 10 + 1 = 18
    /// concurrent endpoint streams. Slots 4–9 are only cleared, restored and logged by this class,
    /// never programmed.
    /// </summary>
    internal const ushort EndpointFilterStartIndex = 10;

    /// <summary>
    /// filters 10-27 are dynamically allocated for endpoints that open channels.
    /// </summary>
    internal const ushort EndpointEndFilterIndex = 27;

    /// <summary>
    /// Guards _streamStateCollection and _availableIndicies; Open, Close, Disconnect and the stream
    /// lookups all take it. Monitor locks are reentrant, which lets Disconnect call Close while it
    /// holds this lock.
    /// </summary>
    private readonly object _endpointStreamLock = new();

    /// <summary>
    /// Serializes subscription changes to the event thread's EndpointAnnounce event.
    /// </summary>
    private readonly object _eventLock = new();

    /// <summary>
    /// the raw can service thread used to read bytes from the transport and automatically respond
    /// to flow control messages.
    /// </summary>
    private FrameReader _frameReader;

    /// <summary>
    /// the thread used to raise events outside of the context of the transport.
    /// </summary>
    private EventThread _eventThread;

    /// <summary>
    /// Its token is passed to every FrameReader that StartFrameReader creates; the source itself is
    /// created once, in the constructor.
    /// </summary>
    private CancellationTokenSource _stopReadingSource;

    /// <summary>
    /// One StreamBuffer per open endpoint stream. Each buffer records the filter slot allocated for
    /// it, so Close can free that slot.
    /// </summary>
    private Dictionary<EndpointDescriptor, StreamBuffer> _streamStateCollection;

    /// <summary>
    /// Raw frame buffers; HandleRawFrameReceived adds each raw frame to every buffer here.
    /// </summary>
    private Dictionary<EndpointDescriptor, RawStreamBuffer> _rawStreams;

    /// <summary>
    /// Default bitrate. SetBitrate falls back to its timing for any unrecognized value, and
    /// GetBitrate reports it unless the BAM timing is read back.
    /// </summary>
    internal const int StandardBitRate = 1000000;

    /// <summary>
    /// Bitrate with its own timing preset in SetBitrate; GetBitrate recognizes it only when all
    /// four timing values match exactly.
    /// </summary>
    internal const int BamBitRate = 400000;

    private readonly IPritatiaLogger _logger;

    private readonly IPritatiaLoggerProvider _logProvider;

    /// <summary>
    /// optimized usb can driver.
    /// </summary>
    private UsbCanDriverBitWise _driver;

    /// <summary>
    /// From the CanSerial setting; it becomes the serial of Me and so part of each id built from
    /// Me.
    /// </summary>
    private short _serialNumber;

    /// <summary>
    /// Maximum bytes per paced block in Write; WriteBlock never sends more than this in one call.
    /// </summary>
    private int _writeBlockSize;

    /// <summary>
    /// Pause in milliseconds between blocks of one packet; no pause follows the last block.
    /// </summary>
    private int _writeBlockDelayMs;

    /// <summary>
    /// Cached result of RegisterGeneralEndpoint, filled on the first use of RawEndpointDescriptor.
    /// </summary>
    private RawCanEndpointDescriptor _rawDescriptor;

    /// <summary>
    /// Reused start-of-packet frame: bytes 4–7 are fixed in the constructor, and SendSOP rewrites
    /// bytes 0–3 with each packet's length.
    /// </summary>
    private byte[] _syncBuffer;

    /// <summary>
    /// Builds the stream tables and fills the free filter queue with slots 10 through 27 in order.
    /// It reads the timeout, serial and write pacing from configuration (defaults 1000 ms, 291, 256
    /// bytes and 3 ms) and starts the event thread. No driver is opened here; Connect does that.
    /// </summary>
    internal UsbCanTransport(string id, IPritatiaLoggerProvider logProvider)
    {
        _logProvider = logProvider;
        _logger = logProvider.GetLogger("UsbCanTran");

        _stopReadingSource = new CancellationTokenSource();

        _streamStateCollection = new Dictionary<EndpointDescriptor, StreamBuffer>();

        // 18 endpoint slots: 27 − 10 + 1.
        var numberOfFilterIds = EndpointEndFilterIndex - EndpointFilterStartIndex + 1;
        _availableIndicies = new Queue<ushort>(numberOfFilterIds);
        for (ushort ind = EndpointFilterStartIndex; ind <= EndpointEndFilterIndex; ind++)
        {
            _availableIndicies.Enqueue(ind);
        }

        _rawStreams = new Dictionary<EndpointDescriptor, RawStreamBuffer>();

        // initialize the bag with 8 bytes for the sop, because it's always the same :)
        _syncBuffer = new byte[8];
        // The fixed constant is written in host byte order into bytes 4–7; bytes 0–3 stay zero
        // until SendSOP fills them.
        Array.Copy(BitConverter.GetBytes((uint)4064884514), 0, _syncBuffer, 4, 4);

        PritatiaConfiguration myConfig = PritatiaConfiguration.Instance(PritatiaConfiguration.GetMyConfigPath());

        // Timeout is in milliseconds and bounds each single wait for a byte or frame in Read, not
        // the whole call.
        Timeout = myConfig.GetInt(@"CanReadTimeout", 1000);
        _serialNumber = myConfig.GetShort(@"CanSerial", 291);

        _writeBlockSize = myConfig.GetInt(@"USBCANWriteBlockSize", 256);
        _writeBlockDelayMs = myConfig.GetInt(@"USBCANWriteBlockDelayMs", 3); // not sure what is reasonable.. other modules use 3 and 10 respectively.

        // Me is the source of every command and data id created here and the target matched by the
        // endpoint filters.
        Me = new CanEndpointDescriptor(EfiEndpointTypes.Software, CanEndpointIds.Dash, _serialNumber);

        Id = id;

        // Started here so that subscriptions are kept and announcements can be queued before any
        // connection; only Dispose stops it.
        _eventThread = new EventThread(null, _logger);
        _eventThread.Start();

        _logger.Info($@"ser:{_serialNumber} rto:{Timeout} txsz:{_writeBlockSize} txdel:{_writeBlockDelayMs}ms");
        Available = true;
    }

    public CanEndpointDescriptor Me { get; }

    /// <summary>
    /// Creates the general raw endpoint, keyed by an Any-type descriptor with id 0, together with
    /// its frame buffer. Registering when that key is already present throws, so the
    /// RawEndpointDescriptor property caches the result.
    /// </summary>
    public RawCanEndpointDescriptor RegisterGeneralEndpoint()
    {
        RawCanEndpointDescriptor ep = new(EfiEndpointTypes.Any, 0);
        if (_rawStreams.ContainsKey(ep)) throw new Exception("Already registered!");
        _rawStreams[ep] = new RawStreamBuffer(_logProvider);
        return ep;
    }

    /// <summary>
    /// Gets the general raw CAN Endpoint, which captures the CAN ids for 
    /// which there is no specific Endpoint registered.  Filter 2, used 
    /// for BAM pages by default.  Use PritatiaOddCommunicator() to schedule
    /// more ODD CAN IDs for capture.  See reference doc  "UsbCanFilters.md"
    /// for references on more advanced filters if BAM ID conflicts with 
    /// the desired capture ID.
    /// </summary>
    public RawCanEndpointDescriptor RawEndpointDescriptor
    {
        get
        {
            // ??= registers only on the first access; later reads return the cached descriptor.
            _rawDescriptor ??= RegisterGeneralEndpoint();
            return _rawDescriptor;
        }
    }

    /// <summary>
    /// Handlers are detached before stopping so no frame is routed here during shutdown. The reader
    /// gets 50 ms to end; it is disposed and dropped even if the join times out, which is only
    /// logged.
    /// </summary>
    private void StopFrameReader()
    {
        if (_frameReader != null)
        {
            _frameReader.DataFrameReceived -= HandleDataFrameReceived;
            _frameReader.CommandFrameReceived -= HandleCommandFrameReceived;
            _frameReader.RawFrameReceived -= HandleRawFrameReceived;

            _frameReader.Stop();
            if (!_frameReader.Join(50))
            {
                _logger.Warning(@"read thread not terminated.");
            }

            _frameReader.Dispose();
        }

        _frameReader = null;
    }

    /// <summary>
    /// Replaces any running reader with a new one on the current driver. Handlers are attached and
    /// stale frames are purged from the adapter before Start, so the new reader begins with an
    /// empty receive queue and no frame arrives without a handler.
    /// </summary>
    private void StartFrameReader()
    {
        StopFrameReader();

        _frameReader = new FrameReader(_stopReadingSource.Token, _driver, _logProvider);

        _frameReader.DataFrameReceived += HandleDataFrameReceived;
        _frameReader.CommandFrameReceived += HandleCommandFrameReceived;
        _frameReader.RawFrameReceived += HandleRawFrameReceived;

        PurgeCanBuffer();

        _frameReader.Start();
    }

    /// <summary>
    /// Public entry for Announce. Like Announce, it needs a connected driver, because Announce uses
    /// _driver without a null check.
    /// </summary>
    public void Advertise()
    {
        Announce();
    }

    /// <summary>
    /// Sends an empty command frame to the broadcast id whose serial field carries the Announcement
    /// command. The same frame answers each AnnouncementRequest received from another node.
    /// </summary>
    private void Announce()
    {
        CanEndpointDescriptor target =
            new(EfiEndpointTypes.Any, CanEndpointIds.Broadcast, (short)BroadcastCommands.Announcement);
        CanId canId = CanId.Create(CanIdType.Command, Me, target);
        _logger.Info($@"TxAnn!{canId}");
        _driver.Write(canId.Id, new byte[] { });
    }

    /// <summary>
    /// Builds the broadcast command id from Me whose serial field carries AnnouncementRequest; both
    /// RequestAnnouncement overloads send it.
    /// </summary>
    internal CanId MakeAnnounceId()
    {
        CanEndpointDescriptor ae = new CanEndpointDescriptor(EfiEndpointTypes.Any, CanEndpointIds.Broadcast, (short)BroadcastCommands.AnnouncementRequest);
        return CanId.Create(CanIdType.Command, Me, ae);
    }

    /// <summary>
    /// Sends FirmwareMute or FirmwareUnMute as a broadcast command with a 4-byte payload: subtype,
    /// id, then the serial high byte first. Serial 291 (0x0123) gives bytes 0x01 and 0x23. With no
    /// driver the ?. makes the comparison null rather than false, so nothing is sent and nothing is
    /// logged.
    /// </summary>
    internal void BroadcastMute(EfiEndpointSubTypes subtype, CanEndpointIds id, short serial, bool on = true)
    {
        BroadcastCommands cmd = (on) ? BroadcastCommands.FirmwareMute : BroadcastCommands.FirmwareUnMute;
        CanEndpointDescriptor target =
            new(EfiEndpointTypes.Any, CanEndpointIds.Broadcast, (short)cmd);
        CanId canId = CanId.Create(CanIdType.Command, Me, target);
        byte[] payload = new byte[4];
        payload[0] = (byte)subtype;
        payload[1] = (byte)id;
        payload[2] = (byte)(serial >> 8);
        payload[3] = (byte)serial;
        if(_driver?.Write(canId.Id, payload) == false)
        {
            _logger.Error($@"Sndn Mute {on}:{canId} p:0x{BitConverter.ToUInt32(payload):X}");
        }
    }

    /// <summary>
    /// Descriptors that are not CAN descriptors are ignored. The descriptor's SubType and Type fill
    /// the subtype and id bytes of the other overload.
    /// </summary>
    internal void BroadcastMute(EndpointDescriptor targetEndpointId, bool on = true)
    {
        if(targetEndpointId is CanEndpointDescriptor can)
        {
            BroadcastMute((EfiEndpointSubTypes)can.SubType, (CanEndpointIds)Convert.ToUInt32(can.Type), can.Serial, on);
        }
    }

    /// <summary>
    /// The disposition travels as the only payload byte; without a driver the call does nothing.
    /// </summary>
    public void RequestAnnouncement(AnnouncementDisposition disposition)
    {
        CanId aid = MakeAnnounceId();
        _logger.Info($@"ReqAnnEx!{aid}:{disposition}");
        _driver?.Write(aid.Id, new[] { (byte)disposition });
    }

    /// <summary>
    /// Same request with an empty payload.
    /// </summary>
    public void RequestAnnouncement()
    {
        CanId aid = MakeAnnounceId();
        _logger.Info($@"ReqAnn!{aid}");
        _driver?.Write(aid.Id, new byte[] { });
    }

    /// <summary>
    /// Turns an announcement frame into the descriptor reported to listeners. ECU sources become
    /// ECU descriptors, SubTyped sources take their subtype from the first payload byte, and any
    /// other source becomes an Any descriptor. The whole payload is attached as the extended
    /// buffer, and a SubTyped frame with no payload gives null.
    /// </summary>
    private EndpointDescriptor PrepareAvailableEvent(CanFrameEvent e)
    {
        CanEndpointDescriptor epd = null;
        switch (e.SourceId)
        {
            case CanEndpointIds.Ecu:
                epd = new CanEndpointDescriptor(e.SourceId == CanEndpointIds.Ecu ? EfiEndpointTypes.ECU : EfiEndpointTypes.Software, e.Source);
                break;
            case CanEndpointIds.SubTyped:
                if (e.Length < 1)
                {
                    _logger.Warning(@"Invalid Subtyped Announcement:" + e);
                    return null;
                }

                epd = new CanEndpointDescriptor(e.Source, e.Payload[0]);

                break;
            default:
                epd = new CanEndpointDescriptor(EfiEndpointTypes.Any, e.Source);
                break;
        }

        epd.SetExtendedBuffer(e.Payload);
        return epd;
    }

    private void HandleAnnouncement(CanFrameEvent e)
    {
        _logger.Info(@"AnnFr:" + e);
        // The event is queued on the event thread, so EndpointAvailable handlers run there rather
        // than on the reader thread; the descriptor is passed on as PrepareAvailableEvent returned
        // it.
        _eventThread?.Add(new EndpointAvailableArgs(PrepareAvailableEvent(e), this));
    }

    /// <summary>
    /// The command is taken from the target serial field. An AnnouncementRequest is answered at
    /// once by Announce from within the reader's handler, and unknown commands are only logged.
    /// </summary>
    private void HandleBroadcastCommandFrame(CanFrameEvent e)
    {
        _logger.Debug(@"Rx Broadcast: " + ((BroadcastCommands)e.SourceSerial) + @" from:" + e.SourceId);

        switch ((BroadcastCommands)e.TargetSerial)
        {
            case BroadcastCommands.Announcement:
                HandleAnnouncement(e);
                break;
            case BroadcastCommands.AnnouncementRequest:
                _logger.Info($@"RxAnnReq:fr{e.Source}");
                Announce();
                break;
            default:
                _logger.Warning(@"Unhandled Broadcast [" + ((BroadcastCommands)e.TargetSerial) + @"]: fr " + e);
                break;
        }
    }

    /// <summary>
    /// Command frames for Dash are only logged, those for Broadcast are dispatched, and frames for
    /// any other target are ignored.
    /// </summary>
    private void HandleCommandFrameReceived(CanFrameEvent e)
    {
        switch (e.TargetId)
        {
            case CanEndpointIds.Dash:
                _logger.Info("Who's asking:" + e.Source);
                break;
            case CanEndpointIds.Broadcast:
                HandleBroadcastCommandFrame(e);
                break;
        }
    }

    /// <summary>
    /// Adds each raw frame to every registered raw buffer, translating the event's flags into the
    /// driver frame's 0/1 bytes.
    /// </summary>
    private void HandleRawFrameReceived(CanFrameEvent e)
    {
        foreach (var endpointRLRawFrameCollection in _rawStreams)
        {
            endpointRLRawFrameCollection.Value._buffer.Add(
                new RawStreamBuffer.CombinedFrame
                {
                    frameInfo = new UsbCanDriver.CanFrame
                    {
                        DataLength = e.Length,
                        Extended = e.Extended ? (byte)1 : (byte)0,
                        Id = e.Id,
                        RemoteRequest = e.RemoteTransmitRequest ? (byte)1 : (byte)0
                    },
                    dataBytes = e.Payload
                });
        }
    }

    /// <summary>
    /// Locates a streambuffer for a ECU channel, or a subtyped channel, since the magic ids are 
    /// different.
    /// </summary>
    /// <param name="e"></param>
    /// <returns>null if no buffers registered</returns>
    private StreamBuffer FindStreamBufferForRx(CanFrameEvent e)
    {
        // Sources other than SubTyped are looked up as an ECU descriptor built from the source;
        // FindStreamBuffer also rejects buffers that are not Valid.
        if (e.SourceId != CanEndpointIds.SubTyped)
        {
            return FindStreamBuffer(new CanEndpointDescriptor(EfiEndpointTypes.ECU, e.Source));
        }

        {
            lock (_endpointStreamLock)
            {
                // SubTyped sources match when the low 16 bits of a stream's id equal the frame's
                // source; for example, source 0x1234 matches a key whose Id is 0x00AB1234. The
                // first match wins, and Valid is not checked on this path.
                foreach (var endpointDescriptor in _streamStateCollection.Keys)
                {
                    if ((endpointDescriptor.Id & 0xFFFF) != e.Source) continue;
                    // special cases where the target may not the same as the endpoint, e.g.
                    // SWI can interface.
                    
                    return _streamStateCollection[endpointDescriptor];
                }
            }
        }
        // Reached when no SubTyped stream matches.
        return null;
    }

    /// <summary>
    /// Returns the buffer for an exact key only when it is Valid; a missing key and an invalid
    /// buffer both give null and a warning. The method is called from receive, read, write and
    /// error paths, so each call takes _endpointStreamLock.
    /// </summary>
    private StreamBuffer FindStreamBuffer(EndpointDescriptor ep)
    {
        StreamBuffer result = null;
        lock (_endpointStreamLock)
        {
            // find a state that matches endpoint descriptor
            if (_streamStateCollection.Keys.Contains(ep))
            {
                if (_streamStateCollection[ep].Valid)
                {
                    result = _streamStateCollection[ep];
                }
                else
                {
                    _logger.Warning($@"Invld Strm Buff: {_streamStateCollection[ep]}");
                }
            }
            else
            {
                _logger.Warning($@"for me?: {ep}");
            }
        }
        return result;
    }

    /// <summary>
    /// A frame counts as handled only if a matching stream buffer accepts it. Unmatched frames are
    /// logged by kind, and any unhandled frame with a payload is reported as dropped; unhandled
    /// empty frames go unreported.
    /// </summary>
    private void HandleDataFrameReceived(CanFrameEvent e)
    {
        bool handled = false;
        StreamBuffer state = FindStreamBufferForRx(e);
        if (state != null)
        {
            handled = state.HandleFrame(e);
        }
        else if (e.TargetId == CanEndpointIds.Broadcast)
        {
            _logger.Info(@"Boardcast Data");
        }
        else if (e.Target == (short)Me)
        {
            _logger.Warning($@"unsolicited command for me!: id:{e} dlc:{e.Payload.Length} strms:{_streamStateCollection.Count}");
        }

        if (!handled && e.Payload.Length != 0)
        {
            _logger.Warning(@"dropping canrx: id:" + e.Id.ToString("X8") + @" " + e.Payload.Length);
        }
    }

    #region FILTER INDEX MANANGEMENT

    /// <summary>
    /// Free endpoint filter slots in FIFO order. A slot freed by Close goes to the back, so it is
    /// handed out again only after the slots already waiting.
    /// </summary>
    private readonly Queue<ushort> _availableIndicies;

    /// <summary>
    /// Returns 0 when the queue is empty. 0 works as the sentinel because slot 0 belongs to the
    /// command filter and is never queued.
    /// </summary>
    private ushort GetNextFilterIndex()
    {
        return _availableIndicies.Count > 0 ? _availableIndicies.Dequeue() : (ushort)0;
    }

    #endregion FILTER INDEX MANANGEMENT

    #region ITransportImplementations

    /// <summary>
    /// Subscriptions are forwarded to the event thread, which raises the event off the reader
    /// thread; Disconnect purges those handlers when a reader was running.
    /// </summary>
    public event EndpointAvailableHandler EndpointAvailable
    {
        add
        {
            lock (_eventLock)
            {
                _eventThread.EndpointAnnounce += value;
            }
        }
        remove
        {
            lock (_eventLock)
            {
                _eventThread.EndpointAnnounce -= value;
            }
        }
    }

    /// <summary>
    /// Raised when Connect cannot load the driver library.
    /// </summary>
    public event EventHandler<EventArgs> LinkEvents;

    public TransportTypes Type => TransportTypes.UsbCan;

    /// <summary>
    /// Milliseconds per byte or frame wait in Read; the default comes from CanReadTimeout, or 1000.
    /// </summary>
    public int Timeout { get; set; }
    
    /// <summary>
    /// Opens one stream per CAN endpoint. It needs a connected driver, rejects a second open of the
    /// same endpoint and fails when all 18 endpoint slots are taken. The first open purges stale
    /// frames; then the StreamBuffer is registered under the lock and a filter for frames from the
    /// endpoint to Me is programmed in its slot. A failed filter write is only logged: the stream
    /// is still returned, after an announcement.
    /// </summary>
    public TransportStream Open(EndpointDescriptor ep)
    {
        if (_driver == null)
        {
            throw new CommunicationsException(@"Transport Not Connected");
        }

        if (ep is CanEndpointDescriptor endpoint)
        {
            // The lock is entered by hand and released on each exit path, including before each
            // throw. The filter write and Announce below run after it is released.
            Monitor.Enter(_endpointStreamLock);
            if (_streamStateCollection.Keys.Contains(ep))
            {
                Monitor.Exit(_endpointStreamLock);
                throw new TransportException(this, ep, @"Already opened - splitting not supported");
            }

            // Only the first stream purges, so frames queued for streams that are already open are
            // not discarded.
            if (_streamStateCollection.Count == 0)
            {
                PurgeCanBuffer();
            }

            // find the next free can filter index
            ushort lfind = GetNextFilterIndex();
            if (lfind == 0)
            {
                Monitor.Exit(_endpointStreamLock);
                throw new TransportException(this, ep, @"Resources - CAN filters exhausted");
            }

            // The buffer is registered before the filter is enabled, so frames passing the new
            // filter already have a buffer to land in.
            _streamStateCollection.Add(endpoint, new StreamBuffer(lfind, _logProvider));

            Monitor.Exit(_endpointStreamLock);

            _logger.Info($@"trsnstrm open({endpoint})");

            UsbCanDriver.usbcan_filter_def_t filter = new UsbCanDriver.usbcan_filter_def_t();

            CanId cid = CanId.Create(CanIdType.Command, endpoint, Me);
            filter.enable = 1;
            // Mask 0x7FFFFFFC compares the bits that are set. RTR and bit 0 are ignored, and so is
            // bit 31, which holds id bit 28 after the shift by 3. The extended flag and id bits
            // 0–27 must match.
            filter.mask = ~((((uint)0x01) << 31) | 3);
            // The 29-bit id moves up 3 bits; bit 2 marks an extended frame, and bit 1, the RTR
            // bit, is left clear.
            filter.identifier = (cid.Id << 3) | (4); // always extended and rtr = 0
            if (!SetCanRxFilter(lfind, filter))
            {
                _logger.Warning(@"Failed set CAN Rx fltr[" + lfind + @"]: mask:" + filter.mask.ToString(@"X") + @" id:" + filter.identifier.ToString(@"X") + @" enabled:" +
                                filter.enable);
            }
            Announce();
            return new TransportStream(this, ep);
        }

        // Descriptors of any other type end here.
        throw new TransportException(null, ep, @"Invalid Endpoint");
    }

    public bool Available { get; set; }

    /// <summary>
    /// True only while a driver exists and reports itself open; Connect returns early when this
    /// holds.
    /// </summary>
    public bool Connected => _driver is { } && _driver.IsOpen();

    public string Id { get; private set; }

    /// <summary>
    /// Per-packet overhead reported to callers: the 8-byte start frame.
    /// </summary>
    public int Overhead => UsbCanTransport.SyncFrameSize;

    #endregion

    #region STATIC HELPER FUNCITONS

    /// <summary>
    /// Reads frames from the adapter and discards them, up to MaxPurgeReads, stopping early when a
    /// read returns false; the count is logged.
    /// </summary>
    private void PurgeCanBuffer()
    {
        uint rxCanId = 0;
        byte[] rawFrame = new byte[8];
        byte frameLength = 8;
        var purgeFrames = 0;
        while (purgeFrames < MaxPurgeReads && _driver.Read(ref rxCanId, rawFrame, 0, ref frameLength))
        {
            purgeFrames++;
        }
        _logger.Info($@"{purgeFrames} can frames purged.");
    }

    /// <summary>
    /// At most 256 × 4 = 1024 reads, so a busy bus cannot keep the purge loop running indefinitely.
    /// </summary>
    private const int MaxPurgeReads = 256 * 4;

    #endregion STATIC HELPER FUNCITONS

    #region SERVICE_LIFECYLE

    /// <summary>
    /// Connects and then asks other nodes to announce themselves.
    /// </summary>
    public bool Connect() => Connect(true);

    /// <summary>
    /// Returns true at once when already connected. Otherwise it tears down any previous state,
    /// opens a new driver, reads versions, reprograms all filters and starts the reader. A missing
    /// driver library leaves _driver null, raises LinkEvents and returns false, while other
    /// exceptions from the driver propagate. On success the result is whether the reader reports
    /// Running.
    /// </summary>
    public bool Connect(bool requestAnnouncement)
    {
        _logger.Info("Connect Transport!");
        if (Connected)
        {
            _logger.Info("Already connected.");
            return true;
        }

        // Clears any earlier reader, streams and driver, so each connection starts with an empty
        // stream table.
        Disconnect();
        
        _driver = new UsbCanDriverBitWise();

        try
        {
            _driver.Init();
            _driver.Open();

            byte vmajor, vminor;
            short build;
            ReleaseType type;
            uint firmwareVersion = _driver.GetFirmwareVersion(), driverVersion = _driver.GetDriverVersion();
            // The low nibble is cleared before splitting; for example, 0x0102003F becomes
            // 0x01020030.
            firmwareVersion &= 0xFFFFFFF0; // version spec'd as 28 bits but driver allows documents 32 bits?!
            driverVersion &= 0xFFFFFFF0;
            FirmwareVersion.Split(firmwareVersion, out vmajor, out vminor, out build, out type);
            // A zero version read is reported as FirmwareVersion.Invalid instead of split fields.
            if (firmwareVersion == 0xFFFFFFFF || firmwareVersion == 0x00000000)
            {
                Firmware = FirmwareVersion.Invalid;
            }
            else
            {
                Firmware = new FirmwareVersion(vmajor, vminor, build, type);
            }

            FirmwareVersion.Split(driverVersion, out vmajor, out vminor, out build, out type);
            Driver = new FirmwareVersion(vmajor, vminor, build, type);

            _logger.Info($@"USBCAN FW:{Firmware}(0x{firmwareVersion:x8}) Driver:{Driver}(0x{driverVersion:x8})");

            // Runs only if Init and Open did not throw. It clears slots 0–27 and programs the
            // fixed filters before the reader starts.
            InitializeCanRxFilters();
        }
        catch (DllNotFoundException)
        {
            _logger.Error("Tansport Dll Not Available.");
            _driver = null;
            LinkEvents?.Invoke(this, EventArgs.Empty);
        }

        // The reader starts only with an open driver, and the announcement request goes out after
        // it has started so that replies can be received.
        if (_driver is { } && _driver.IsOpen())
        {
            StartFrameReader();

            if (requestAnnouncement)
            {
                RequestAnnouncement(AnnouncementDisposition.Normal);
            }

            return _frameReader.Running;
        }

        return false;
    }

    /// <summary>
    /// Set by Connect from the version the adapter reports; Invalid when that read is zero.
    /// </summary>
    public FirmwareVersion Firmware { get; protected set; }

    public FirmwareVersion Driver { get; protected set; }

    /// <summary>
    /// Stops the reader, closes every stream (disabling its filter and freeing its slot) and
    /// disposes the driver. Event handlers are purged only when a reader existed. Exceptions from
    /// Close are swallowed, and the table is cleared anyway. Returns true whenever it completes.
    /// </summary>
    public bool Disconnect()
    {
        _logger.Info(@"Discnctng trnsprt: " + _frameReader + @" streamcnt:" + _streamStateCollection.Keys.Count + @" drv:" + (_driver != null));
        if (_frameReader != null)
        {
            if (_eventThread == null)
            {
                _logger.Warning("NULL thrd");
            }
            else
            {
                _eventThread.PurgeHandlers();
            }
        }
        StopFrameReader();
        Monitor.Enter(_endpointStreamLock);
        try
        {
            // Walks backward by index because Close removes each key from the dictionary being
            // walked; Close re-enters the same lock, which Monitor allows.
            for (int i = _streamStateCollection.Keys.Count - 1; i >= 0; i--)
            {
                Close(_streamStateCollection.Keys.ElementAt(i));
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            _streamStateCollection?.Clear();
            Monitor.Exit(_endpointStreamLock);
        }

        _driver?.Dispose();

        _driver = null;

        return true;
    }

    #endregion SERVICE_LIFECYLE

    #region READ/WRITE/LOCK/FILTERMGT

    /// <summary>
    /// Builds the CommsTx exception for a transport error. When an endpoint is given, it also
    /// resets that endpoint's stream buffer if one exists.
    /// </summary>
    private TransportException NewTransportException(EndpointDescriptor endpoint, Exception inner)
    {
        string au = @"Transport[" + Type + @"]Ex";
        if (endpoint is not null)
        {
            au += @" on endpoint:" + endpoint;
            FindStreamBuffer(endpoint)?.Reset();
        }

        TransportException st = new TransportException(this, endpoint, Errors.CommsTx, au, inner);
        return st;
    }

    /// <summary>
    /// Blocking byte read for a CAN endpoint stream: bytes are taken one at a time, each wait
    /// bounded by Timeout. It returns count bytes, fewer if the buffer turns invalid or is
    /// disposed, and 0 when the endpoint has no valid stream. A timeout on any byte resets the
    /// buffer and throws TransportTimeout even if some bytes arrived; cancellation throws
    /// TransportException, and raw descriptors are rejected.
    /// </summary>
    public int Read(EndpointDescriptor endpoint, byte[] buffer, int offset, int count)
    {
        int idx = 0;
        _logger.Debug(@"rx+[" + endpoint + @"," + Thread.CurrentThread.ManagedThreadId + @"] " + BitConverter.ToString(buffer, offset, idx));
        // Nudges the reader thread before waiting. It uses _frameReader directly, so Read needs a
        // started reader.
        _frameReader.WakeUp();

        if (endpoint is CanEndpointDescriptor ecuep)
        {
            // must wait, wait read thread is fast
            StreamBuffer state = FindStreamBuffer(endpoint);
            if(state is not null)
            {
                while (count > 0 && state.Valid)
                {
                    bool noData = false;
                    try
                    {
                        // TakeByte writes straight into the caller's buffer at offset + idx; idx
                        // and count move only on success.
                        noData = !state.TakeByte(out buffer[idx + offset], Timeout);
                        if (!noData)
                        {
                            idx++;
                            count--;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        _logger.Warning("Rx cancelled!");
                        FindStreamBuffer(endpoint)?.Reset();
                        throw new TransportException(this, ecuep, @"Stream closing");
                    }
                    catch (ObjectDisposedException)
                    {
                        _logger.Error("State Disposed");
                        break;
                    }

                    if (noData)
                    {
                        // Partial data is dropped with the reset. For example, reading 10 bytes
                        // when only 6 arrive throws after the seventh wait times out, instead of
                        // returning 6.
                        state.Reset();
                        _logger.Error("Rx t.o|" + count + @"," + idx + @"," + state.PacketLength + @"," + Timeout);
                        FindStreamBuffer(endpoint)?.Reset();
                        throw new TransportTimeout(this, ecuep, $"Fifo Empty, t.o.:{Timeout}");
                    }
                }
            }
         
        }
        else if (endpoint is RawCanEndpointDescriptor rep)
        {
            TransportException tex = NewTransportException(rep, new InvalidOperationException("Method incompatible with raw CAN frames."));
            throw tex;
        }

        _logger.Debug(@"rx-[" + endpoint + @"," + Thread.CurrentThread.ManagedThreadId + @"] " + BitConverter.ToString(buffer, offset, idx));
        return idx;
    }

    /// <summary>
    /// Reads one raw frame for a registered raw endpoint. frameInfo and buffer are replaced by the
    /// stored frame and its payload array, and the return value counts frames, not bytes. A timeout
    /// resets the raw buffer and throws, and a disposed buffer returns 0. An endpoint that was
    /// never registered makes the dictionary indexer throw KeyNotFoundException.
    /// </summary>
    public int Read(EndpointDescriptor endpoint, ref UsbCanDriver.CanFrame frameInfo, ref byte[] buffer)
    {
        int readSize = 0;
        if (endpoint is RawCanEndpointDescriptor rcep)
        {
            RawStreamBuffer state = _rawStreams[endpoint];
            if (state is not null)
            {
                try
                {
                    if (state.TakeFrame(out RawStreamBuffer.CombinedFrame cf, Timeout))
                    {
                        frameInfo = cf.frameInfo;
                        buffer = cf.dataBytes;
                        readSize = 1;
                    }
                    else
                    {
                        state.Reset();
                        _logger.Error(@"CAN RAW RX timeout");
                        throw NewTransportException(rcep, new TimeoutException(@"FIFO empty, timeout: " + Timeout));
                    }
                }
                catch (OperationCanceledException)
                {
                    _logger.Warning("Read was cancelled!");
                    throw NewTransportException(rcep, new IOException(@"Stream closing..."));
                }
                catch (ObjectDisposedException)
                {
                    _logger?.Error("State Disposed");
                }
            }
        }

        if (readSize > 0)
        {
            _logger.Debug($@"rx-[{endpoint}, {Thread.CurrentThread.ManagedThreadId}] {BitConverter.ToString(buffer)}");
        }
        return readSize;
    }

    /// <summary>
    /// Same as the previous overload, except that a timeout returns 0 after the reset when
    /// throwOnTimeout is false, so callers can poll.
    /// </summary>
    public int Read(EndpointDescriptor endpoint, ref UsbCanDriver.CanFrame frameInfo, ref byte[] buffer, 
        bool throwOnTimeout)
    {
        int readSize = 0;
        if (endpoint is RawCanEndpointDescriptor rcep)
        {
            RawStreamBuffer state = _rawStreams[endpoint];
            if (state is not null)
            {
                try
                {
                    if (state.TakeFrame(out RawStreamBuffer.CombinedFrame cf, Timeout))
                    {
                        frameInfo = cf.frameInfo;
                        buffer = cf.dataBytes;
                        readSize = 1;
                    }
                    else
                    {
                        state.Reset();
                        if (throwOnTimeout)
                        {
                            _logger.Error(@"CAN RAW RX timeout");
                            throw NewTransportException(rcep,
                                new TimeoutException(@"FIFO empty, timeout: " + Timeout));
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    _logger.Warning("Read was cancelled!");
                    throw NewTransportException(rcep, new IOException(@"Stream closing..."));
                }
                catch (ObjectDisposedException)
                {
                    _logger?.Error("State Disposed");
                }
            }
        }

        if (readSize > 0)
        {
            _logger.Debug($@"rx-[{endpoint}, {Thread.CurrentThread.ManagedThreadId}] {BitConverter.ToString(buffer)}");
        }
        return readSize;
    }

    /// <summary>
    /// Fills bytes 0–3 of the shared start frame with the packet length in module byte order, then
    /// sends all 8 bytes on txId.
    /// </summary>
    private bool SendSOP(CanId txId, uint payloadSize)
    {
        Array.Copy(BitConverter.GetBytes(PritatiaBitConverter.HostToModuleOrder(payloadSize)), _syncBuffer, 4);
        return _driver.Write(txId.Id, _syncBuffer, 0, 8); // always transmit "8 bytes", no dlc, always extended ID.
    }

    /// <summary>
    /// End-of-packet marker: an empty frame on the same data id.
    /// </summary>
    private bool SendEOP(CanId txId)
    {
        return _driver.Write(txId.Id, new byte[] { });
    }

    /// <summary>
    /// sends a block of data, up to 256 bytes in size and returns the number of bytes sent.
    /// number of actual can frames sent is (retVal/8) or (retVal/8)+1 if requestSize isn't a multiple of 8.
    /// </summary>
    /// <param name="txId"></param>
    /// <param name="buffer"></param>
    /// <param name="offset"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    private int WriteBlock(CanId txId, byte[] buffer, int offset, int count)
    {
        // Sends at most _writeBlockSize bytes as frames of up to 8 bytes and stops at the first
        // failed frame, returning the bytes whose frames succeeded. With block size 256, count 20
        // sends frames of 8, 8 and 4 and returns 20.
        bool writeSucceeded = true;
        int txLimit = Math.Min(_writeBlockSize, count);
        int txIdx = 0;
        while (txIdx < txLimit & writeSucceeded)
        {
            byte dlc = (byte)Math.Min(txLimit - txIdx, MaxCanFrameSize);
            writeSucceeded = _driver.Write(txId.Id, buffer, offset + txIdx, dlc);
            if (!writeSucceeded)
                break;
            txIdx += dlc;
        }
        return txIdx;
    }

    /// <summary>
    /// this is what we need to call from end to end tests, all we have is an endpoint ID and packet size
    /// to know for sure what is happenign
    /// </summary>
    /// <param name="endpoint"></param>
    /// <param name="buffer"></param>
    /// <param name="offset"></param>
    /// <param name="count"></param>
    public void Write(EndpointDescriptor endpoint, byte[] buffer, int offset, int count)
    {
        // An endpoint packet goes out as a start frame carrying count + 4, the data in paced
        // blocks, then an empty end frame, all on one data id from Me to the endpoint. With the
        // defaults, 600 bytes give a start frame announcing 604, then blocks of 256, 256 and 88
        // bytes (32, 32 and 11 frames). A 3 ms pause follows each of the first two blocks, and the
        // end frame comes last.
        if (endpoint is CanEndpointDescriptor ep)
        {
            var txId = CanId.Create(CanIdType.Data, Me, ep);
            bool retVal = false;
            bool eopDidSend = false;
            int txBytes = 0;
            // Progress marker logged with an exception: 0 during the start frame, 1 during data, 2
            // at the end frame.
            int state = 0;
            try
            {
                retVal = SendSOP(txId, (uint)(count + 4));
                eopDidSend = false;

                // raspberry pi can controller doesn't allow block writes because
                // the buffer needs a chance to be emptied out.
                // it can write two 128 byte blocks and then fail on the 3rd in a row
                // adding a sleep in the middle helps (xrt er0193 28)


                state = 1;

                _logger.Debug(@"tx+[" + txId + @"] " + count + @" : " + BitConverter.ToString(buffer, 0, Math.Min(count, 16000)));

                txBytes = 0;
                // The loop ends once all bytes are out or retVal is false, which a failed start
                // frame already makes it.
                while (txBytes < count & retVal)
                {
                    int remaining = count - txBytes;
                    int sent = WriteBlock(txId, buffer, offset + txBytes, remaining);
                    txBytes += sent;
                    // A short block is sent on after the pause; a block that sends nothing ends the write.
                    if (sent < Math.Min(remaining, _writeBlockSize))
                    {
                        _logger.Error($@"{sent}<Math.Min({remaining},{_writeBlockSize})");
                        retVal = sent > 0;
                    }
                    if (txBytes < count)
                    {
                        Thread.Sleep(_writeBlockDelayMs);
                    }
                }

                state = 2;

                _logger.Debug(@"tx-[" + retVal + @"," + txBytes + @"] " + count);

                eopDidSend = SendEOP(txId);
            }  catch(Exception tex)
            {
                // Exceptions are only logged here; the flags below decide what is thrown.
                _logger.Error($@"tx frm:{tex.GetType().Name}:{state}:{tex.Message}");
            }

            // Throws when the start frame or a data block failed or when no data byte was sent, so
            // a zero-length packet also throws here. The endpoint's stream buffer is reset before
            // the throw.
            if (!retVal || txBytes == 0)
            {
                FindStreamBuffer(endpoint)?.Reset();
                throw new TransportException(this, endpoint, @"Write failed:" + txBytes + @" " + retVal);
            }
            // The data went out but the end marker did not; the buffer is reset and a
            // TransportException is thrown.
            if (!eopDidSend)
            {
                FindStreamBuffer(endpoint)?.Reset();
                throw new TransportException(this, endpoint, @"Write end of packet frame");
            }
        }
        else if(endpoint is RawCanEndpointDescriptor rep)
        {
            // always support multiple frame
            bool retVal = true;
            int txBytes = 0;
            try
            {
                // Raw writes send the data as consecutive frames of up to 8 bytes on the
                // descriptor's own id, extended flag and RTR setting, with no start frame, end
                // frame or pacing; 20 bytes become frames of 8, 8 and 4.
                if (count == 0)
                {
                    // zero byte frame permitted (used for RTR)
                    retVal = _driver.Write(rep.Id >> 3, rep.IsExtendedId, rep.IsRemoteTransmitRequest, Array.Empty<byte>(), 0, 0);
                }
                else
                { 
                    txBytes = 0;
                    while (txBytes < count & retVal)
                    {
                        // Id is shifted right by 3 before each write, removing the same 3 bits the
                        // filter encoding adds below the id.
                        byte amt = (byte)Math.Min(count - txBytes, UsbCanTransport.MaxCanFrameSize);
                        retVal = retVal && _driver.Write(rep.Id >> 3, rep.IsExtendedId, rep.IsRemoteTransmitRequest, buffer, offset + txBytes, amt);
                        txBytes += amt;
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.Error(@"Exception writing frame " + ex);
                retVal = false;
            }

            // Failure means a driver call returned false or threw, or data was requested but no
            // byte was counted.
            if (!retVal || (count > 0 && txBytes == 0))
            {
                TransportException tex = NewTransportException(endpoint, new IOException($"Write failed: {txBytes} {retVal}"));
                throw tex;
            }
        }
    }

    /// <summary>
    /// Closes a CAN endpoint stream under the stream lock. Readers blocked on the buffer are
    /// signalled, the entry is removed, the filter slot is disabled and its index goes back to the
    /// free queue. Other descriptor types return at once, and an unknown endpoint is only logged.
    /// </summary>
    public void Close(EndpointDescriptor endpointId)
    {
        if (endpointId is not CanEndpointDescriptor ep)
        {
            return;
        }

        _logger.Info($@"rm strm:{ep.Id:x}");

        Monitor.Enter(_endpointStreamLock);
        try
        {
            if (_streamStateCollection.Keys.Contains(ep))
            {
                StreamBuffer sb = _streamStateCollection[ep];

                ushort filterIndex = sb._allocatedCANFilterIndex;

                // signal to any readers blocked on this state to throw 
                sb.Closing();
                // Yields the time slice so readers woken by Closing can run before the entry is
                // removed.
                Thread.Sleep(0);

                // ok now that the filter is all disabled and the stream closed and drained, 
                // return the filter to the available index list
                _streamStateCollection.Remove(ep);

                UsbCanDriver.usbcan_filter_def_t filter = new UsbCanDriver.usbcan_filter_def_t
                {
                    enable = 0,
                    mask = 0xFFFFFFFF,
                    identifier = 0x00000000
                };

                // now clear the filter
                SetCanRxFilter(filterIndex, filter);
                // The slot goes back to the queue whatever SetCanRxFilter returned.
                _availableIndicies.Enqueue(filterIndex);
            }
            else
            {
                _logger.Info(@"No strm:" + ep.Id.ToString("X"));
            }
        }
        finally
        {
            Monitor.Exit(_endpointStreamLock);
        }
    }

    #endregion READ/WRITE/LOCK/FILTERMGT

    #region FILTER_FUNCTIONS

    /// <summary>
    /// Logs and writes one filter slot; without a driver it returns false instead of throwing.
    /// </summary>
    private bool SetCanRxFilter(ushort index, UsbCanDriver.usbcan_filter_def_t canRxFilter)
    {
        _logger.Info($@"Rx fltr[{index}]-> mask:{canRxFilter.mask:X} id:{canRxFilter.identifier:X} enbld:{canRxFilter.enable}");
        return _driver?.SetFilter(index, ref canRxFilter) ?? false;
    }

    /// <summary>
    /// Disables slots 0 through 27 with a full mask and a zero identifier, the same disabled form
    /// Close writes.
    /// </summary>
    private void ClearCanRxFilters()
    {
        UsbCanDriver.usbcan_filter_def_t filter = new();
        _logger.Debug(@"Clr CAN Rx fltrs");
        for (ushort ind = 0; ind < (EndpointEndFilterIndex + 1); ind++)
        {
            filter.mask = 0xFFFFFFFF;
            filter.identifier = 0x00000000;
            filter.enable = 0;
            SetCanRxFilter(ind, filter);
        }
    }

    /// <summary>
    /// Logs the slots enabled beforehand, clears all 28, then programs the command, announcement
    /// and BAM filters in slots 0–2 and logs the enabled slots again. Slot 3 and the endpoint slots
    /// stay disabled until EnableRawOnlyMode or Open sets them.
    /// </summary>
    private void InitializeCanRxFilters()
    {
        UsbCanDriver.usbcan_filter_def_t filter = new();
        for (ushort ind = 0; ind < 28; ind++)
        {
            if (_driver.GetFilter(ind, out filter) && filter.enable == 1)
            {
                _logger.Debug(@"B4:Can Rx Filter[" + ind + @"]: mask:" + filter.mask.ToString(@"X") + @" id:" + filter.identifier.ToString(@"X"));
            }
        }

        ClearCanRxFilters();

        // Identifier for commands from endpoint (0, 0) to Me; the mask below compares only part of
        // it.
        CanId cid = CanId.Create(CanIdType.Command, new CanEndpointDescriptor(0, 0), Me);

        filter.enable = 1;
        // 0x3FFF << 17 | 4 = 0x7FFE0004. The extended flag and encoded bits 17–30, which are id
        // bits 14–27, must match; id bits 0–13, id bit 28 and RTR are free.
        filter.mask = (((uint)0x3FFF) << 17) | (4);
        filter.identifier = (cid.Id << 3) | (4); // always extended and rtr = 0
        bool ok = SetCanRxFilter(CommandAndDataFilterIndex, filter);

        // CAN ANNOUNCEMENT FILTER ID MASK
        filter.enable = 1;
        // 0x3FFF << 18 | 4 = 0xFFFC0004. It compares the extended flag and encoded bits 18–31,
        // which are id bits 15–28, against identifier 0x70000004, whose only id bits set are
        // 25–27.
        filter.mask = (((uint)0x3FFF) << 18) | (4);
        filter.identifier = (((uint)0x07) << 28) | (4); // always extended and rtr = 0

        // & rather than && is used, so each filter is written even after an earlier failure.
        ok = ok & SetCanRxFilter(CANAnnouncementsFilterIndex, filter);

        // BAM ID MASK.
        filter.enable = 1;
        // 0x7FF << 21 = 0xFFE00000 with identifier 0: frames pass when encoded bits 21–31 are
        // zero, and neither the extended flag nor RTR is compared.
        filter.mask = ((uint)0x07FF) << 21;
        filter.identifier = 0x00000000;
        if (!(ok & SetCanRxFilter(BAMFramesFilterIndex, filter)))
        {
            _logger.Warning($@"Failed to set required Can Rx fltrs: {_driver}");
        }

        for (ushort ind = 0; ind < 28; ind++)
        {
            if (_driver.GetFilter(ind, out filter) && filter.enable == 1)
            {
                _logger.Debug(@"AF4:Can Rx Filter[" + ind + @"]: mask:" + filter.mask.ToString(@"X") + @" id:" + filter.identifier.ToString(@"X"));
            }
        }
    }

    /// <summary>
    /// Writes slots 0–27 from the list in order, so the list must hold at least 28 entries; driver
    /// failures are ignored.
    /// </summary>
    private void SetFilters(IList<UsbCanDriver.usbcan_filter_def_t> filters)
    {
        for (ushort ind = 0; ind < (EndpointEndFilterIndex + 1); ind++)
        {
            UsbCanDriver.usbcan_filter_def_t fltr = filters[ind];
            _driver.SetFilter(ind, ref fltr);
        }
    }

    /// <summary>
    /// Reads slots 0–27 in order into a list of the shape SetFilters expects.
    /// </summary>
    private IList<UsbCanDriver.usbcan_filter_def_t> GetCurrentFilters()
    {
        List<UsbCanDriver.usbcan_filter_def_t> retVal = new List<UsbCanDriver.usbcan_filter_def_t>();
        UsbCanDriver.usbcan_filter_def_t filter = new();
        for (ushort ind = 0; ind < (EndpointEndFilterIndex + 1); ind++)
        {
            GetFilter(ind, out filter);
            retVal.Add(filter);
        }

        return retVal;
    }

    /// <summary>
    /// attempts to set the bitrate and returns TRUE if successful.
    /// </summary>
    /// <remarks>
    /// this references the OPTIMIZED USBCAN drivers and is reliable!
    /// </remarks>
    public bool SetBitrate(uint targetBitrate)
    {
        // Each bit takes 1 + ts1 + ts2 time quanta. The BAM preset uses 12 quanta at prescaler 10
        // (120 clocks per bit) and the default uses 16 at prescaler 3 (48 clocks per bit); 120 /
        // 48 = 2.5 matches 1000000 / 400000.
        UsbCanDriver.usbcan_timing_settings_t settings = new UsbCanDriver.usbcan_timing_settings_t();
        switch (targetBitrate)
        {
            case UsbCanTransport.BamBitRate:
                settings.ts1 = 9;
                settings.ts2 = 2;
                settings.sjw = 1;
                settings.prescaler = 10;
                break;
            default:
                if (targetBitrate != UsbCanTransport.StandardBitRate)
                {
                    _logger.Warning(@"Unknown bitrate - using default:" + targetBitrate);
                }

                settings.ts1 = 10;
                settings.ts2 = 5;
                settings.sjw = 4;
                settings.prescaler = 3;
                break;
        }

        // sadly reading back timings isn't working with the openSource CAN driver, so keep a "shadow" of the filters.
        IList<UsbCanDriver.usbcan_filter_def_t> filters = GetCurrentFilters();

        // The filters captured just before are written back after the timing change.
        bool retVal = _driver.SetBitTiming(ref settings);
        Thread.Yield();

        SetFilters(filters);

        return retVal;
    }

    /// <summary>
    /// Infers the bitrate from the timing read back. Only an exact match of the BAM preset reports
    /// 400000; a missing driver, a failed read or any other values report 1000000.
    /// </summary>
    public uint GetBitrate()
    {
        UsbCanDriver.usbcan_timing_settings_t s = new();
        uint retVal = UsbCanTransport.StandardBitRate; // might as well

        if (_driver is {} && _driver.GetBitTiming(ref s) && s.prescaler == 10 && s.sjw == 1 && s.ts1 == 9 && s.ts2 == 2)
        {
            retVal = UsbCanTransport.BamBitRate;
        }

        return retVal;
    }

    /// <summary>
    /// Enable RAW filter only mode - the general CAN endpoint will 
    /// receive all raw CAN frames to Me.Id.
    /// </summary>
    /// <param name="enable"></param>
    public void EnableRawOnlyMode(bool enable)
    {
        _logger.Info($@"Trans:raw only mode: {enable}");

        // Example configs:
        // default: All CAN IDs are accepted on RTR=0 frames,
        // commands for me are sent with RTR = 1
        // CCP is sent with RTR = 0
        // BAM (dash broadcast) is sent with RTR = 0,
        // 
        // efifiltermask = 0x00000004 -- Any extended frames with RTR = 0 : Binary (bit 2 clear)
        //
        // 0b0000 0000 0000 0000 0000 0000 0000 1000
        // Filters should always be set for RTR = 0 frames
        // adding CanId.Id<<3 up to 0x1FFFFFFF in the 
        // filter should capture only the specified CAN ID
        UsbCanDriver.usbcan_filter_def_t filter = new ()
        {
            mask = 0x4,
            identifier = 0x04
        };
        bool ok = false;
        // Enabling switches the reader to raw mode before slot 3 is enabled, and disabling turns
        // slot 3 off before switching the reader back. Within these calls, slot 3 is therefore
        // never enabled while the reader is out of raw mode.
        if (enable)
        {
            filter.enable = 1;
            _frameReader?.EnableRawOnlyMode(enable);
            ok = SetCanRxFilter(RawModeFilterIndex, filter);
        }
        else
        {
            filter.enable = 0;
            ok = SetCanRxFilter(RawModeFilterIndex, filter);
            _frameReader?.EnableRawOnlyMode(enable);
        }

        if (!ok)
        {
            _logger?.Error($@"EnableRawOnlyMode failed {enable}");
        }
    }

    /// <summary>
    /// Programs slot 3 for one id or id range. For extended ids, mask and id move up 3 bits and the
    /// extended flag must match, so id 0x123 becomes 0x91C. For standard ids they move up 21 bits,
    /// so 0x123 becomes 0x24600000, and the extended flag is not compared. With
    /// remoteTransmitRequest set, bit 1 goes into both mask and id so only RTR frames pass;
    /// otherwise RTR is not compared.
    /// </summary>
    public void EnableRawOnlyMode(bool enable, uint mask, uint id, bool extendedId = true, bool remoteTransmitRequest = false)
    {
        _logger.Info(@"Trans:raw only mode enbl:" + enable + @" mask:" + mask.ToString(@"X") + @" id:" + id + @" rmtr:" + remoteTransmitRequest);
        UsbCanDriver.usbcan_filter_def_t filter = new UsbCanDriver.usbcan_filter_def_t();
        if (extendedId)
        {
            // shift mask/id 3 bits to make room for extended id and remote transmi
            filter.mask = (mask << 3) | (4) | (uint) (remoteTransmitRequest ? 2 : 0);
            filter.identifier = (id << 3) | (4) | (uint) (remoteTransmitRequest ? 2 : 0);
        }
        else
        {
            // shift mask/id 21 bits to make room for RTR
            filter.mask = (mask << 21) | (uint)(remoteTransmitRequest ? 2 : 0);
            filter.identifier = (id << 21) | (uint)(remoteTransmitRequest ? 2 : 0);
        }

        bool ok = false;
        // Same enable and disable order as the single-argument overload.
        if (enable)
        {
            filter.enable = 1;
            _frameReader?.EnableRawOnlyMode(true);
            ok = SetCanRxFilter(RawModeFilterIndex, filter);
        }
        else
        {
            filter.enable = 0;
            ok = SetCanRxFilter(RawModeFilterIndex, filter);
            _frameReader?.EnableRawOnlyMode(false);
        }

        if (!ok)
        {
            _logger?.Error($@"EnableRawOnlyMode failed: {enable}, {mask}, {id}, {extendedId}, {remoteTransmitRequest}");
        }
    }

    #endregion

    #region DEBUG

    public override string ToString()
    {
        return @"TrnPrt:" + Id + @" conn:" + Connected;
    }

    /// <summary>
    /// Reads one slot straight from the driver and logs it, including disabled slots.
    /// </summary>
    public void LogFilter(ushort index)
    {
        UsbCanDriver.usbcan_filter_def_t filter = new UsbCanDriver.usbcan_filter_def_t();
        if (_driver.GetFilter((index), out filter))
        {
            _logger.Info(@"AF4:Can Rx Filter[" + index + @"]: mask:" + filter.mask.ToString(@"X") + @" id:" + filter.identifier.ToString(@"X") + @" en: " + filter.enable);
        }
        else
        {
            _logger.Error($@"Failed to read filter {index}");
        }
    }

    /// <summary>
    /// The fields are cleared first, though the driver call assigns the out value in any case.
    /// </summary>
    private bool GetFilter(ushort index, out UsbCanDriver.usbcan_filter_def_t canRxFilter)
    {
        canRxFilter.enable = 0;
        canRxFilter.mask = 0;
        canRxFilter.identifier = 0;
        return _driver.GetFilter(index, out canRxFilter);
    }

    /// <summary>
    /// Logs all 28 slots through LogFilter.
    /// </summary>
    internal void LogFilters()
    {
        UsbCanDriver.usbcan_filter_def_t filter = new UsbCanDriver.usbcan_filter_def_t();
        filter.enable = 0;
        filter.mask = 0;
        filter.identifier = 0;
        for (ushort ind = 0; ind < (EndpointEndFilterIndex + 1); ind++)
        {
            LogFilter(ind);
        }
    }

    #endregion DEBUG

    #region idispodesimplementation

    private bool disposedValue;

    /// <summary>
    /// Managed teardown disconnects, then stops the event thread, joins it for up to 100 ms
    /// (logging if it does not end) and disposes it. disposedValue makes repeat calls do nothing,
    /// and the finalizer path only sets that flag.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                Disconnect();

                _eventThread.Stop();

                Thread.Sleep(0);
                if (!_eventThread.Join(100))
                {
                    _logger.Warning(@"Failed to stop event thread!");
                }
                _eventThread.Dispose();
                _eventThread = null;
            }
            disposedValue = true;
        }
    }

    ~UsbCanTransport()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: false);
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        // Finalization is suppressed because the managed teardown has already run.
        GC.SuppressFinalize(this);
    }
    #endregion idispodesimplementation
}
