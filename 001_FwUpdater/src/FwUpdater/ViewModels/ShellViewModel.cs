/*
 * Lists the modules the endpoint provider announces, lets the user pick a firmware file, and
 * flashes it to the selected module while showing progress and status. Module and progress events
 * arrive on other threads and are queued onto the UI thread through the IDispatcher without
 * waiting. Refresh asks each USB-CAN transport to announce; modules reach the list only through
 * OnModuleAvailable, the one place Modules is changed. Flash attaches to the module's StatusUpdate
 * for one update and detaches whatever the outcome.
 */
using Pritatia.Efi.App;
using Pritatia.Efi.Comms;
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Comms.Transport;
using Pritatia.Efi.Comms.Transport.Can;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Primitives.ViewModels;
using Prism.Commands;
using Prism.Ioc;
using System.Collections.ObjectModel;
using System.IO;

namespace FwUpdater.ViewModels
{
    /// <summary>
    /// The updater window: the modules heard on the adapter, a refresh, and flashing a firmware file to
    /// the selected module with progress and status. App version and update check come from the base.
    /// </summary>
    public class ShellViewModel : UpdatableShellViewModel
    {
        private readonly EndpointProvider _endpointProvider;
        private readonly TransportManager _transportManager;
        private readonly IDispatcher _dispatcher;

        private ModuleAvailableEventArgs _selectedModule;
        private string _firmwareFilePath;
        private double _progress;
        private string _statusText;

        public ShellViewModel(IContainerExtension container) : base(container)
        {
            // Services come from the IoC locator; the container argument only goes to the base.
            _endpointProvider = IoC.Resolve<EndpointProvider>();
            _transportManager = IoC.Resolve<TransportManager>();
            _dispatcher = IoC.Resolve<IDispatcher>();

            RefreshCommand = new DelegateCommand(Refresh);
            BrowseCommand = new DelegateCommand(Browse);
            FlashCommand = new DelegateCommand(Flash);

            _endpointProvider.ModuleAvailable += OnModuleAvailable;
            DoAsyncUpdateCheck();
        }

        /// <summary>
        /// Holds one entry per module descriptor in first-seen order; a later event for the same
        /// descriptor replaces its entry in place.
        /// </summary>
        public ObservableCollection<ModuleAvailableEventArgs> Modules { get; } = new ObservableCollection<ModuleAvailableEventArgs>();

        public ModuleAvailableEventArgs SelectedModule
        {
            get => _selectedModule;
            set => SetProperty(ref _selectedModule, value);
        }

        public string FirmwareFilePath
        {
            get => _firmwareFilePath;
            set => SetProperty(ref _firmwareFilePath, value);
        }

        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public string StatusText
        {
            get => _statusText;
            set => SetProperty(ref _statusText, value);
        }

        public DelegateCommand RefreshCommand { get; }
        public DelegateCommand BrowseCommand { get; }
        public DelegateCommand FlashCommand { get; }

        // Raised on the endpoint event thread with the provider's lock held: hand over, don't wait.
        private void OnModuleAvailable(ModuleAvailableEventArgs e)
        {
            _dispatcher.Invoke(() =>
            {
                // Matches by descriptor, not by reference. Example: with the list [A, B, C], an
                // event for B gives i = 1, and a new module gives -1.
                int i = Modules.ToList().FindIndex(m => m.Descriptor.Equals(e.Descriptor));
                // Taken before the removal, while Modules[i] is still the old entry the selection
                // may point to.
                bool selected = i >= 0 && Modules[i] == SelectedModule;
                if (i >= 0)
                    Modules.RemoveAt(i);
                // An Available event puts the entry back at its old index (B stays at 1) or
                // appends a new module at Count; any other availability only removes it.
                if (e.Availability == Availability.Available)
                {
                    Modules.Insert(i >= 0 ? i : Modules.Count, e);
                    // Re-selects the replacement so the selection follows the module instead of
                    // being lost with the removed entry.
                    if (selected)
                        SelectedModule = e;
                }
            });
        }

        private void Refresh()
        {
            // Only reports whether an adapter is present; the module list is not cleared.
            StatusText = _transportManager.IsTransportAvailable ? "Searching for modules ..." : "No USB-CAN adapter found";
            // Only USB-CAN transports are asked; other transport types fall out of the as-cast as
            // null.
            _transportManager.ForEach(t => (t as UsbCanTransport)?.RequestAnnouncement());
        }

        private void Browse()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Firmware (*.bin;*.s19;*.srec;*.s37)|*.bin;*.s19;*.srec;*.s37|All files (*.*)|*.*" };
            // ShowDialog returns a nullable bool; cancelling keeps the previous path.
            if (dlg.ShowDialog() == true)
                FirmwareFilePath = dlg.FileName;
        }

        // Raised on the update task.
        private void OnStatusUpdate(long percent, string taskDescription)
        {
            _dispatcher.Invoke(() =>
            {
                // The long percent is assigned as it is, with no scaling.
                Progress = percent;
                // An empty description keeps the last status text, so progress-only updates don't
                // blank it.
                if (!string.IsNullOrEmpty(taskDescription))
                    StatusText = taskDescription;
            });
        }

        /// <summary>
        /// async void as a command handler: every failure is caught inside, since no caller could
        /// observe it.
        /// </summary>
        private async void Flash()
        {
            // module is null with no selection or no matching interface, and the handler is then
            // not attached.
            var module = SelectedModule == null ? null : _endpointProvider.GetEfiInterface<IEfiFirmwareUpdate>(SelectedModule.Descriptor);
            if (module != null)
                module.StatusUpdate += OnStatusUpdate;
            try
            {
                // Reset before anything can fail, so each attempt starts from zero.
                Progress = 0;
                StatusText = "Flashing ...";
                // Refused at once (throws) for a missing file, no endpoint for the module, or an update already running.
                using var image = File.OpenRead(FirmwareFilePath ?? "");
                // The file stream stays open until the update completes and is disposed when the
                // try block exits.
                await _endpointProvider.FirmwareUpdateSimple(module, image);
                StatusText = module.RequiresKeyCycleAfterUpdate ? "Done: cycle the key to start the new firmware" : "Done";
            }
            catch (Exception ex)
            {
                // Failures are logged and shown; the exception does not leave the handler.
                Log($"flash:{ex.Message}", PritatiaLogLevels.Error);
                StatusText = "Failed: " + ex.Message;
            }
            finally
            {
                // Detached in finally so later flashes of the same module don't stack handlers and
                // report twice.
                if (module != null)
                    module.StatusUpdate -= OnStatusUpdate;
            }
        }
    }
}
