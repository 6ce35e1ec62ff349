/*
 * Edits the display preferences of a scalar channel, with one common set plus one set for each of
 * up to five log slots. In comparison view every slot that holds a log gets its own enabled
 * preferences, tied to the matching live channel. Otherwise only slot 0 is real and the rest are
 * disabled placeholders. Missing colours are filled in from the product database or a generated
 * default without marking the preferences dirty, and Ok saves the dirty sets and pushes them into
 * the live channels.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Pritatia.Efi;
using Pritatia.Efi.Database;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Database.User;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Logging;
using Prism.Ioc;
using ScalarChannel = Pritatia.Efi.Datalog.Charts.Channels.ScalarChannel;

namespace DatalogViewer.Dialog.ViewModels
{
    public class ScalarChannelConfigViewModel : PritatiaDialogViewModel<bool>
    {
        /// <summary>
        /// Number of log slots handled; DataSet and Preferences are read at indexes 0 to 4.
        /// </summary>
        private const int SourceCount = 5;

        private ICollectionPreferences _preferencesService;

        private IPritatiaLogger _logger;
        private DatalogViewer.ViewModels.BaseLogViewViewModel _log;

        public bool Comparing { get; protected set; }

        public ScalarChannel Channel { get; }
        public ChannelPreferences[] Preferences { get; }
        public CommonChannelPreferences CommonPreferences { get; }
        public int SelectedIndex { get; set; }
        public bool IsPreDefinedChannel { get; }

        /// <summary>
        /// Returns the channel shown in the given slot: the edited channel itself for its own slot,
        /// otherwise the first channel with the same Id among that slot's sources, or null when the
        /// slot is empty or no scalar match exists.
        /// </summary>
        private ScalarChannel FindDefaults(int index)
        {
            if (index == Channel.Index) return Channel;

            var l = _log.DataSet[index];
            Channel<float> c = null;
            switch (l)
            {
                case null:
                    return null;
                default:
                    foreach (var s in l.Sources)
                    {
                        if (s.TryFind(Channel.Id, out c))
                        {
                            return c as ScalarChannel;
                        }
                    }

                    return null;
            }
        }

        public ScalarChannelConfigViewModel(ScalarChannel series, DatalogViewer.ViewModels.BaseLogViewViewModel log, ICollectionPreferences preferences, IContainerExtension container)
            : base(DialogTypes.OkCancel, "Pritatia Performance Products")
        {
            Channel = series;
            _log = log;
            _preferencesService = preferences;
            SelectedIndex = Channel.Index;
            Comparing = _log is DatalogViewer.ViewModels.Compare.ComparisonViewModel;

            var channel = Channel;
            // When comparing from a slot other than 0, preferences are keyed on slot 0's matching
            // channel if it exists, falling back to the edited channel.
            if (Comparing && Channel.Index != 0)
            {
                var t = FindDefaults(0);
                if (t != null) channel = t;
            }

            var productIdentifier = new PritatiaProductIdentifier(channel.Source.Id.Product, channel.Source.Id.Serial);
            CommonPreferences = _preferencesService.GetCommonChannelPreferences(productIdentifier, channel.Id, channel);

            if (Comparing)
            {
                Preferences = preferences.GetChannelPreferencesSet(productIdentifier, channel.Id, channel);
                for (var index = 0; index < SourceCount; index++)
                {
                    if (Preferences[index] == null) continue;
                    // A slot is enabled only when the comparison holds a log there; for example
                    // logs in slots 0 and 2 enable those two and disable 1, 3 and 4.
                    Preferences[index].IsEnabled = (log.DataSet[index] != null);
                    Preferences[index].Defaults = FindDefaults(index);
                }
            }
            else
            {
                Preferences = new ChannelPreferences[SourceCount];
                Preferences[0] =
                    preferences.GetChannelPreferences(productIdentifier, channel.Id, 0, Channel);

                // Outside comparison only slot 0 is loaded; slots 1 to 4 are disabled placeholders
                // so the array has the same five entries as in the comparison case.
                for (var index = 1; index < SourceCount; index++)
                    Preferences[index] = new ChannelPreferences
                    {
                        IsEnabled = false
                    };
            }

            for (var index = 0; index < SourceCount; index++)
            {
                var preference = Preferences[index];
                if (preference == null) continue;
                if (!preference.IsEnabled) continue;

                // SuppressDefaults is on while the colour is filled in, and Dirty is cleared
                // afterwards, so an automatically chosen colour is not later saved as a user
                // change.
                preference.SuppressDefaults = true;

                if (preference.Color == null)
                {
                    var db = container.Resolve<PritatiaProductDb>();
                    if (db != null)
                    {
                        // The product database holds a System.Drawing colour, which is copied
                        // component by component into a WPF colour; if none is found, a colour is
                        // made from the preference id.
                        var chan = db.Deserialize<Pritatia.Efi.Database.Objects.Channel>(ChannelBitConverter.ToChannel(series.Id));
                        if (chan?.Color is System.Drawing.Color c)
                            preference.Color = Color.FromArgb(c.A, c.R, c.G, c.B);
                    }

                    preference.Color = preference.Color ?? ChannelPreferences.MakeDefaultColor(preference.Id);
                    preference.Dirty = false;
                }

                preference.SuppressDefaults = false;
            }

            _logger = container.Resolve<IPritatiaLogger>();
            IsPreDefinedChannel = ChannelBitConverter.IsPredefined(series.Id);
        }

        void UpdateLiveChannel(int index, IChartableChannel chartableChannel)
        {
            var channel = FindDefaults(index);
            if (channel != null)
            {
                // MergePreferences receives the live channel as both of its first two arguments.
                ChannelPreferences.MergePreferences(channel, channel, chartableChannel);
            }
        }


        protected override void Ok()
        {
            var saveGood = true;
            // Channels flagged Override are not persisted, but their live channels are still
            // updated below.
            if (Channel?.Override == true)
            {
                MessageBox.Show($"Channel {Channel.Label} from {Channel.Source} is not a well known Pritatia channel. Settings will not be saved.");
                saveGood = false;
            }

            var i = 0;
            try
            {
                var hasChanges = CommonPreferences.Dirty;

                // Common preferences are saved once with no slot set; the per-slot saves below
                // pass them along with each slot's set.
                if (hasChanges)
                    _preferencesService.Save(CommonPreferences, null);

                // The do-while always runs once: outside comparison only slot 0 is processed,
                // while comparing processes slots 0 to 4.
                do
                {
                    var chp = Preferences[i];
                    if (chp != null && chp.IsEnabled)
                    {
                        if (chp.Dirty)
                        {
                            if (saveGood)
                                _preferencesService.Save(CommonPreferences, chp);

                            UpdateLiveChannel(i, Preferences[i]);
                        }

                        var chan = FindDefaults(i);
                        // The slot's colour is copied to its live channel whether or not that slot
                        // was changed.
                        if (chan != null)
                            chan.Color = Preferences[i].Color;

                        // If the common preferences are dirty, update the live channel.
                        if (hasChanges)
                            UpdateLiveChannel(i, CommonPreferences);
                    }

                    ++i;
                } while (i < SourceCount && Comparing);
            }
            catch (Exception e)
            {
                // An exception stops the remaining slots; i names the slot that failed, and the
                // dialog still closes as confirmed.
                _logger.Error($"saving prefs[{i}]:{e.Message}");
                MessageBox.Show("Error saving preferences");
            }

            Selected = true;

            base.Ok();
        }
    }
}
