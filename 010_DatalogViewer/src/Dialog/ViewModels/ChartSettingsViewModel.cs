/*
 * A settings page that edits a copy of the program's chart settings. The live settings stay
 * untouched until commit. The copy's own change events mark the page dirty. CommitChanges stores
 * the copy in the user settings and, when possible, copies it onto the live object.
 */
using DatalogViewer.Models;
using Pritatia.Efi.Charts;
using Pritatia.Efi.UserSettings;
using Prism.Ioc;
using System.ComponentModel;

namespace DatalogViewer.Dialog.ViewModels
{
    /// <summary>
    /// Settings page editing a copy of the program's chart settings; commit stores the copy and
    /// applies it to the live settings.
    /// </summary>
    public class ChartSettingsViewModel : BaseAppSettingsViewModel
    {
        private readonly IChartSettings _liveSettings;

        public ChartSettingsViewModel(IContainerExtension container, AppSettingsViewModel settingsVm) : base(container, settingsVm)
        {
            _liveSettings = container.Resolve<IChartSettings>();
            // A copy built from the live settings, so unsaved edits never reach the charts.
            Settings = new ChartSettings(_liveSettings);
            // The base only sees this view model's own properties, so edits inside the copy are
            // hooked separately.
            Settings.PropertyChanged += OnSettingChanged;
        }

        public override string Title => "Charts";

        public ChartSettings Settings { get; }

        private void OnSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            Dirty = true;
        }

        public override void CommitChanges()
        {
            Settings.Save(Container.Resolve<ISettings>());
            // The copy is pushed to the live settings only when they are a ChartSettings.
            // Otherwise it is only stored.
            if (_liveSettings is ChartSettings live)
            {
                Settings.CopyTo(live);
            }
        }

        public override void Dispose()
        {
            // Unhooks the copy before the base removes its own handler.
            Settings.PropertyChanged -= OnSettingChanged;
            base.Dispose();
        }
    }
}
