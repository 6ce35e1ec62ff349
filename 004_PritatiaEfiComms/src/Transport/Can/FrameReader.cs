/*
 * Runs a background loop that drains frames from the USB-CAN driver and raises one event per
 * frame. Extended frames whose id decodes as a command go to CommandFrameReceived. Extended frames
 * aimed at the dash or at broadcast go to DataFrameReceived. Every other extended frame, every
 * standard frame, and every frame while raw-only mode is on goes to RawFrameReceived. Between
 * drain passes the loop waits on the driver's named frame-ready event, or, when that cannot be
 * opened, waits out a short polling interval. Handlers run on this reader thread.
 */
using Pritatia.Efi.Configuration;
using Pritatia.Efi.Logging;
using Pritatia.Efi.UsbCan;

namespace Pritatia.Efi.Comms.Transport.Can
{
    /// <summary>
    ///   Abstracts away the raw CAN frame parsing and serves frames and streams based on their identifiers
    /// </summary>
    internal class FrameReader : PritatiaThread
    {
        #region Configurable Values
        /// <summary>
        /// Longest wait between drain passes when the ready event is available, read once from
        /// configuration with a default of 1000 ms; a signal on the event ends the wait sooner.
        /// </summary>
        private int _chillTimeMs = PritatiaConfiguration.Instance(PritatiaConfiguration.GetMyConfigPath()).GetInt("CanReadChillTimeMs", 1000);
        #endregion //Configurable Values

        #region Constructors

        public FrameReader(CancellationToken cancelTok, IUsbCanDriver driver, IPritatiaLoggerProvider loggerProvider) : base(cancelTok, null, true)
        {
            this._logger = loggerProvider.GetLogger("FrmRdr");
            this._driver = driver;
        }
        #endregion //Constructors

        #region Fields
        IPritatiaLogger _logger;
        IUsbCanDriver _driver;
        /// <summary>
        /// Set by EnableRawOnlyMode from another thread and read for every frame, so a change
        /// applies from the next frame read.
        /// </summary>
        bool _enableRawOnly;
        #endregion //Fields

        #region Thread Worker
        protected override void Run()
        {
            WaitHandle[] wh = new WaitHandle[2];
            int sleep = this._chillTimeMs;

            wh[0] = this.ControlEvent;
            EventWaitHandle? ewh = null;
            bool haveReadyEvent;
            try
            {
                // Opens the system-wide event by name; TryOpenExisting returns false when no such
                // event exists yet.
                haveReadyEvent = EventWaitHandle.TryOpenExisting("Global\\PritatiaUsbCanFrameReadyEvent", out ewh);
            }
            catch (PlatformNotSupportedException)
            {
                // Named events exist only on Windows.
                haveReadyEvent = false;
            }
            if (!haveReadyEvent)
            {
                this._logger.Warning("Couldn't get the frame available event from the driver.");
                // Without the event, both wait slots hold the control event. The wait then ends
                // only on a control signal or after the polling interval, 20 ms by default.
                wh[1] = this.ControlEvent;
                sleep = PritatiaConfiguration.Instance(PritatiaConfiguration.GetMyConfigPath()).GetShort("CanNoDataReadyEventSleepMs", 20);
            }
            else
            {
                wh[1] = ewh;
            }

            this._logger.Info($"Started");

            // Id and length of the frame in progress, kept only so the error log can name it. They
            // are reset to 0 and 8 after each dispatch.
            uint lastFrameDebug = 0;
            byte lastDlcDebug = 8;
            do
            {
                try
                {
                    UsbCan.UsbCanDriver.CanFrame frm = new UsbCan.UsbCanDriver.CanFrame();
                    // One 8-byte buffer is reused for every read. This works because CanFrameEvent
                    // copies the bytes it is given.
                    byte[] buffer = new byte[8];

                    // Keeps reading until Read returns false or the thread stops running, then
                    // falls through to the wait.
                    while (this._driver.Read(ref frm, buffer) && this.Running)
                    {
                        if (frm.Extended == 1)
                        {
                            lastFrameDebug = frm.Id;
                            lastDlcDebug = frm.DataLength;

                            CanId frameId = new CanId(lastFrameDebug);

                            // The command check comes first, so a command addressed to the dash
                            // still goes to CommandFrameReceived.
                            if (!this._enableRawOnly && frameId.Type == CanIdType.Command)
                            {
                                this.CommandFrameReceived?.Invoke(new CanFrameEvent(lastFrameDebug, buffer, lastDlcDebug, true, (frm.RemoteRequest == 1)));
                            }
                            else
                            {
                                if (!this._enableRawOnly && (frameId.TargetId == CanEndpointIds.Dash || frameId.TargetId == CanEndpointIds.Broadcast))
                                {
                                    this.DataFrameReceived?.Invoke(new CanFrameEvent(lastFrameDebug, buffer, lastDlcDebug, true, (frm.RemoteRequest == 1)));
                                }
                                else
                                {
                                    this.RawFrameReceived?.Invoke(new CanFrameEvent(lastFrameDebug, buffer, lastDlcDebug, true, (frm.RemoteRequest == 1)));
                                }
                            }
                            lastFrameDebug = 0;
                            lastDlcDebug = 8;
                        }
                        else
                        {
                            this._logger.Debug($"Received a standard frame {lastFrameDebug}");
                            lastFrameDebug = frm.Id;
                            lastDlcDebug = frm.DataLength;
                            // Standard 11-bit frames skip CanId parsing and are always raised as
                            // raw frames.
                            this.RawFrameReceived?.Invoke(new CanFrameEvent(frm.Id, buffer, frm.DataLength, false, (frm.RemoteRequest == 1)));
                            lastFrameDebug = 0;
                            lastDlcDebug = 8;
                        }
                    }
                    // Ends on a ready or control signal or on the timeout; the outer loop then
                    // checks Running again.
                    WaitHandle.WaitAny(wh, sleep);
                }
                catch (Exception ex)
                {
                    // A failing read or handler is logged with the id in progress and the loop
                    // carries on, so one error does not stop the thread.
                    this._logger.Error($"Error reading frame: current read:{new CanId(lastFrameDebug)} :{ex.Message}");
                }
            } while (this.Running);
            this._logger.Info($"Exiting");
        }
        #endregion //Thread Worker

        #region Data Raising

        public delegate void CanCommandFrameEventHandler(CanFrameEvent canFrameEvent);
        public delegate void CanDataFrameEventHandler(CanFrameEvent canFrameEvent);
        public delegate void CanRawFrameEventHandler(CanFrameEvent canFrameEvent);

        public event CanDataFrameEventHandler? DataFrameReceived;
        public event CanCommandFrameEventHandler? CommandFrameReceived;
        public event CanRawFrameEventHandler? RawFrameReceived;
        #endregion //Data Raising

        #region Public API

        /// <summary>
        /// While enabled, every extended frame goes to RawFrameReceived as well.
        /// </summary>
        public void EnableRawOnlyMode(bool enable)
        {
            this._enableRawOnly = enable;
            _logger.Info($"enable raw only {enable}");
        }

        public override string ToString() => $"frmrdr:{Running}";
        #endregion //Public API
    }
}
