/*
 * Runs the comms stack in one process against the UsbCanBus event bus. CommsBench is the shared
 * xUnit fixture: it builds the TransportManager and EndpointProvider, registers a UsbCanTransport
 * by hand, and waits in Announce until a chosen module comes up. SimModule listens on the static
 * FrameWritten event, answers announcement requests, reassembles each data packet sent to its
 * source, and queues a framed reply through UsbCanBus.Queue. With these pieces the tests cover
 * discovery, requery, Kinetis and GDI flashing, and the Transaction framing over an in-memory
 * ReplyStream. Each SimModule is disposed so that its handler leaves the static event and stops
 * answering frames in later tests.
 */
using System.Buffers.Binary;
using System.Text;
using Pritatia.Efi.Comms;
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Comms.Protocol;
using Pritatia.Efi.Comms.Transport;
using Pritatia.Efi.Comms.Transport.Can;
using Pritatia.Efi.IO;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.UsbCan;
using Xunit;

namespace Pritatia.Tests;

/// <summary>
/// TransportManager and EndpointProvider are one per process, so the comms tests share them and the
/// adapter stand-in's bus. The adapter is handed to the manager as its USB query does when it finds
/// one (the query itself is WMI, Windows only: here it finds none).
/// </summary>
public sealed class CommsBench
{
    public TransportManager Manager { get; }
    public EndpointProvider Provider { get; }
    internal UsbCanTransport Transport { get; }

    public CommsBench()
    {
        Manager = new TransportManager(null);
        // No sweep removes the adapter added below.
        Manager.Discovery = false;
        // The provider is created with the manager before the transport is raised as available
        // below, so it can receive that event.
        Provider = new EndpointProvider(Manager, null);
        Thread.Sleep(300);
        Transport = new UsbCanTransport(@"USB\VID_2AD0&PID_1005\BENCH", Manager.LoggerProvider);
        // Holding _transportsLock makes the dictionary add and the availability event one step for
        // any other code that takes the same lock.
        lock (Manager._transportsLock)
        {
            Manager._transports.Add(Transport.Id, Transport);
            Manager.OnTransportAvailable(new TransportAvailableEventArgs(Transport, Availability.Available, Manager));
        }
    }

    /// <summary>Asks the bus to announce and waits for the module with this CAN source to come up.</summary>
    public ModuleAvailableEventArgs Announce(SimModule module)
    {
        // RunContinuationsAsynchronously keeps continuations off the provider's event thread,
        // which is the thread that calls TrySetResult.
        var seen = new TaskCompletionSource<ModuleAvailableEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Only an Available event for this module's own source completes the wait, so other
        // modules on the shared bus are ignored. TrySetResult also tolerates a second
        // announcement, such as a Kinetis reboot.
        ModuleAvailableHandler h = e =>
        {
            if (e.Availability == Availability.Available && (short)e.Descriptor.Endpoint == module.Source)
                seen.TrySetResult(e);
        };
        Provider.ModuleAvailable += h;
        try
        {
            // The request goes out as a broadcast, and each live SimModule answers it from OnFrame
            // with AnnounceNow.
            Transport.RequestAnnouncement();
            // A five-second limit fails the test with a message instead of letting it hang.
            Assert.True(seen.Task.Wait(5000), "module not announced");
            return seen.Task.Result;
        }
        finally
        {
            // The handler is removed even after a timeout, so later announcements do not reach a
            // finished wait.
            Provider.ModuleAvailable -= h;
        }
    }
}

/// <summary>
/// xUnit creates one CommsBench for every class marked [Collection("comms")] and runs those tests
/// one after another, so the bus is never shared by two tests at once.
/// </summary>
[CollectionDefinition("comms")]
public class CommsCollection : ICollectionFixture<CommsBench>
{
}

/// <summary>
/// Plays one module on the stand-in bus: answers announcement requests, reassembles the packets
/// sent to it and answers each transaction (header, payload, CRC-32) the way the transport reads them.
/// </summary>
public sealed class SimModule : IDisposable
{
    /// <summary>
    /// This is the module's own endpoint. Source is its short form, which incoming data frames must
    /// target.
    /// </summary>
    private readonly CanEndpointDescriptor _desc;
    private readonly byte _subtype;
    /// <summary>
    /// Reassembly state: _expected is -1 while waiting for a start frame, and _awaitEop turns true
    /// once enough bytes are gathered, so the next frame is read as the end frame.
    /// </summary>
    private readonly List<byte> _packet = new();
    private int _expected = -1;
    private bool _awaitEop;

    public Products Product;
    public byte Major, Minor;
    /// <summary>
    /// Htt goes into both the announcement and the info block, and Mtu into the info block only;
    /// one test reads the Mtu back as 256.
    /// </summary>
    public ushort Htt = 3;
    public ushort Mtu = 256;
    public readonly List<uint> Commands = new();
    public readonly List<(uint Offset, byte[] Data)> Payloads = new();
    /// <summary>
    /// The flag is ANDed with each request's CRC result, so one bad request keeps it false for
    /// good.
    /// </summary>
    public bool RequestCrcOk = true;
    /// <summary>Returns the response payload for a command, or null for the module's error reply.</summary>
    public Func<uint, uint, byte[]> Answer = (cmd, offset) => Array.Empty<byte>();
    /// <summary>Runs after a command has been answered (e.g. a reboot announcement).</summary>
    public Action<uint> After = cmd => { };
    /// <summary>Standard-id raw frames (bootloader traffic) sent to the bus.</summary>
    public readonly List<UsbCanBus.Frame> RawFrames = new();
    /// <summary>
    /// Returning null sends no answer to the raw frame.
    /// </summary>
    public Func<UsbCanBus.Frame, (uint Id, byte[] Data)?> AnswerRaw = f => null;

    public SimModule(short serial, byte subtype, Products product, byte major, byte minor)
    {
        _desc = new CanEndpointDescriptor(EfiEndpointTypes.SubTypedDevice, CanEndpointIds.SubTyped, serial);
        _subtype = subtype;
        Product = product;
        Major = major;
        Minor = minor;
        // The bus event is static, so every live SimModule sees every frame written; Dispose
        // unhooks the handler.
        UsbCanBus.FrameWritten += OnFrame;
    }

    public short Source => (short)_desc;

    public void Dispose() => UsbCanBus.FrameWritten -= OnFrame;

    public void AnnounceNow()
    {
        // An announcement is a broadcast command whose target serial slot carries the announcement
        // code.
        var target = new CanEndpointDescriptor(EfiEndpointTypes.Any, CanEndpointIds.Broadcast, (short)BroadcastCommands.Announcement);
        // Payload layout: subtype at byte 0, interface information at 1, product big-endian at
        // 2–3, major at 4, minor at 5, and Htt big-endian at 6–7.
        byte[] p = new byte[8];
        p[0] = _subtype;
        p[1] = 0; // interface information
        BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)Product);
        p[4] = Major;
        p[5] = Minor;
        BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(6), Htt);
        UsbCanBus.Queue(CanId.Create(CanIdType.Command, _desc, target).Id, p);
    }

    public byte[] ModuleInfo()
    {
        // The block is a 28-byte header followed by 24 bytes of text at offset 28. The version 2
        // is at 0, the product at 2, the firmware at 16, Mtu at 22 and Htt at 24, and the serial
        // bytes at 8 stay zero. Major 1 and Minor 2 give the firmware word 0x01020000.
        byte[] b = new byte[28 + 24];
        BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(0), 2);
        BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(2), (ushort)Product);
        BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(16), (uint)(Major << 24 | Minor << 16)); // digits as the module writes them
        BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(22), Mtu);
        BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(24), Htt);
        Encoding.ASCII.GetBytes("sim").CopyTo(b, 28);
        return b;
    }

    private void OnFrame(UsbCanBus.Frame f)
    {
        // Standard-id frames are bootloader traffic: they are logged and perhaps answered, but
        // never parsed as a CanId.
        if (!f.Extended)
        {
            // Frames arrive on the bus thread while a test may read the list, so both sides lock
            // it.
            lock (RawFrames) RawFrames.Add(f);
            var a = AnswerRaw(f);
            if (a != null) UsbCanBus.Queue(a.Value.Id, a.Value.Data, extended: false);
            return;
        }
        var id = new CanId(f.Id);
        // An announcement request is a broadcast command whose target serial slot carries the
        // request code.
        if (id.Type == CanIdType.Command && id.TargetId == CanEndpointIds.Broadcast && id.TargetSerial == (short)BroadcastCommands.AnnouncementRequest)
        {
            AnnounceNow();
            return;
        }
        // Only data frames addressed to this module's source go further, so traffic meant for
        // other simulated modules is dropped.
        if (id.Type != CanIdType.Data || id.Target != Source)
            return;

        // Frames before a start frame are discarded. A start frame is 8 bytes: a big-endian size,
        // then the sync key in host order, as Handle writes it with BitConverter.GetBytes. The
        // size counts four more bytes than the packet, so a 20-byte request arrives with size 24
        // and _expected becomes 20.
        if (_expected < 0)
        {
            if (f.Data.Length == 8 && BitConverter.ToUInt32(f.Data, 4) == 0xF2493722)
            {
                _expected = (int)BinaryPrimitives.ReadUInt32BigEndian(f.Data) - 4;
                _packet.Clear();
            }
            return;
        }
        // Data frames are appended until the count reaches _expected. The frame after that,
        // whatever it holds, ends the packet.
        if (!_awaitEop)
        {
            _packet.AddRange(f.Data);
            _awaitEop = _packet.Count >= _expected;
            return;
        }
        // The state is reset before Handle runs, so the next start frame begins a fresh packet.
        _expected = -1;
        _awaitEop = false;
        Handle(_packet.ToArray(), new CanId(f.Id));
    }

    /// <summary>
    /// Request layout: the command at 0, the tag at 4, the offset at 8, another header word at 12,
    /// then any payload, and last a big-endian CRC-32 of all bytes before it.
    /// </summary>
    private void Handle(byte[] req, CanId reqId)
    {
        var crc = new Crc32();
        crc.Compute(req, 0, req.Length - 4);
        RequestCrcOk &= crc.CrcFinal == BinaryPrimitives.ReadUInt32BigEndian(req.AsSpan(req.Length - 4));
        uint cmd = BinaryPrimitives.ReadUInt32BigEndian(req);
        uint tag = BinaryPrimitives.ReadUInt32BigEndian(req.AsSpan(4));
        uint offset = BinaryPrimitives.ReadUInt32BigEndian(req.AsSpan(8));
        lock (Commands)
        {
            Commands.Add(cmd);
            // Anything longer than 20 bytes carries payload between the header and the CRC. For
            // example, a 276-byte request holds 256 payload bytes, stored with their offset so the
            // flash test can rebuild the image.
            if (req.Length > 20)
                Payloads.Add((offset, req.AsSpan(16, req.Length - 20).ToArray()));
        }

        byte[] payload = Answer(cmd, offset);
        byte[] rsp;
        // A null answer builds a 20-byte error reply: 0xFFFFFFFF at 8 and 5 at 12. No CRC is
        // written, so its last four bytes stay zero. The flash test expects this reply to end as a
        // PeerErrorException.
        if (payload == null)
        {
            rsp = new byte[20];
            BinaryPrimitives.WriteUInt32BigEndian(rsp.AsSpan(8), 0xFFFFFFFF);
            BinaryPrimitives.WriteUInt32BigEndian(rsp.AsSpan(12), 5);
        }
        else
        {
            // A success reply is the header, the payload length in both words 8 and 12, the
            // payload, and a CRC. A 4-byte payload gives 24 bytes.
            rsp = new byte[16 + payload.Length + 4];
            BinaryPrimitives.WriteUInt32BigEndian(rsp.AsSpan(8), (uint)payload.Length);
            BinaryPrimitives.WriteUInt32BigEndian(rsp.AsSpan(12), (uint)payload.Length);
            payload.CopyTo(rsp, 16);
        }
        // Command and tag are echoed back, because Transaction rejects a reply whose command or
        // tag differs from its request.
        BinaryPrimitives.WriteUInt32BigEndian(rsp, cmd);
        BinaryPrimitives.WriteUInt32BigEndian(rsp.AsSpan(4), tag);
        if (payload != null)
        {
            var rc = new Crc32();
            rc.Compute(rsp, 0, rsp.Length - 4);
            BinaryPrimitives.WriteUInt32BigEndian(rsp.AsSpan(rsp.Length - 4), rc.CrcFinal);
        }

        // Start frame (size, sync key), 8-byte data frames, empty end frame: to the adapter's source.
        var me = new CanEndpointDescriptor(EfiEndpointTypes.Software, (short)reqId.Source);
        uint txId = CanId.Create(CanIdType.Data, _desc, me).Id;
        byte[] sop = new byte[8];
        // Like the request's start frame, the size is the length plus 4: a 24-byte reply is
        // announced as 28.
        BinaryPrimitives.WriteUInt32BigEndian(sop, (uint)rsp.Length + 4);
        BitConverter.GetBytes(0xF2493722u).CopyTo(sop, 4);
        UsbCanBus.Queue(txId, sop);
        // The reply is cut into 8-byte frames, with a shorter last one: 20 bytes go out as 8, 8
        // and 4.
        for (int i = 0; i < rsp.Length; i += 8)
            UsbCanBus.Queue(txId, rsp.AsSpan(i, Math.Min(8, rsp.Length - i)).ToArray());
        UsbCanBus.Queue(txId, Array.Empty<byte>());
        // After runs only once the whole reply is queued, so a reboot announcement follows the
        // reply on the bus.
        After(cmd);
    }
}

[Collection("comms")]
public class CommsTests
{
    private readonly CommsBench _bench;

    public CommsTests(CommsBench bench) => _bench = bench;

    /// <summary>
    /// Keeps the low 20 bits, the command number without the type field in bits 20–23 that the
    /// tests read with (cmd &gt;&gt; 20) &amp; 0xF. For example, 0x04100001 gives 0x00001.
    /// </summary>
    internal static uint Low(uint cmd) => cmd & 0xFFFFF;

    /// <summary>A Kinetis module that reboots and re-announces itself on Begin and End.</summary>
    internal static SimModule Kinetis(short serial)
    {
        // A NosMini subtype announcing MiniNosV2 with firmware 1.2, the pairing the provider
        // resolves to KinetisNosMini.
        var sim = new SimModule(serial, (byte)EfiEndpointSubTypes.NosMini, Products.MiniNosV2, 1, 2);
        // ModuleInfo gets the info block, any CRC-type command gets four zero bytes, and every
        // other command gets an empty success reply.
        sim.Answer = (cmd, offset) => Low(cmd) == (uint)PritatiaModuleCommands.ModuleInfo ? sim.ModuleInfo()
            : ((cmd >> 20) & 0xF) == (uint)CommandTypes.Crc ? new byte[4] : Array.Empty<byte>();
        // Begin and End reboot the module, which then announces itself with its new firmware.
        sim.After = cmd =>
        {
            // Minor is raised before the re-announcement, so the module comes back reporting a new
            // firmware version. The announcement runs 200 ms later on the thread pool, not inside
            // the bus callback.
            if (Low(cmd) == 0x100 || Low(cmd) == 0x103)
            {
                sim.Minor++;
                Task.Delay(200).ContinueWith(_ => sim.AnnounceNow());
            }
        };
        return sim;
    }

    [Fact]
    public void AnnouncedModuleComesUpAsItsEndpointType()
    {
        // Each test uses its own serial, because the shared provider keeps endpoints from earlier
        // tests and a repeated source could match one of them.
        using var sim = Kinetis(0x101);
        var e = _bench.Announce(sim);

        Assert.Equal(Products.MiniNosV2, e.Module.Product);
        Assert.IsType<KinetisNosMini>(_bench.Provider.GetEfiInterface<IEfiFirmwareUpdate>(e.Descriptor));
        Assert.Contains(_bench.Provider.AvailableControllers.ToList(), m => m.Product == Products.MiniNosV2);
    }

    [Fact]
    public void FailedRequeryKeepsTheModuleFromTheAnnouncement()
    {
        using var sim = Kinetis(0x107);
        var endpoint = _bench.Provider.GetEfiInterface<IEfiEndpoint>(_bench.Announce(sim).Descriptor);
        // From here on even ModuleInfo gets an empty payload, so the requery finds no info block,
        // returns null, and the module keeps the data from its announcement.
        sim.Answer = (cmd, offset) => Array.Empty<byte>();

        Assert.Null(_bench.Provider.QueryAndUpdateEndpoint(endpoint));
        Assert.Equal(Products.MiniNosV2, endpoint.Module.Product);
    }

    [Fact]
    public async Task FirstModuleOfAProductIsFoundAndItsInfoReadBack()
    {
        using var sim = Kinetis(0x106);
        // The product changes before any announcement, so this module is announced as MiniEcu and
        // can match the reference created below, unlike the MiniNosV2 modules of the other tests.
        sim.Product = Products.MiniEcu;
        using var first = new FirstUpModuleReference(_bench.Provider, Products.MiniEcu);
        first.Wait(0);
        _bench.Transport.RequestAnnouncement();
        first.Wait(5000);

        var endpoint = first.QueryInterface<IEfiEndpoint>();
        // The module starts out known only from its announcement. Reading the info block clears
        // FromDisposition and fills Description and Mtu from ModuleInfo.
        Assert.True(endpoint.Module.FromDisposition);
        Assert.True(await _bench.Provider.TryQueryModuleAsync(endpoint));
        Assert.False(endpoint.Module.FromDisposition);
        Assert.Equal("sim", endpoint.Module.Description);
        Assert.Equal(256, endpoint.Module.Mtu);
    }

    [Fact]
    public async Task KinetisFlashRunsTheBootProtocolAndReportsProgress()
    {
        using var sim = Kinetis(0x102);
        var e = _bench.Announce(sim);
        var module = _bench.Provider.GetEfiInterface<IEfiFirmwareUpdate>(e.Descriptor);
        var progress = new List<long>();
        module.StatusUpdate += (p, _) => { lock (progress) progress.Add(p); };
        // The i * 7 byte pattern makes a chunk written at the wrong offset show up in the
        // comparison below.
        byte[] image = Enumerable.Range(0, 8192).Select(i => (byte)(i * 7)).ToArray();

        Assert.True(await _bench.Provider.FirmwareUpdateSimple(module, new MemoryStream(image)));

        // Distinct keeps the first time each command number appears, so this checks the phase
        // order: 0x100, then the 0x101 data writes, then ModuleInfo after the reboot, then 0x102,
        // which must also be sent with the CRC type, then 0x103.
        uint[] order = sim.Commands.Select(Low).Distinct().ToArray();
        Assert.Equal(new uint[] { 0x100, 0x101, (uint)PritatiaModuleCommands.ModuleInfo, 0x102, 0x103 }, order);
        Assert.Contains(sim.Commands, c => Low(c) == 0x102 && ((c >> 20) & 0xF) == (uint)CommandTypes.Crc);
        byte[] flashed = new byte[image.Length];
        // The image is rebuilt from each payload at its offset, so a gap or a misplaced chunk
        // breaks the equality check.
        foreach (var (offset, data) in sim.Payloads)
            data.CopyTo(flashed, offset);
        Assert.Equal(image, flashed);
        Assert.True(sim.RequestCrcOk);
        Assert.Equal(100, progress.Last());
        // Progress must end at 100 and never go down: sorting the list must leave it unchanged.
        Assert.Equal(progress.OrderBy(p => p), progress);
    }

    [Fact]
    public async Task ModuleErrorReplyFailsTheFlashWithPeerError()
    {
        using var sim = Kinetis(0x103);
        var inner = sim.Answer;
        // Only 0x101 gets the error reply. The flash must fail with the exception carrying that
        // command, and End (0x103) must never be sent.
        sim.Answer = (cmd, offset) => Low(cmd) == 0x101 ? null : inner(cmd, offset);
        var module = _bench.Provider.GetEfiInterface<IEfiFirmwareUpdate>(_bench.Announce(sim).Descriptor);

        var ex = await Assert.ThrowsAsync<PeerErrorException>(() => _bench.Provider.FirmwareUpdateSimple(module, new MemoryStream(new byte[8192])));
        Assert.Equal(Low(ex.Command), 0x101u);
        Assert.DoesNotContain(sim.Commands, c => Low(c) == 0x103);
    }

    [Fact]
    public async Task FlashIsRefusedForAnUnknownModuleAndWhileOneRuns()
    {
        // The refusal is thrown by the call itself, before any task exists.
        void Start(IEfiFirmwareUpdate m) { _ = _bench.Provider.FirmwareUpdateSimple(m, new MemoryStream(new byte[16])); }
        // This instance was never obtained from the provider for an announced module, so the
        // provider refuses to flash it.
        var stranger = new KinetisNosMini(_bench.Provider, _bench.Manager.LoggerProvider);
        Assert.Throws<Exception>(() => Start(stranger));

        using var sim = Kinetis(0x104);
        var module = _bench.Provider.GetEfiInterface<IEfiFirmwareUpdate>(_bench.Announce(sim).Descriptor);
        using var hold = new ManualResetEventSlim();
        using var begun = new ManualResetEventSlim();
        var inner = sim.Answer;
        // At Begin the answer blocks inside the bus callback until hold is set, which keeps the
        // first flash running. begun tells the test that the flash has started.
        sim.Answer = (cmd, offset) =>
        {
            if (Low(cmd) == 0x100) { begun.Set(); hold.Wait(5000); }
            return inner(cmd, offset);
        };
        var first = _bench.Provider.FirmwareUpdateSimple(module, new MemoryStream(new byte[8192]));
        Assert.True(begun.Wait(5000));

        // A second flash of the same module is refused while the first is still running; releasing
        // hold then lets the first one finish.
        Assert.Throws<Exception>(() => Start(module));
        hold.Set();
        Assert.True(await first);
    }

    /// <summary>
    /// Builds one S-record line: a count byte equal to the address bytes plus the data plus one,
    /// then the address big-endian (4 bytes for S3 and S7, 2 otherwise), the data, and the ones'
    /// complement of the low byte of the sum. For example, S5 with address 2 gives bytes 03 00 02,
    /// a sum of 5 and a checksum of FA, so the line is "S5030002FA".
    /// </summary>
    private static string SRec(int type, uint address, byte[] data)
    {
        int addrLen = type == 3 || type == 7 ? 4 : 2;
        var bytes = new List<byte> { (byte)(addrLen + data.Length + 1) };
        for (int i = addrLen - 1; i >= 0; i--)
            bytes.Add((byte)(address >> (8 * i)));
        bytes.AddRange(data);
        bytes.Add((byte)~bytes.Sum(b => b));
        return $"S{type}" + Convert.ToHexString(bytes.ToArray());
    }

    [Fact]
    public async Task GdiFlashSendsTheSRecordDataOverRawFrames()
    {
        // Answer is left at its default, so every command, FIRMWARE_UPDATE included, gets an empty
        // success reply.
        using var sim = new SimModule(0x105, (byte)EfiEndpointSubTypes.Gdi, Products.GdiDisplay, 3, 2);
        byte[] data = Enumerable.Range(0, 32).Select(i => (byte)(0xA0 + i)).ToArray();
        // The file holds a header, two 16-byte S3 data records at 0x1000 and 0x1010, a record
        // count of 2, and an S7 start address of 0x1000.
        string file = string.Join("\n",
            SRec(0, 0, Encoding.ASCII.GetBytes("gdi")),
            SRec(3, 0x1000, data[..16]),
            SRec(3, 0x1010, data[16..]),
            SRec(5, 2, Array.Empty<byte>()),
            SRec(7, 0x1000, Array.Empty<byte>())) + "\n";
        // Bootloader: each request id 0x11..0x15 is answered on id - 0x10 with result 0.
        sim.AnswerRaw = f => f.Id is >= 0x11 and <= 0x15 ? (f.Id - 0x10, new byte[4]) : null;
        var e = _bench.Announce(sim);
        var module = _bench.Provider.GetEfiInterface<IEfiFirmwareUpdate>(e.Descriptor);
        Assert.IsType<GdiController>(module);
        var progress = new List<long>();
        module.StatusUpdate += (p, _) => { lock (progress) progress.Add(p); };

        Assert.True(await _bench.Provider.FirmwareUpdateSimple(module, new MemoryStream(Encoding.ASCII.GetBytes(file))));

        Assert.Contains(sim.Commands, c => c == (uint)EcuCommands.FIRMWARE_UPDATE);
        var raw = sim.RawFrames.ToArray();
        // The expected raw order is 0x11 and 0x12, then for each data record two 0x13 frames and
        // one 0x14, then 0x15. Each request is answered on its id minus 0x10 by AnswerRaw.
        Assert.Equal(new uint[] { 0x11, 0x12, 0x13, 0x13, 0x14, 0x13, 0x13, 0x14, 0x15 }, raw.Select(f => f.Id));
        Assert.Equal(new byte[] { 0, 0, 0x10, 0 }, raw[1].Data);
        // Joined in order, the data of the 0x13 frames must be exactly the 32 record bytes.
        Assert.Equal(data, raw.Where(f => f.Id == 0x13).SelectMany(f => f.Data));
        Assert.Equal(100, progress.Last());
    }

    /// <summary>A stream that keeps what is written and reads back a prepared reply.</summary>
    private sealed class ReplyStream : Stream
    {
        /// <summary>
        /// Written keeps the request bytes for inspection. Each Read returns at most _chunk bytes,
        /// so a small chunk makes Transaction loop to collect a whole reply.
        /// </summary>
        public readonly MemoryStream Written = new();
        private readonly MemoryStream _reply;
        private readonly int _chunk;
        public ReplyStream(byte[] reply, int chunk = int.MaxValue) { _reply = new MemoryStream(reply); _chunk = chunk; }
        public override int Read(byte[] buffer, int offset, int count) => _reply.Read(buffer, offset, Math.Min(count, _chunk));
        public override void Write(byte[] buffer, int offset, int count) => Written.Write(buffer, offset, count);
        public override bool CanRead => true;
        /// <summary>
        /// Seeking and Length throw, so Transaction can only read the reply forward.
        /// </summary>
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }

    /// <summary>
    /// Builds a reply with the same layout Handle uses for success. With goodCrc false the stored
    /// CRC is the bitwise complement of the real one, which can never match.
    /// </summary>
    private static byte[] Reply(uint cmd, uint tag, byte[] payload, bool goodCrc)
    {
        byte[] r = new byte[16 + payload.Length + 4];
        BinaryPrimitives.WriteUInt32BigEndian(r, cmd);
        BinaryPrimitives.WriteUInt32BigEndian(r.AsSpan(4), tag);
        BinaryPrimitives.WriteUInt32BigEndian(r.AsSpan(8), (uint)payload.Length);
        BinaryPrimitives.WriteUInt32BigEndian(r.AsSpan(12), (uint)payload.Length);
        payload.CopyTo(r, 16);
        var crc = new Crc32();
        crc.Compute(r, 0, r.Length - 4);
        BinaryPrimitives.WriteUInt32BigEndian(r.AsSpan(r.Length - 4), goodCrc ? crc.CrcFinal : ~crc.CrcFinal);
        return r;
    }

    [Fact]
    public void TransactionFramesTheRequestAndChecksTheReplyCrc()
    {
        // The constructor arguments land in the request as the command at 0, the tag 9 at 4, 0x20
        // at 8 and 4 at 12. With no payload, the request is a 16-byte header plus its 4-byte CRC.
        var good = new ReplyStream(Reply(0x04100001, 9, new byte[] { 1, 2, 3, 4 }, true));
        byte[] got = new byte[4];
        using (var t = new Transaction(good, 0x04100001, 0x20, 4, 9, null))
        {
            Assert.True(t.Execute());
            Assert.Equal(4, t.GetResponsePayload(got, 0, 4));
        }
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, got);
        byte[] req = good.Written.ToArray();
        Assert.Equal(20, req.Length);
        Assert.Equal(new uint[] { 0x04100001, 9, 0x20, 4 }, Enumerable.Range(0, 4).Select(i => BinaryPrimitives.ReadUInt32BigEndian(req.AsSpan(4 * i))));
        var crc = new Crc32();
        crc.Compute(req, 0, 16);
        Assert.Equal(crc.CrcFinal, BinaryPrimitives.ReadUInt32BigEndian(req.AsSpan(16)));

        var bad = new ReplyStream(Reply(0x04100001, 9, new byte[] { 1, 2, 3, 4 }, false));
        using var tb = new Transaction(bad, 0x04100001, 0x20, 4, 9, null);
        // A bad reply CRC does not make Execute throw here. The failure appears when the payload
        // is read, as a ProtocolException.
        tb.Execute();
        Assert.Throws<ProtocolException>(() => tb.GetResponsePayload(got, 0, 4));

        // A reply that arrives a few bytes per read, and a complete transaction that reads past
        // the payload to the checksum.
        using (var split = new Transaction(new ReplyStream(Reply(0x04100001, 9, new byte[] { 5, 6, 7, 8 }, true), 3), 0x04100001, 0x20, 4, 9, null))
        {
            Assert.True(split.Execute());
            Assert.Equal(4, split.GetResponsePayload(got, 0, 4));
        }
        Assert.Equal(new byte[] { 5, 6, 7, 8 }, got);
        using var complete = new Transaction(new ReplyStream(Reply(0x04100001, 9, new byte[] { 1, 2, 3, 4 }, true)), 0x04100001, 0x20, 4, 9, null);
        // Execute(true) reads through to the checksum without any later GetResponsePayload call.
        Assert.True(complete.Execute(true));
    }

    [Fact]
    public void TransactionRejectsAReplyToAnotherCommandOrTag()
    {
        // The command in the reply differs from the request's, which throws; the next case differs
        // only in the tag, 8 instead of 9.
        using var other = new Transaction(new ReplyStream(Reply(0x04100002, 9, Array.Empty<byte>(), true)), 0x04100001, 0, 0, 9, null);
        Assert.Throws<UnexpectedCommandException>(() => other.Execute());

        using var wrongTag = new Transaction(new ReplyStream(Reply(0x04100001, 8, Array.Empty<byte>(), true)), 0x04100001, 0, 0, 9, null);
        Assert.Throws<UnexpectedCommandException>(() => wrongTag.Execute());

        // With IgnoreTTagResponse set, the same tag mismatch is accepted.
        using var ignored = new Transaction(new ReplyStream(Reply(0x04100001, 8, Array.Empty<byte>(), true)), 0x04100001, 0, 0, 9, null) { IgnoreTTagResponse = true };
        Assert.True(ignored.Execute());
    }
}
