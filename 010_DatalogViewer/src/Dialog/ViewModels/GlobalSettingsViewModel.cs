/*
 * The General settings page, holding toolbar visibility and whether the change log shows at start.
 * Both values are read from the user settings at construction, and missing keys default to true.
 * CommitChanges writes both back. It also applies toolbar visibility at once when the registered
 * application information is the shell view model.
 */
using DatalogViewer.ViewModels;
using Pritatia.Efi.Apps;
using Pritatia.Efi.UserSettings;
using Prism.Ioc;

namespace DatalogViewer.Dialog.ViewModels
{
    /// <summary>
    /// Settings page for the shell: toolbar visibility and showing the change log at start.
    /// </summary>
    public class GlobalSettingsViewModel : BaseAppSettingsViewModel
    {
        private bool _toolbarVisible;
        private bool _showChangeLog;

        public GlobalSettingsViewModel(IContainerExtension container, AppSettingsViewModel settingsVm) : base(container, settingsVm)
        {
            var settings = container.Resolve<ISettings>();
            // Assigned to the fields directly, so loading the values does not mark the page dirty.
            _toolbarVisible = settings.Get("toolbrVis", true);
            _showChangeLog = settings.Get("shShwChgLog", true);
        }

        public override string Title => "General";

        public bool ToolbarVisible
        {
            get => _toolbarVisible;
            set => SetProperty(ref _toolbarVisible, value);
        }

        public bool ShowChangeLog
        {
            get => _showChangeLog;
            set => SetProperty(ref _showChangeLog, value);
        }

        public override void CommitChanges()
        {
            var settings = Container.Resolve<ISettings>();
            // The keys must match those read in the constructor, or a saved value would not load
            // back.
            settings.Set("toolbrVis", _toolbarVisible);
            settings.Set("shShwChgLog", _showChangeLog);
            // Checks registration before resolving, so a missing registration skips the live
            // update instead of failing.
            if (Container.IsRegistered<IPritatiaApplicationInformation>()
                && Container.Resolve<IPritatiaApplicationInformation>() is ApplicationShellViewModel shell)
            {
                // Only the toolbar is applied at once; the change-log choice is only stored.
                shell.ToolbarVisible = _toolbarVisible;
            }
        }
    }
}
