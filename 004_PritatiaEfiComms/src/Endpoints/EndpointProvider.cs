/*
 * Keeps a cache of the controllers reachable over the transports that a TransportManager reports,
 * keyed by a string built from transport id and endpoint descriptor, and tells subscribers when
 * modules appear, change or go away. Transport availability events attach or detach announcement
 * handlers; each announcement either resolves a new endpoint object from the product it reports or
 * requeries a known one and decides whether the change is worth an event. Availability events are
 * handed to an EventThread instead of being raised inline. Cache entries and the per-endpoint
 * firmware-update cancellation sources are guarded by two separate locks, and when both are taken
 * together, _endpointLock is taken first.
 */
using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Comms.Protocol;
using Pritatia.Efi.Comms.Transport;
using Pritatia.Efi.Comms.Transport.Can;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Pritatia.Efi.Comms.Endpoints
{
    public class EndpointProvider : IDisposable
    {
        /// <summary>
        /// Cache of resolved endpoints. Keys come from ModuleDescriptor.ToString(transportId,
        /// descriptor), except that a GdiDisplay re-announced with a known serial reuses the key of
        /// the existing entry. Read and written only under _endpointLock.
        /// </summary>
        private Dictionary<string, EndpointState> _endpoints;
        /// <summary>
        /// Receives queued ModuleAvailableEventArgs and holds the ModuleAvailable subscribers. Set
        /// to null by Dispose, after which the null-conditional Add calls simply drop events.
        /// </summary>
        private EventThread _eventThread;
        /// <summary>
        /// Set first thing in Dispose so that announcements arriving during shutdown are ignored
        /// and no new endpoints are added.
        /// </summary>
        private bool _stopping;
        private Transport.TransportManager _transportManager;
        private IPritatiaLoggerProvider _logProvider;
        /// <summary>
        /// Static, so it spans every instance in the process. The constructor sets it and throws if
        /// it is already set, and Dispose does not clear it.
        /// </summary>
        internal static bool _instanceCreated;
        /// <summary>
        /// Monitor locks are re-entrant, so helpers such as DisconnectEndpoint can lock this again
        /// when called from a block that already holds it.
        /// </summary>
        internal object _endpointLock = new object();

        internal IPritatiaLogger _logger;

        /// <summary>
        /// Pairs a cached endpoint object with the descriptor and transport it was found on, plus
        /// per-endpoint status flags.
        /// </summary>
        private class EndpointState
        {
            internal EndpointDescriptor Descriptor;
            internal ITransport Transport;
            internal IEfiEndpoint Endpoint;
            /// <summary>
            /// Bit set of EndpointFlags. Bits are combined with | and cleared with &amp; ~, so with
            /// both set (value 3), clearing FirmwareUpdating leaves 2.
            /// </summary>
            internal EndpointFlags Flags;

            internal EndpointState(EndpointDescriptor d, IEfiEndpoint ep, ITransport transport)
            {
                Descriptor = d;
                Endpoint = ep;
                Transport = transport;
                Flags = EndpointFlags.None;
            }
        }

        /// <summary>
        /// Values are distinct bits (1 and 2), so both can be set at once even though the enum
        /// carries no Flags attribute.
        /// </summary>
        internal enum EndpointFlags
        {
            None,
            FirmwareUpdating = 1,
            FailedQueryModuleInfo = 2
        }

        /// <summary>
        /// Guards only _activeFwUpdateContextCollection. Where it is nested with _endpointLock, it
        /// is taken second.
        /// </summary>
        private object _firmwareUpdateContextLock = new object();
        /// <summary>
        /// One token source per endpoint key with a running FirmwareUpdateSimple task. The key's
        /// presence is what rejects a second concurrent update of the same endpoint.
        /// </summary>
        private Dictionary<string, CancellationTokenSource> _activeFwUpdateContextCollection;

        public IEnumerable<PritatiaModule> AvailableControllers
        {
            get
            {
                Monitor.Enter(_endpointLock);
                // Copies the modules into a list while the lock is held, so callers can enumerate
                // the result without holding the lock or seeing later cache changes.
                IEnumerable<PritatiaModule> retVal = _endpoints.Values.Select((eps) => { return eps.Endpoint.Module; }).ToList();
                Monitor.Exit(_endpointLock);
                return retVal;
            }
        }

        /// <summary>
        /// Linear scan returning the first cached endpoint whose Module equals targetHardware and
        /// that also implements T. Returns default(T), which is null for interface types, when
        /// nothing matches.
        /// </summary>
        public T GetEfiInterface<T>(PritatiaModule targetHardware)
        {
            T retVal = default;

            bool gotlock = false;
            try
            {
                // The ref overload sets gotlock only once the lock is actually taken, so the
                // finally releases only a lock that was acquired.
                Monitor.Enter(_endpointLock, ref gotlock);
                foreach (string k in _endpoints.Keys)
                {
                    _logger.Debug("Compare: " + _endpoints[k].Endpoint.Module?.ToString() + " =? " + targetHardware);

                    // Both conditions must hold. An endpoint with a matching module but of another
                    // type is skipped, and the scan goes on.
                    if (_endpoints[k].Endpoint.Module.Equals(targetHardware) && _endpoints[k].Endpoint is T)
                    {
                        retVal = (T)_endpoints[k].Endpoint;
                        break;
                    }
                }
            }
            finally
            {
                if (gotlock)
                {
                    Monitor.Exit(_endpointLock);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Direct key lookup instead of a scan. The descriptor's string form must equal the key
        /// used when the entry was added, or default(T) comes back.
        /// </summary>
        public T GetEfiInterface<T>(ModuleDescriptor moduleDescriptor)
        {
            T retVal = default;
            string mdKey = moduleDescriptor.ToString();
            bool gotlock = false;
            try
            {
                Monitor.Enter(_endpointLock, ref gotlock);
                if (_endpoints.ContainsKey(mdKey))
                {
                    IEfiEndpoint efiEp = _endpoints[mdKey].Endpoint;
                    if (efiEp is T)
                    {
                        retVal = (T)efiEp;
                    }
                }
            }
            finally
            {
                if (gotlock)
                {
                    Monitor.Exit(_endpointLock);
                }
            }
            return retVal;
        }

        public event EventHandler<EventArgs> CommsEventsISTHISHOWWEPROPOTHEREVENTS_LIKETRANSPORT;

        /// <summary>
        /// Terminate all modules, discard all info about them.
        /// </summary>
        public void FlushCache()
        {
            _logger.Info("Flushing/disconnecting endpoints ... ");
            // Entries are copied to an array and the dictionary cleared before any disconnect, so
            // the cache is already empty when the Unavailable notifications are queued.
            lock (_endpointLock)
            {
                EndpointState[] nsEPs = new EndpointState[_endpoints.Count];
                _endpoints.Values.CopyTo(nsEPs, 0);
                _endpoints.Clear();

                foreach (EndpointState s in nsEPs)
                {
                    DisconnectEndpoint(s);
                }
            }
        }

        /// <summary>
        /// Disconnects one endpoint and queues an Unavailable event that carries the module it had.
        /// The caller is expected to have removed the entry from _endpoints already.
        /// </summary>
        private void DisconnectEndpoint(EndpointState epPair)
        {
            _logger.Error("************* bring the firmware update cancel here!!!!!!! **************");
            if (epPair.Endpoint is Endpoint nsEP)
            {
                _logger.Info("Disconnecting " + epPair.Descriptor?.ToString());
                // Captured before Disconnect so the event reports the module as it was when
                // connected.
                PritatiaModule nsm = nsEP.Module;
                nsEP.Disconnect();
                lock (_endpointLock)
                {
                    // Built from the stored transport id and descriptor, so it names the same
                    // module that the earlier Available event did.
                    _eventThread?.Add(new ModuleAvailableEventArgs(new ModuleDescriptor(epPair.Transport.Id, epPair.Descriptor), Availability.Unavailable, this, nsm));
                }
            }
            else
            {
                // Endpoints that are not Endpoint instances are only logged: no Disconnect call
                // and no Unavailable event.
                _logger.Error("All endpoints should be derived from Endpoint:" + epPair.ToString() + " " + epPair.Endpoint?.ToString());
            }
        }

        /// <summary>
        /// Reacts to the transport manager. On Available it hooks the announcement handlers and
        /// connects the transport; on anything else it unhooks them, tears down every cached
        /// endpoint on that transport and disconnects it.
        /// </summary>
        private void OnTransportAvailable(TransportAvailableEventArgs e)
        {
            _logger.Debug("Transport Available:" + e.Availability + " " + e.Transport.Type + " " + e.Transport.Id);
            if (e.Availability == Availability.Available)
            {
                // A transport already connected when reported Available gets no handlers attached
                // here.
                if (!e.Transport.Connected)
                {
                    // Attached before Connect is called, so they are already in place for anything
                    // the transport raises while connecting.
                    e.Transport.EndpointAvailable += new EndpointAvailableHandler(EndpointAvailableHandler);
                    e.Transport.LinkEvents += new EventHandler<EventArgs>(LinkEventHandler);
                    if (!e.Transport.Connect())
                    {
                        _logger.Warning("Failed to connect to transport:" + e.Transport.Id);

                        // A new delegate over the same target and method compares equal to the one
                        // added, so this removes the earlier subscription.
                        e.Transport.EndpointAvailable -= new EndpointAvailableHandler(EndpointAvailableHandler);
                        e.Transport.LinkEvents -= new EventHandler<EventArgs>(LinkEventHandler);
                        return;
                    }
                }
            }
            else
            {
                e.Transport.EndpointAvailable -= new EndpointAvailableHandler(EndpointAvailableHandler);
                e.Transport.LinkEvents -= new EventHandler<EventArgs>(LinkEventHandler);

                lock (_endpointLock)
                {
                    // Indexes from the end and re-reads each key by position, because the
                    // dictionary cannot be modified while a foreach enumerates it.
                    for (int i = _endpoints.Count - 1; i >= 0; i--)
                    {
                        string epKey = _endpoints.Keys.ElementAt(i);
                        if (_endpoints[epKey].Transport.Equals(e.Transport))
                        {
                            _logger.Info("Endnt on transport, notify and rm");

                            // Nested inside _endpointLock, which sets the lock order that other
                            // code must follow when it needs both locks.
                            lock (_firmwareUpdateContextLock)
                            {
                                if (_activeFwUpdateContextCollection.ContainsKey(epKey))
                                {
                                    _logger.Warning("fnd upd cxt" + epKey);
                                    CancellationTokenSource ts = _activeFwUpdateContextCollection[epKey];
                                    // Cancels an update that is running on this endpoint. The
                                    // update task's finally removes the dictionary entry and
                                    // disposes the token source itself.
                                    ts.Cancel();
                                    // Briefly yields the thread after signalling cancellation,
                                    // then carries on with the teardown.
                                    Thread.Sleep(1);
                                }
                            }

                            // copy the reference and remove, then send notifications
                            EndpointState epPair = _endpoints[epKey];
                            // Removed before DisconnectEndpoint runs, so a re-announcement handled
                            // later finds no entry and resolves the endpoint afresh.
                            _endpoints.Remove(epKey);
                            DisconnectEndpoint(epPair);
                        }
                    }
                }
                _logger.Info("diss trans");
                // Runs after all endpoints on this transport have been removed and their
                // Unavailable events queued.
                e.Transport.Disconnect();
            }
        }

        private void LinkEventHandler(object sender, EventArgs e)
        {
            throw new NotImplementedException("TODO: Find all endpoints and check them and or tare them down/mark unavailable.");
        }

        /// <summary>
        /// Subscriptions are stored on the event thread, so handlers are invoked from there and not
        /// on the transport's thread.
        /// </summary>
        public event ModuleAvailableHandler ModuleAvailable
        {
            add
            {
                _eventThread.ModuleAvailable += value;
            }
            remove
            {
                _eventThread.ModuleAvailable -= value;
            }
        }

        /// <summary>
        /// Marks the endpoint, found by reference, as updating. The next valid announcement for it
        /// clears the mark and raises Available even if the module looks unchanged. An endpoint
        /// that is not cached is ignored.
        /// </summary>
        internal void NotifyBeginFirmwareUpdate(Endpoint endpoint)
        {
            lock (_endpointLock)
            {
                EndpointState? eps = _endpoints.Values.FirstOrDefault((es) => { return es.Endpoint == endpoint; });
                if (eps != null)
                {
                    eps.Flags |= EndpointFlags.FirmwareUpdating;
                }
            }
        }

        /// <summary>
        /// Decides whether an announcement refers to a cached endpoint and returns the key to use.
        /// Must be called with _endpointLock held, because it reads _endpoints.
        /// </summary>
        private bool HaveEndpoint(EndpointAvailableArgs e, out string endpointKey)
        {
            // Default key. For a GdiDisplay it is replaced by the key of the match, if there is
            // one.
            endpointKey = ModuleDescriptor.ToString(e.Transport.Id, e.EndpointDescriptor);
            // A GdiDisplay is matched by its CAN serial across all cached displays rather than by
            // exact key. A display announced again with another descriptor but the same serial is
            // treated as already known, and endpointKey points at the old entry.
            if (e.EndpointDescriptor is CanEndpointDescriptor ced &&
                CanEndpointDescriptor.TryToProduct(ced) == Products.GdiDisplay)
            {
                foreach (string k in _endpoints.Keys)
                {
                    EndpointState v = _endpoints[k];
                    if (v.Endpoint.Module.Product == Products.GdiDisplay &&
                        v.Descriptor is CanEndpointDescriptor ved &&
                        ved.Serial == ced.Serial)
                    {
                        endpointKey = k;
                        return true;
                    }
                }
                return false;
            }
            // For every other product, only an exact key match counts.
            return _endpoints.ContainsKey(endpointKey);
        }

        private void HandleSubsequentAnnouncements()
        {
        }

        /// <summary>
        /// Handles each endpoint announcement from a transport. It runs the whole decision under
        /// _endpointLock, and only events that are built get queued. Exceptions are logged by
        /// message and swallowed.
        /// </summary>
        private void EndpointAvailableHandler(EndpointAvailableArgs e)
        {
            var epDesc = e.EndpointDescriptor;
            this._logger.Info("Poss Endpnt?:"+e);
            // Announcements without a descriptor, or those arriving after Dispose has started, are
            // dropped silently.
            if (epDesc != null && !_stopping)
            {
                if (e.Availability == Availability.Available)
                {
                    ModuleAvailableEventArgs eventToSend = null;
                    try
                    {
                        Monitor.Enter(_endpointLock);
                        // _stopping is checked again after the lock is taken, because Dispose may
                        // have started while this thread waited for it.
                        if (!HaveEndpoint(e, out string key) && !_stopping)
                        {
                            IEfiEndpoint efiEndpoint = null;
                            // May open a stream and query the device while the lock is held, so
                            // other cache users wait for it.
                            efiEndpoint = ResolveEndpointInterface(e.Transport, e.EndpointDescriptor);
                            if (efiEndpoint != null)
                            {
                                this._logger.Info("new:" + efiEndpoint.GetType().Name + ", add to cache and ntfy clnts ...");
                                // Only resolved endpoints are cached. An unknown module gets an
                                // event with no module but no entry, so its next announcement is
                                // resolved again.
                                _endpoints.Add(key, new EndpointState(e.EndpointDescriptor, efiEndpoint, e.Transport));
                                eventToSend = new ModuleAvailableEventArgs(new ModuleDescriptor(e.Transport.Id, e.EndpointDescriptor), Availability.Available, this, efiEndpoint.Module);
                            }
                            else
                            {
                                _logger.Warning("Unknown module:" + e);
                                // Still reported as Available, just without a PritatiaModule
                                // attached.
                                eventToSend = new ModuleAvailableEventArgs(new ModuleDescriptor(e.Transport.Id, e.EndpointDescriptor), Availability.Available, this);
                            }
                        }
                        else if (!_stopping)
                        {
                            /**
                             * We are going to requery, and resolve oddities such as MiniKin*-NostradamusEcu in program mode.
                             */
                            IEfiEndpoint efiEndpoint = _endpoints[key].Endpoint;
                            // Kept to compare against the requeried module and to report in an
                            // Unavailable event if the requery fails.
                            PritatiaModule existing = efiEndpoint.Module;
                            PritatiaModule udpatedModule = null;

                            // FromDisposition modules are rebuilt by decoding the announcement
                            // itself, the same way ResolveEndpointInterface does. Others are
                            // queried over the endpoint's open stream.
                            if (existing.FromDisposition)
                            {
                                if (Transport.CAN.TryGetInterface(epDesc, out Products p, out Version fwV, out ushort htt, _logger))
                                {
                                    // Only major and minor come from the announcement. Patch is
                                    // fixed at 0, so an announced 2.5 becomes FirmwareVersion(2,
                                    // 5, 0).
                                    udpatedModule =
                                        new PritatiaModule(true) { Product = p, HttVersion = htt, FirmwareVersion = new FirmwareVersion(fwV.Major, fwV.Minor, 0) };
                                }
                            }
                            else
                            {
                                _logger.Warning($"endptAvabl requery exst {efiEndpoint}...");
                                // A failed query inside RequeryEndpoint is logged there and shows
                                // up here as null.
                                udpatedModule = RequeryEndpoint(efiEndpoint);
                            }

                            // A failed or invalid requery reports the old module as Unavailable
                            // but leaves the entry in the cache.
                            if (udpatedModule == null)
                            {
                                _logger.Warning(@"exstng endpnt requery returned null:" + existing);
                                eventToSend = new ModuleAvailableEventArgs(new ModuleDescriptor(e.Transport.Id, e.EndpointDescriptor), Availability.Unavailable, this, existing);
                            }
                            else if (!udpatedModule.Valid)
                            {
                                _logger.Warning("exstng endpnt not valid:" + udpatedModule + " existing:" + existing);
                                eventToSend = new ModuleAvailableEventArgs(new ModuleDescriptor(e.Transport.Id, e.EndpointDescriptor), Availability.Unavailable, this, existing);
                            }
                            else
                            {
                                // Valid requery: the cases below are checked in order and at most
                                // one raises an event.
                                EndpointState es = _endpoints[key];
                                // Set by NotifyBeginFirmwareUpdate. Cleared here so that only the
                                // first announcement after an update is reported unconditionally.
                                if (es.Flags.HasFlag(EndpointFlags.FirmwareUpdating))
                                {
                                    // For example, flags 3 (both bits) become 2, which keeps
                                    // FailedQueryModuleInfo.
                                    es.Flags = es.Flags & ~EndpointFlags.FirmwareUpdating;
                                    eventToSend = new ModuleAvailableEventArgs(new ModuleDescriptor(e.Transport.Id, e.EndpointDescriptor), Availability.Available, this, udpatedModule);
                                    _logger.Info("exstng FW upd flagged:" + udpatedModule + " existing:" + existing);
                                }
                                else if (udpatedModule.Flags.HasFlag(ModuleInfoFlags.BootMode) && !existing.Flags.HasFlag(ModuleInfoFlags.BootMode))
                                {
                                    eventToSend = new ModuleAvailableEventArgs(new ModuleDescriptor(e.Transport.Id, e.EndpointDescriptor), Availability.Available, this, udpatedModule);
                                    _logger.Info("exstng BootMode entered:" + udpatedModule + " existing:" + existing);
                                }
                                else if (!udpatedModule.Equals(existing))
                                {
                                    eventToSend = new ModuleAvailableEventArgs(new ModuleDescriptor(e.Transport.Id, e.EndpointDescriptor), Availability.Available, this, udpatedModule);
                                    _logger.Info("Newer or downgraded version:" + udpatedModule + " existing:" + existing);
                                }
                                else
                                {
                                    _logger.Info("Already know about -> current:" + udpatedModule + " existing:" + existing);
                                }
                            }

                            // Any event built in this branch with a non-null requeried module also
                            // replaces the endpoint's Module. That includes the invalid-module
                            // case, where udpatedModule is not null.
                            if (eventToSend != null)
                            {
                                // copy over the updated info
                                if (efiEndpoint is Endpoint epo && udpatedModule != null)
                                {
                                    // Assigned only after the comparisons above, which need the
                                    // old module in existing.
                                    epo.Module = udpatedModule;
                                }
                            }
                        }

                        // _stopping is checked once more so that nothing is queued after shutdown
                        // has begun.
                        if (eventToSend != null && !_stopping)
                        {
                            _logger.Info($"raise:{eventToSend} to {_eventThread}");
                            _eventThread?.Add(eventToSend);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged. The handler returns normally and the lock is
                        // released in the finally.
                        _logger.Error("Hndl Avail:" + ex.Message);
                    }
                    finally
                    {
                        Monitor.Exit(_endpointLock);
                    }
                }
                else
                {
                    _logger.Error("HOW DID I GET THIS EVENT?" + e);
                }
            }
        }

        /// <summary>
        /// Subscribes to the transport manager and starts the event thread. No endpoints exist
        /// until transports report in through OnTransportAvailable.
        /// </summary>
        public EndpointProvider(TransportManager transportManager, IPritatiaLoggerProvider logProvider = null)
        {
            // A second construction in the same process throws because the static flag is already
            // set.
            if (_instanceCreated)
            {
                throw new NotSupportedException("TransportManager intended to be singleton");
            }
            _instanceCreated = true;
            _transportManager = transportManager;
            _logProvider = logProvider;
            if (_logProvider == null)
            {
                _logProvider = new DefaultLogProvider();
            }

            // The same provider is passed on to every endpoint object created in
            // ResolveEndpointInterface.
            _logger = _logProvider.GetLogger("EnptPrvdr");

            _endpoints = new Dictionary<string, EndpointState>();
            _activeFwUpdateContextCollection = new Dictionary<string, CancellationTokenSource>();
            // Created before the TransportAvailable subscription, so handlers triggered by that
            // subscription can already queue events.
            _eventThread = new EventThread(this, _logger);

            // Subscribed before the event thread is started, so events queued before Start wait in
            // the thread's queue.
            transportManager.TransportAvailable += new TransportAvailableHandler(OnTransportAvailable);

            _eventThread.Start();

        }

        /// <summary>
        /// Reports the version of the assembly this code is compiled into, not that of any device.
        /// </summary>
        public override string ToString()
        {
            return "EndPtPrvdr:" + Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Attempt to re-read the module ID i.e. on success entey into boot mode.
        /// </summary>
        public PritatiaModule QueryAndUpdateEndpoint(IEfiEndpoint existingEndpoint)
        {
            // Stays null unless a query returns a module, so null means either no change or a
            // failure.
            PritatiaModule updatedModule = null;
            try
            {
                // Anything that is not an Endpoint is skipped, and null is returned.
                if (existingEndpoint is Endpoint ep)
                {
                    // This exception is caught by the handler below, so callers see only a logged
                    // warning and a null result.
                    if (!ep.Module.FromDisposition)
                    {
                        throw new InvalidOperationException("Only for FromDisposition modules!");
                    }
                    // A null result leaves ep.Module as it was.
                    PritatiaModule newModule = Endpoint.QueryModule(ep.TransportStream, _logger);
                    // On success both the return value and ep.Module refer to the new module
                    // object.
                    if (newModule != null)
                    {
                        updatedModule = newModule;
                        ep.Module = updatedModule;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warning("Requerying " + existingEndpoint + ": " + ex);
            }
            return updatedModule;
        }

        /// <summary>
        /// Queries the module over the endpoint's existing stream without assigning it anywhere.
        /// Returns null for non-Endpoint objects or when the query throws.
        /// </summary>
        private PritatiaModule RequeryEndpoint(IEfiEndpoint existingEndpoint)
        {
            PritatiaModule updatedModule = null;
            try
            {
                if (existingEndpoint is Endpoint exEp)
                {
                    // Called from both EndpointAvailableHandler and TryQueryModuleAsync while
                    // _endpointLock is held.
                    updatedModule = Endpoint.QueryModule(exEp.TransportStream, _logger);
                    _logger.Warning($"ReqryEndpnt:{updatedModule}");
                }
            }
            catch (Exception ex)
            {
                _logger.Warning("Requerying " + existingEndpoint + ": " + ex);
            }
            return updatedModule;
        }

        /// <summary>
        /// Creates and connects the endpoint object for an announced descriptor, or returns null.
        /// The module comes from decoding the announcement when possible, otherwise from a query
        /// over a newly opened stream. Its Product selects the concrete endpoint class.
        /// </summary>
        private IEfiEndpoint ResolveEndpointInterface(ITransport transport, EndpointDescriptor endpointDescriptor)
        {
            Endpoint efiEndpoint = null;
            PritatiaModule? holderModule = null;
            TransportStream openedStream = null;

            _logger.Info($"Rslv enpnt:{endpointDescriptor} on {transport}");

            // Connect's result is not checked here. The query path below checks Connected again
            // before opening a stream.
            if (!transport.Connected)
            {
                transport.Connect();
            }

            string s = "";
            // When the announcement itself carries the product and version, no stream is opened
            // yet. The module is marked with the true constructor argument, which is what
            // FromDisposition checks elsewhere rely on.
            if (Transport.CAN.TryGetInterface(endpointDescriptor, out Products p, out Version fwV, out ushort htt, _logger))
            {
                s += $"ann-dispo:{p}";
                holderModule =
                    new PritatiaModule(true) { Product = p, HttVersion = htt, FirmwareVersion = new FirmwareVersion(fwV.Major, fwV.Minor, 0), Description = p.ToString() };
            }
            else
            {
                s += $"query mod on {endpointDescriptor}";
                // Without a connected transport no stream is opened and holderModule stays null,
                // so the endpoint is discarded below.
                if (transport.Connected)
                {
                    openedStream = transport.Open(endpointDescriptor);
                    holderModule = Endpoint.QueryModule(openedStream, _logger);
                }
            }
            s += $":res:{holderModule}";
            _logger.Info(s);
            // Null or invalid modules produce no endpoint, and any stream opened for the query is
            // closed first.
            if (holderModule == null || !holderModule.Valid)
            {
                // discard non-module endpoints
                if (openedStream != null)
                {
                    openedStream.Close();
                }
                return null;
            }
            else
            {
                // Each product listed maps to one endpoint class. Products not listed fall to the
                // default case.
                switch (holderModule.Product)
                {
                    case Products.FlatTwin2:
                    case Products.InlineFour2:
                    case Products.InlineFourV3:
                    case Products.OmniV1:
                    case Products.OmniV1Hardened:
                    case Products.OmniV3:
                        efiEndpoint = new Ecu(this, _logProvider);
                        break;
                    case Products.MicroNos:
                    case Products.MicroNosMini2:
                    case Products.MiniEcu:
                    case Products.MiniEcuV3:
                    case Products.MiniNosInjectionV3:
                    case Products.MiniNosInjectionV4:
                    case Products.MiniNosInjectionV5:
                    case Products.MiniNosV1:
                    case Products.MiniNosV2:
                    case Products.NostradamusEcu:
                    case Products.ProMicroEcuV2:

                        efiEndpoint = new KinetisNosMini(this, _logProvider);
                        break;
                    case Products.GdiDisplay:
                        efiEndpoint = new GdiController(this, _logProvider);
                        break;

                    default:
                        // Unlisted products still get a generic endpoint when the descriptor is a
                        // SubTypedDevice. Anything else yields null.
                        if (endpointDescriptor.Type == EfiEndpointTypes.SubTypedDevice)
                        {
                            _logger.Warning("No known instance for " + endpointDescriptor.Type + " : create generic subtype class.");
                            efiEndpoint = new SubTypedEndpoint(this, _logProvider);
                        }
                        else
                        {
                            _logger.Warning("Not handling endpoint type:" + endpointDescriptor.Type + " : " + holderModule);
                        }
                        break;
                }
                // The stream opened for the query is reused. In the announcement path it is opened
                // only now, once an endpoint class is known.
                if (efiEndpoint != null)
                {
                    try
                    {
                        if (openedStream == null)
                        {
                            openedStream = transport.Open(endpointDescriptor);
                        }

                        // Only CommunicationsException is turned into a null result here. Other
                        // exceptions leave this method and are caught by EndpointAvailableHandler.
                        efiEndpoint.Connect(openedStream, holderModule);
                    }
                    catch (CommunicationsException cx)
                    {
                        _logger.Error("Error connecting endpoint:" + cx);
                        efiEndpoint = null;
                    }
                }
            }
            // Closes the stream for the paths that produced no endpoint: no class chosen, or
            // Connect failed.
            if (efiEndpoint == null && openedStream != null)
            {
                openedStream.Close();
            }
            return efiEndpoint;
        }

        /// <summary>
        /// This differs from the above. It is called after the device has entered firmware update/application.
        /// This means that EndpointState is no longer valid, in that the extended ID has changed and a new instance
        /// would be created from the above function.
        /// 
        /// We want to have a single instance, using the new module information in place of the old.
        /// </summary>
        /// <param name="efiEndpoint"></param>
        public async Task<bool> TryQueryModuleAsync(IEfiEndpoint efiEndpoint)
        {
            // Modules not built from an announcement need no requery, so they count as success
            // straight away.
            if (!efiEndpoint.Module.FromDisposition)
            {
                return true;
            }
            // Non-Endpoint objects cannot be requeried and count as failure.
            if (!(efiEndpoint is Endpoint eep))
            {
                return false;
            }

            // The query runs on a task-pool task. The returned task finishes with false on any
            // exception, lock failure or unknown endpoint.
            return await Task.Factory.StartNew(() =>
            {
                bool lg = false;
                bool outcome = false;
                try
                {
                    // Waits without a timeout. The else branch below logs only if the lock was not
                    // taken.
                    Monitor.Enter(_endpointLock, ref lg);
                    if (lg)
                    {
                        // Found by reference, so an endpoint that has been flushed or removed from
                        // the cache is reported as unknown.
                        EndpointState state = _endpoints.Values.FirstOrDefault((e) => { return efiEndpoint == e.Endpoint; });
                        if (state != null)
                        {
                            // A failed query sets a flag that is never cleared here, so each
                            // cached endpoint gets one failed attempt and later calls return false
                            // at once.
                            if (!state.Flags.HasFlag(EndpointFlags.FailedQueryModuleInfo))
                            {
                                if (efiEndpoint is Endpoint ep)
                                {
                                    _logger.Info("TryQAsync ...");
                                    PritatiaModule requeriedModule = RequeryEndpoint(ep);
                                    if (requeriedModule != null)
                                    {
                                        // The new data is copied into the existing ep.Module
                                        // object instead of replacing the reference, so the
                                        // endpoint keeps the same module instance.
                                        requeriedModule.CopyTo(ep.Module);
                                        outcome = true;
                                    }
                                    else
                                    {
                                        _logger.Warning("fald qry");
                                        state.Flags |= EndpointFlags.FailedQueryModuleInfo;
                                    }
                                }
                            }
                            else
                            {
                                _logger.Warning($"faild b4:{state.Flags}");
                            }
                        }
                        else
                        {
                            _logger.Warning("unknwn edpt");
                        }
                    }
                    else
                    {
                        _logger.Warning("no lck");
                    }
                }
                catch (Exception x)
                {
                    _logger.Warning("AsyncQryMod: " + x.Message);
                }
                finally
                {
                    if (lg)
                    {
                        Monitor.Exit(_endpointLock);
                    }
                }
                return outcome;
            });
        }

        /// <summary>
        /// Logs a protocol exception. When the transport underneath reports a timeout, the matching
        /// endpoint is removed from the cache and disconnected.
        /// </summary>
        public void NotifyException(ProtocolException exception)
        {
            string exmsg = "EndPt Exception: " + exception.Message;
            if (exception.InnerException != null)
            {
                exmsg += " inner:" + exception.InnerException.GetType() + " :" + exception.InnerException.Message;
            }
            _logger.Warning(exmsg);
            // Only TransportException inner exceptions are forwarded to the transport manager.
            // Other protocol errors are only logged.
            if (exception.InnerException is TransportException ftx)
            {
                _transportManager.NotifyException(ftx);
                // Only a timeout leads to teardown. Other transport errors leave the endpoint
                // cached.
                if (ftx.InnerException is TimeoutException ftop)
                {
                    lock (_endpointLock)
                    {
                        // Rebuilt the same way as cache keys, from transport id and endpoint. A
                        // GdiDisplay cached under another key through its serial match is not
                        // found here.
                        string key = ModuleDescriptor.ToString(ftx.Transport.Id, ftx.Endpoint);
                        if (_endpoints.Keys.Contains(key))
                        {
                            _logger.Info("Found endpoint causing exception!" + key);
                            EndpointState teardown = _endpoints[key];
                            _endpoints.Remove(key);
                            DisconnectEndpoint(teardown);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs a firmware update on a task and registers a cancellation source under the
        /// endpoint's key. The stream is owned from here on and closed on every path, including the
        /// early throw.
        /// </summary>
        public Task<bool> FirmwareUpdateSimple(IEfiFirmwareUpdate module, Stream firmwareStream)
        {
            CancellationTokenSource cancelSource = null;
            string endpointKey = null;
            string outcomeMessage = null;

            // Only the key is looked up under _endpointLock. The lock is released before the
            // update lock is taken, so the two are never nested here.
            lock (_endpointLock)
            {
                EndpointState? es = _endpoints.Values.FirstOrDefault((es) => { return es.Endpoint == module; });
                if (es != null)
                {
                    endpointKey = ModuleDescriptor.ToString(es.Transport.Id, es.Descriptor);
                }
            }

            // The check and the add happen under one lock, so two concurrent calls for the same
            // endpoint cannot both register.
            lock (_firmwareUpdateContextLock)
            {
                if (endpointKey != null)
                {
                    // A key already present means an update is still running for this endpoint.
                    if (!_activeFwUpdateContextCollection.ContainsKey(endpointKey))
                    {
                        cancelSource = new CancellationTokenSource();
                        _activeFwUpdateContextCollection.Add(endpointKey, cancelSource);
                    }
                    else
                    {
                        outcomeMessage = "already created" + endpointKey;
                    }
                }
                else
                {
                    outcomeMessage = $"upd, no endpt:{module}";
                }
            }
            // A null source means there is no cached endpoint or an update is already running.
            // Both throw the same generic Exception after logging.
            if (cancelSource == null)
            {
                if (outcomeMessage != null)
                {
                    _logger.Error(outcomeMessage);
                }
                firmwareStream.Close();
                throw new Exception("No endpoint or already updating");
            }
            return Task.Factory.StartNew(() =>
            {
                bool outcome = false;
                try
                {
                    _logger.Info(
                        $"Strt Task Upd {module} from {firmwareStream} mute:{module?.TransportMuteRequired}");
                    // Muting is possible only when the endpoint's stream runs over a
                    // UsbCanTransport. Otherwise an error is logged and the update goes ahead
                    // unmuted.
                    if (module.TransportMuteRequired)
                    {
                        bool muted = false;
                        if (module is Endpoint eep)
                        {
                            if (eep.TransportStream is TransportStream ts)
                            {
                                if (ts._transport is UsbCanTransport uct)
                                {
                                    uct.BroadcastMute(ts._endpoint, true);
                                    muted = true;
                                }
                            }
                        }
                        if (!muted)
                        {
                            _logger.Error("faild to snd mute:");
                        }
                    }
                    // The token is cancelled by OnTransportAvailable when the transport goes away,
                    // and by Dispose.
                    module.Update(firmwareStream, cancelSource.Token);
                    outcome = true;
                }
                catch (Exception x)
                {
                    _logger.Error($"Upd {module}:{x.Message}");
                    // Rethrown after logging, so the returned task faults instead of returning
                    // false.
                    throw;
                }
                finally
                {
                    // Runs on success and failure alike, so the stream is closed and the key freed
                    // either way.
                    firmwareStream.Close();
                    lock (_firmwareUpdateContextLock)
                    {
                        // Frees the key so a later update of the same endpoint is accepted, and
                        // disposes the token source, which nothing else holds once it is removed.
                        _activeFwUpdateContextCollection.Remove(endpointKey);
                        cancelSource.Dispose();
                    }
                }
                _logger.Info($"Upd Cmplt:{outcome}");
                return outcome;
            }, cancelSource.Token);
        }

        /// <summary>
        /// Shuts down in order: stop accepting announcements, unhook transports, stop the event
        /// thread, then flush endpoints and cancel updates. No Unavailable events are delivered for
        /// the flushed endpoints, because _eventThread is null by then.
        /// </summary>
        public void Dispose()
        {
            _stopping = true;
            if (_eventThread != null)
            {
                _logger.Info("rm any trans evnt hndlrs");
                // Reads the manager's transport table directly, so handlers are removed from every
                // transport it currently holds.
                foreach (ITransport tr in _transportManager._transports.Values)
                {
                    tr.EndpointAvailable -= new EndpointAvailableHandler(EndpointAvailableHandler);
                    tr.LinkEvents -= new EventHandler<EventArgs>(LinkEventHandler);
                }

                // Waits at most 50 ms for the thread to end, and only logs if it does not.
                _eventThread.Stop();
                if (!_eventThread.Join(50))
                {
                    _logger.Warning("Failed to stop event thread.");
                }
                bool gotlock = false;
                // Waits up to 50 ms for any handler still holding the cache lock. The event thread
                // is disposed whether or not the lock was obtained.
                Monitor.TryEnter(_endpointLock, 50, ref gotlock);
                // With _eventThread null, the Add calls in DisconnectEndpoint and
                // EndpointAvailableHandler do nothing.
                _eventThread.Dispose();
                _eventThread = null;
                if (gotlock)
                {
                    Monitor.Exit(_endpointLock);
                }
                else
                {
                    _logger.Warning("Failed to get endpoint lock");
                }

                // FlushCache takes _endpointLock itself, and _stopping keeps new announcements
                // from repopulating the cache meanwhile.
                FlushCache();

                lock (_firmwareUpdateContextLock)
                {
                    // Cancels updates still running. Their finally blocks remove entries from the
                    // dictionary that is cleared here, and dispose the token sources.
                    foreach (CancellationTokenSource cs in _activeFwUpdateContextCollection.Values)
                    {
                        cs.Cancel();
                    }
                    _activeFwUpdateContextCollection.Clear();
                }
            }
        }
    }
}
