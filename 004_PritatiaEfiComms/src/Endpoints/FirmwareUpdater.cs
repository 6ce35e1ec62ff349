using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Comms.Transport;
using Pritatia.Efi.Comms.Transport.Can;
using Pritatia.Efi.HTL;
using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using System;
using System.IO;
using System.Threading;

namespace Pritatia.Efi.Comms.Endpoints
{
    /// <summary>
    /// This clas is used to perform the actual program update.  The logic is based
    /// around the efi DIComms library with support added for tracking CAN messages,
    /// companies that implement the protocol without using CAN data and CAN packets
    /// and future class extensions.
    /// </summary>
    /// <remarks>Dev-Note: This is a monitored thread.  Updates on progress
    /// will be reported in 'Status' field of the Control state.</remarks>
    public class FirmwareUpdater : PritatiaThread
    {
        /// <summary>
        /// The endpoint module that will be updated by this class.
        /// </summary>
        protected IEfiFirmwareUpdate _efiModule = null!;

        /// <summary>
        /// Stream that that is the source of update information for the endpoint.
        /// </summary>
        protected Stream _firmwareStream = null!;

        /// <summary>
        /// Should the update process read configurations from the device before the
        /// update starts and then write the configuration back into the config banks
        /// after the update has been completed.
        /// </summary>
        protected readonly bool _restoreConfig;

        /// <summary>
        /// True when the program update <i>exits</i> without an exception being thrown.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// When an exception is encountered this field come get the exception details.
        /// </summary>
        public Exception UpdateException { get; private set; }

        /// <summary>
        /// This provides access for clients to the endpoint that performs the underlying
        /// control operation.
        /// </summary>
        public IEfiEndpoint? EfiEndpoint { get { return (IEfiEndpoint)_efiModule; } }

        /// <summary>
        /// Creates a new updater with the specified details - uses default value for restore config.
        /// </summary>
        /// <param name="efiModule">Efi module that controls the device.</param>
        /// <param name="firmwareStream">Stream that is the source of the firmware update .efi file.</param>
        /// <param name="cancelToken">Object that can cancel the program update process.</param>
        /// <param name="logger">Logger that is to receive status updates.  Allowed to be null.</param>
        public FirmwareUpdater(IEfiFirmwareUpdate efiModule, Stream firmwareStream, CancellationToken cancelToken, IPritatiaLogger logger = null)
            : this(efiModule, firmwareStream, false, cancelToken, logger)
        {

        }

        /// <summary>
        /// Creates a new updater with the specified details - uses default value - no cancel - and default value for restore config.
        /// </summary>
        /// <param name="efiModule">Efi module that controls the device.</param>
        /// <param name="firmwareStream">Stream that is the source of the firmware update .efi file.</param>
        /// <param name="logger">Logger that is to receive status updates.  Allowed to be null.</param>
        public FirmwareUpdater(IEfiFirmwareUpdate efiModule, Stream firmwareStream, IPritatiaLogger logger = null)
            : this(efiModule, firmwareStream, false, CancellationToken.None, logger)
        {

        }


        /// <summary>
        /// Creates a new updater with the specified details - uses default value - no cancel.
        /// </summary>
        /// <param name="efiModule">Efi module that controls the device.</param>
        /// <param name="firmwareStream">Stream that is the source of the firmware update .efi file.</param>
        /// <param name="restoreConfig">Restore config - default is false.</param>
        /// <param name="logger">Logger that is to receive status updates.  Allowed to be null.</param>
        public FirmwareUpdater(IEfiFirmwareUpdate efiModule, Stream firmwareStream, bool restoreConfig, IPritatiaLogger logger = null)
            : this(efiModule, firmwareStream, restoreConfig, CancellationToken.None, logger)
        {

        }

        /// <summary>
        /// Creates a new updater with the specified details.
        /// </summary>
        /// <param name="efiModule">Efi module that controls the device.</param>
        /// <param name="firmwareStream">Stream that is the source of the firmware update .efi file.</param>
        /// <param name="restoreConfig">Restore config - default is false.</param>
        /// <param name="cancelTok">Used to cancel the update process.</param>
        /// <param name="logger">Logger that is to receive status updates.  Allowed to be null.</param>
        public FirmwareUpdater(IEfiFirmwareUpdate efiModule, Stream firmwareStream, bool restoreConfig, CancellationToken cancelTok, IPritatiaLogger? logger = null)
            : base(cancelTok, logger, true) // Monitoring indicator.
        {
            _efiModule = efiModule;
            _firmwareStream = firmwareStream;
            this._restoreConfig = restoreConfig;

            Success = false;
        }

        /// <summary>
        /// Wrapper for the update status event listener.
        /// </summary>
        public event FirmwareUpdateStatusHandler StatusUpdate
        {
            add
            {
                _efiModule.StatusUpdate += value;
            }
            remove
            {
                _efiModule.StatusUpdate -= value;
            }
        }

        /// <summary>
        /// Helper function that returns the regions available for the pritatia module using the version header.
        /// </summary>
        /// <param name="module">Module to find region types to read.</param>
        /// <returns>Region array of the icf sections available in the device.</returns>
        private ParameterGroups[] GetValidIcfs(PritatiaModule module)
        {
            // Uses the translation table that matches the module's product and HTT version when
            // one exists. Otherwise it falls back to every ParameterGroups value except 0 and the
            // mask.
            IPritatiaResource resource = LocatorProvider.Instance
                .GetLocator<IVersionedResourceLocator>()
                .Locate(ResourceType.Htt, module.Product, PritatiaBitConverter.ToVersion(module.HttVersion));

            if (resource.Available)
            {
                using Stream stream = resource.Open();
                PritatiaObjectReader reader = new PritatiaObjectReader(stream);
                return (reader.ReadNext(false) as TranslationTable)!.Regions;
            }

            System.Collections.Generic.List<ParameterGroups> r = new();
            foreach (var t in (ParameterGroups[])Enum.GetValues(typeof(ParameterGroups)))
            {
                // 0 and the mask are not real regions, so reading them as banks would fail.
                if ((t == 0) || (t == ParameterGroups.PRITATIA_REGION_MASK))
                {
                    continue;
                }
                r.Add(t);
            }
            return r.ToArray();
        }

        /// <summary>
        /// Backs all the banks in the devices up to the file system.
        /// </summary>
        private void Backup(IEfiControl mod, ParameterGroups[] regions)
        {
            // Each region is backed up on its own and any failure is only logged, so one bad bank
            // does not stop the rest or the update. Files go to the working directory as
            // "<region>_tmp.efi" and overwrite older ones.
            foreach (ParameterGroups region in regions)
            {
                try
                {
                    File.Delete(region + "_tmp.efi");
                    using Stream stream = mod.GetParameterStream(region);
                    PritatiaObjectReader reader = new PritatiaObjectReader(stream, PlatformTarget.Module);

                    if (reader.ReadNext(false) is IndividualConfigurationFile ff)
                    {
                        using FileStream fs = new FileStream(region + "_tmp.efi", FileMode.Create);
                        PritatiaObjectWriter writer = new PritatiaObjectWriter(fs, PlatformTarget.Module);
                        writer.Write(ff);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Error backing up " + region.ToString() + " :" + e.Message);
                }
            }
        }

        /// <summary>
        /// Helper function for restoring the configuration before the program update process.
        /// </summary>
        private void Restore(IEfiControl mod, ParameterGroups[] regions)
        {
            foreach (ParameterGroups region in regions)
            {
                try
                {
                    //load the file with the specified type.
                    using (Stream file = new FileStream(region + "_tmp.efi", FileMode.Open))
                    using (Stream stream = mod.GetParameterStream(region))
                    {
                        // Both streams skip the 12 byte header that the object writer put in
                        // front, so only the bank body is written back over the device's own
                        // header.
                        file.Position = stream.Position = SystemObjectContainerHeader.SystemObjectContainerHeaderSize; // skip the 12 byte header
                        file.CopyTo(stream); // write the file to the device.
                    }
                }
                catch (FileNotFoundException e)
                {
                    // A missing backup file, for example one whose backup failed, is only logged
                    // here as well.
                    Logger.Error("Error restoring " + region.ToString() + " :" + e.Message);
                }
                catch (Exception e)
                {
                    Logger.Error("Error restoring " + region.ToString() + " :" + e.Message);
                    UpdateException = e;
                }
            }
        }

        /// <summary>
        /// This is the main program update thread procedure.  Here we attempt to
        /// read in all the parameter banks - so they must be active and we will
        /// write them back out to the device after the program update.
        /// </summary>
        protected override void Run()
        {
            try
            {
                // The default is just the region table. It is used when the module is not an
                // IEfiEndpoint or when backup is off, and Restore uses the same list as Backup.
                var pritatiaIcfProperty = new ParameterGroups[] { ParameterGroups.PRITATIA_REGION_TABLE };
                IEfiControl? efiControl = _efiModule as IEfiControl;
                if (efiControl == null)
                {
                    // Backup and restore need IEfiControl, so the update refuses to start without
                    // it even when restoreConfig is false.
                    throw new Exception("Endpoint must support IEfiControl");
                }

                //do the file backup.
                if ((Running) && (_restoreConfig) && (efiControl != null))
                {
                    IEfiEndpoint? endpoint = efiControl as IEfiEndpoint;
                    if (endpoint != null)
                    {
                        pritatiaIcfProperty = GetValidIcfs(endpoint.Module);
                    }
                    Logger.Info("Bckng up cntrlr cfg: " + pritatiaIcfProperty.Length);
                    Backup(efiControl, pritatiaIcfProperty);
                }
                else if (!_restoreConfig)
                {
                    Logger.Info("Skipping config backup.");
                }

                Logger.Info("Fw updt with: " + _firmwareStream?.ToString());
                // On USB-CAN transports the endpoint's broadcasts are muted before flashing, so
                // periodic traffic does not mix with the bootloader exchange. Other transports
                // only log an error and go ahead.
                if (_efiModule.TransportMuteRequired == true)
                {
                    bool broadcastMuted = false;
                    Endpoint? endpt = _efiModule as Endpoint;
                    if (endpt != null)
                    {
                        TransportStream? epTransport = endpt.TransportStream as TransportStream;
                        if (epTransport != null)
                        {
                            UsbCanTransport? usbCanTransport = epTransport._transport as UsbCanTransport;
                            if (usbCanTransport != null)
                            {
                                // Nothing in this method turns the mute back off.
                                usbCanTransport.BroadcastMute(epTransport._endpoint, true); //always mute the endpoint if transport is CAN
                                broadcastMuted = true;
                            }
                        }
                    }
                    if (!broadcastMuted)
                    {
                        Logger.Error("fld to snd mute:");
                    }
                }

                //do the update
                _efiModule.Update(_firmwareStream, CancelToken);

                //write the files back out
                if (_restoreConfig && efiControl != null)
                {
                    Logger.Info("Restore cntrlr cfg");
                    Restore(efiControl, pritatiaIcfProperty);
                }

                // Success means only that nothing threw and no restore write failed. A false return from Update is not checked
                // here.
                Success = UpdateException == null; //well - did not throw - so pass.
            }
            catch (Exception e)
            {
                //at this point we only work with the logger
                Logger.Error("fld fw updt:" + e.Message);
                // Exceptions are not rethrown. Callers must check Success or UpdateException after
                // the thread ends.
                UpdateException = e;
            }
            finally
            {
                // The updater owns the stream and always closes it, even after a failure, so the
                // stream cannot be used again for a retry.
                _firmwareStream?.Close();
                _firmwareStream?.Dispose();
            }
        }
    }
}
