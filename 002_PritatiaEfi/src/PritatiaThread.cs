using System;
using System.Threading;
using Pritatia.Efi.Logging;


namespace Pritatia.Efi
{
    /// <summary>
    /// worker thread with Run method that executes repeatedly. Includes Start/Stop/Pause methods to
    /// control the worker thread. Run method executes repeated tasks until Stop method is executed.
    /// 
    /// Instantiating a new PritatiaThread creates an ready-to-run set of properties. Individual capabilities
    /// include control via Start, Stop, Pause, and Join.
    /// 
    /// </summary>
    public abstract class PritatiaThread : IDisposable
    {
        private Thread _workerThread;

        protected bool _disposedValue;


        private bool _running;

        protected AutoResetEvent ControlEvent { get; set; }

        protected CancellationToken CancelToken { get; set; }

        public string Name
        {
            get { return _workerThread.Name; }
        }

        protected IPritatiaLogger Logger { get; set; }

        public PritatiaThread(CancellationToken cancelTok, IPritatiaLogger logger = null, bool background = true)
        {
            Logger = DebugLogger.SafeLogger(logger);
            _workerThread = new Thread(DoRun)
            {
                IsBackground = background,
                Name = GetType().Name.ToString(),
            };
            ControlEvent = new AutoResetEvent(false);
            CancelToken = cancelTok;
            if (CancelToken != CancellationToken.None)
            {
                // Cancellation calls Stop, which clears the flag and wakes a paused worker. If the
                // token is already cancelled, Register runs Stop at once, before _running is set
                // below.
                CancelToken.Register(Stop);
            }
            _running = false;
        }

        /// <summary>
        /// Gets or sets flag indicating if thread should be running. Does not mean that the Run method is currently 
        /// executing tasks, as it could also be paused.
        /// </summary>
        public bool Running
        {
            get
            {
                if (CancelToken.IsCancellationRequested) return false; // external stop request always returns false.
                return _running;
            }
        }

        public void Start()
        {
            _running = true;
            // A Thread can be started only once, so a second Start throws.
            _workerThread.Start(this);
        }

        public void Pause(int sleepTimeMs)
        {
            if (_running)
            {
                // Returns early when WakeUp or Stop sets the event. The AutoResetEvent releases
                // one wait per Set, and a Set with no waiter stays pending, so the next Pause
                // returns immediately.
                ControlEvent?.WaitOne(sleepTimeMs);
            }
        }

        public void WakeUp()
        {
            ControlEvent?.Set();
        }

        /// <summary>
        /// Properly stops the running thread.
        /// Sets the 'running' flag to false, which should cause the
        /// Run method to exit the next time thread execution control passes through.
        /// </summary>
        public virtual void Stop()
        {
            _running = false;
            // Without this, a paused worker would only see the cleared flag after its full wait
            // had run out.
            WakeUp();
        }

        public bool Join(int milliseconds)
        {
            if (null == _workerThread)
            {
                return true;
            }

            return _workerThread.Join(milliseconds);
        }

        public void Join()
        {
            _workerThread.Join();
        }

        /// <summary>
        /// Continues to execute until Running flag is set to false. 
        /// Requires that users call Stop prior to letting the object garbage collect/destruct.
        /// 
        /// rate-control is done by calling the Pause method and specifying a wait time. Then the thread will
        /// block when Pause is called until the wait time expires. This allows a subclass to do all the
        /// work of a simple while loop and block controls internally. For instance, reading from a port or files, or 
        /// checking for updates from an API at a set interval, etc.
        /// 
        /// NOTE: in some cases, it's useful to override this method and use looping controls within your object's
        /// thread.
        /// </summary>
        protected virtual void Run()
        {
            while (Running)
            {
                // Each pass waits up to 10 * 1000 = 10,000 ms, so Stop relies on the event to end
                // the loop sooner.
                ControlEvent.WaitOne(10*1000);
            }
        }

        /// <summary>
        /// Starts execution of this.Run method.
        /// Don't call this method directly. Call Start() instead to make this thread object execute the method
        /// it's instantiated with.
        /// </summary>
        /// <param name="obj"> the object on which to call Run() </param>
        private static void DoRun(object obj)
        {
            if (obj is PritatiaThread pritatia)
            {
                try
                {
                    pritatia.Run();
                } catch(Exception e)
                {
                    pritatia.Logger.Error($"{pritatia.Name} DoRun():{e.Message}[{e.StackTrace}]");
                } finally
                {
                    // Cleared even when Run throws, so Running reports false once the worker has
                    // ended, whether or not Stop was called.
                    pritatia._running = false;
                }
            }
        }

        /// <summary>
        /// built in format description to help with debugging
        /// (name, running, cancellationrequested)
        /// </summary>
        /// <returns>(name, running, cancellationrequested)</returns>
        public override string ToString()
        {
            return Name + "(" + Running.ToString() + "," + CancelToken.IsCancellationRequested.ToString() + ")";
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Stop is called before the event is closed so that a paused worker is released
                // first.
                Stop();
                if (disposing)
                {
                    ControlEvent?.Close();
                    ControlEvent?.Dispose();
                }
                _disposedValue = true;
                // Pause and WakeUp use ?., so after disposal they do nothing.
                ControlEvent = null;
            }
        }

        ~PritatiaThread()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    
    }
}
