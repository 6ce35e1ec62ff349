using Pritatia.Efi.Logging;
using System.Collections.Generic;
using System.Threading;

namespace Pritatia.Efi.Comms.Endpoints
{
    /// <summary>
    /// This thread will facilitate the event notification loop for threading.
    /// The reason for this is that the event for the endpoint provider has an
    /// event that is called when an endpoint becomes available.  In some cases
    /// the feedback thread used to validate endpoint can attempt to write a debug
    /// message while another part of the UI is trying to write to this debug
    /// stream...  As a result this is throwing an interthreading exception in
    /// test applications.  This queue helps to get around the threading limitation.
    /// </summary>
    internal class EventThread : PritatiaThread
    {
        /// <summary>
        /// Thread safe event - internal access -> goes to "module available" event forwarded in endpoint manager.
        /// </summary>
        private ModuleAvailableHandler? _internalModuleAvailableEvent;

        /// <summary>
        /// Thread safe event
        /// </summary>
        internal event ModuleAvailableHandler ModuleAvailable
        {
            // Wakes the loop after a handler is added, so queued notices that were waiting for a
            // first listener go out without waiting for the 10 second pause to run out.
            add
            {
                lock (_eventLock)
                {
                    _internalModuleAvailableEvent += value;
                }
                WakeUp();
            }
            remove
            {
                lock (_eventLock)
                {
                    _internalModuleAvailableEvent -= value;
                }
            }
        }

        /// <summary>
        /// event access lock
        /// </summary>
        private object _eventLock = new object();

        /// <summary>
        /// dequeue access lock
        /// </summary>
        private object _qlock = new object();


        /// <summary>
        /// Queue to use for notification entries
        /// </summary>
        private Queue<ModuleAvailableEventArgs> _q;

        /// <summary>
        /// Reference to the main endpoint provider.
        /// </summary>
        private EndpointProvider _endpointProvider;

        /// <summary>
        /// Creates a new event thread class to facilitate event notification.
        /// </summary>
        /// <param name="ep">The endpoint provider that created this object.</param>
        /// <param name="logger">Logging device to use - allowed to be null.</param>
        public EventThread(EndpointProvider ep, IPritatiaLogger logger)
            : base(CancellationToken.None, logger, true)
        {
            _endpointProvider = ep;
            _q = new Queue<ModuleAvailableEventArgs>();
        }

        /// <summary>
        /// Add a new event args object to the queue for notification.
        /// </summary>
        /// <param name="e">The endpoint event.</param>
        internal void Add(ModuleAvailableEventArgs e)
        {
            // Only enqueue and dequeue take this lock. Run reads Count without it, so a count that
            // is briefly stale only delays delivery until the next wake-up.
            lock (_qlock)
            {
                _q.Enqueue(e);
            }

            // Wakes the loop so the event goes out at once instead of after the pause.
            WakeUp();
        }

        /// <summary>
        /// Disposer - clears queue.
        /// </summary>
        /// <param name="disposing">true to destroy managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Queued notices that have not been sent are dropped on dispose and never delivered.
            lock (_qlock)
            {
                _q.Clear();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Th event notification loop - processing events.
        /// </summary>
        protected override void Run()
        {
            while (Running == true)
            {
                const int WAITINTERVAL_MILLS = 10000;
                // The loop sleeps until Add or a subscribe calls WakeUp, or until 10 s pass. That
                // timeout is a safety net, so a missed wake-up delays delivery by at most that
                // long.
                Pause(WAITINTERVAL_MILLS);

                ModuleAvailableEventArgs? evArgs = null;
                while ((Running == true) && (_q.Count > 0))
                {
                    lock (_qlock)
                    {
                        evArgs = _q.Dequeue();
                    }

                    // With no subscriber yet, the loop waits once for up to 2 s so that start-up
                    // code can register. If still nobody is listening, the notice is dequeued and
                    // lost.
                    if (_internalModuleAvailableEvent == null)
                    {
                        Logger.Info("EvntAval-no clients");
                        {
                            // Dev-Note: Wait a bit and then check for event for a while if there is no event.
                            // This allows the app that is set to start this class to go through it's  init look
                            // and register their event listeners.  Typically handled with a countdown latch.
                            const int TWOSEC_MILLS = 2000;
                            Pause(TWOSEC_MILLS);
                        }

                        if (Running == false)
                        {
                            break; //early bail
                        }

                        if (_internalModuleAvailableEvent == null)
                        {
                            Logger.Info("Still no clients!");
                        }
                    }
                    Logger.Info($"EvntAval*[{evArgs?.Descriptor}]");
                    // Handlers run while the provider's endpoint lock is held, so that delivery is
                    // ordered against endpoint list changes. A handler that waits on another
                    // thread holding this lock will deadlock.
                    lock (_endpointProvider._endpointLock)
                    {
                        // Running is checked again under the lock, so no event is raised after
                        // shutdown has begun.
                        if (Running == true)
                        {
                            _internalModuleAvailableEvent?.Invoke(evArgs);
                        }

                        Logger.Info($"EvntAval snt?{_internalModuleAvailableEvent != null}:q{_q.Count},runing:{Running}");
                    }
                }
            }
        }
    }

}
