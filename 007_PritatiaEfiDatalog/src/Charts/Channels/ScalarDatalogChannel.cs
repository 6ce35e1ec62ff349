/*
 * Builds scalar channels for the channels found in a datalog. Create reads the product database
 * record unless the channel is flagged as an override, and it accepts only scalar value types. The
 * constructor applies values in layers: database defaults, a label derived from the id when no
 * record exists, strings and range from the log's own descriptions, and then, for non-override
 * channels, the user's saved preferences. The editing-string properties expose Min and Max as text
 * using the channel's format.
 */
using Pritatia.Efi.Datalog.Charts.Channels.Samples;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Database;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Db;
using Pritatia.Efi.Sdk;
using System;
using System.Globalization;
using System.Linq;

namespace Pritatia.Efi.Datalog.Charts.Channels {
    public class ScalarDatalogChannel : ScalarChannel {

        /// <summary>
        /// Any non-scalar database class throws NotImplementedException. A missing preference
        /// service is only logged, and the channel is still built.
        /// </summary>
        internal static ScalarDatalogChannel Create(ChannelInfo srcInfo, ScalarDatalogSource parent, ICollectionPreferences prefService) {
            PritatiaDbValueTypes dbValType = srcInfo.Type.PritatiaDbClass();
            var productDb = DatabaseProvider.Instance.GetDatabase<PritatiaProductDb>();
            Channel dbChannelInfo = null;
            if(!srcInfo.Flags.HasFlag(ChannelFlags.PritatiaChannelOverride)) {
                dbChannelInfo = Pritatia.Efi.Database.IO.ChannelReader.Read(srcInfo.ChannelId, srcInfo.Type, srcInfo.Source.Product, productDb);
            }
            if(dbValType == PritatiaDbValueTypes.Scalar) {
                if(prefService == null) {
                    Datalog.Logger.Warning("no pref service");
                }
                return new ScalarDatalogChannel(srcInfo, parent, dbChannelInfo, prefService);
            } else { throw new NotImplementedException("implement series for" + srcInfo.Type.ToString()); }
        }

        internal ScalarDatalogChannel(ChannelInfo srcInfo,ScalarDatalogSource parent, Channel dbChannel,ICollectionPreferences prefService)
            : base(srcInfo.Id, parent,dbChannel) {

            // A missing record, or one with id 0, gets a label built from the id. Predefined ids
            // get hex text such as 'Unknown 1a3' for 0x1A3, and all other ids get the converter's
            // name.
            if (dbChannel == null || dbChannel.Id == 0) {
                //create unknown db objects
                if (ChannelBitConverter.IsPredefined(srcInfo.Id)) {
                    _label = (string.Format("Unknown {0:x}", srcInfo.Id));
                } else {
                    _label = ChannelBitConverter.ToString(srcInfo.Id);
                } 
            }

            Id = srcInfo.Id;

            if (srcInfo.Source.ChannelDescriptionsPresent) {

                // Each description lookup passes the current value as the fallback.
                _label = srcInfo.GetString(StringIds.id_ds_channel_name, _label);

                _tooltip = srcInfo.GetString(StringIds.id_ds_channel_mouse_over_textname, _tooltip);
                var incomingFormat = srcInfo.GetString(StringIds.id_ds_num_format, null);
                if(!string.IsNullOrEmpty(incomingFormat)) {
                    _format = Strings.FormatFromC(incomingFormat);
                }

                // Equal bounds, such as both 0, are treated as no range, so the earlier Min and
                // Max are kept.
                if (srcInfo.Min != srcInfo.Max) {
                    _min = srcInfo.Min;
                    _max = srcInfo.Max;
                }
                _units = srcInfo.GetString(StringIds.id_ds_units, _units);
            }

            // load preferences for this channel
            ChannelPreferences.SetPreferences(_prePreferenceSettings, this);
            this.Override = srcInfo.Flags.HasFlag(ChannelFlags.PritatiaChannelOverride);
            if(!Override) {
                if (prefService != null) {
                    // User preferences are keyed by the source's product and serial, together with
                    // this channel's id and index.
                    PritatiaProductIdentifier pritatiaProdId = new PritatiaProductIdentifier(this.Source.Id.Product, (ulong)this.Source.Id.Serial);
                    ChannelPreferences usrPref = prefService.GetChannelPreferences(pritatiaProdId, Id, Index);
                    if (usrPref != null) {
                        ChannelPreferences.MergePreferences(this, this, usrPref);
                    }
                }
            }
        }

        /// <summary>
        /// A null Min gives null text. With format F2, a Min of 3 shows as 3.00 in the current
        /// culture.
        /// </summary>
        public string MinEditingString {
            get {
                if (string.IsNullOrEmpty(Format)) {
                    return Min?.ToString();
                } else { return Min?.ToString(Format); }
            }
            set {
                // Parsing uses the current culture, as the getter formats with it. Invalid text
                // leaves Min unchanged but still raises the change so the editor shows the stored
                // value again.
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out var dVal)) {
                    this.Min = dVal;

                    this.RaisePropChanged(nameof(MinEditingString));
                } else {
                    this.RaisePropChanged(nameof(MinEditingString));
                }
            }
        }

        public string MaxEditingString {
            get {
                if (string.IsNullOrEmpty(Format)) {
                    return Max?.ToString();
                } else { return Max?.ToString(Format); }
            }
            set {
                // Follows the same parsing and notification rules as MinEditingString.
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out var dVal)) {
                    this.Max = dVal; RaisePropChanged(nameof(MaxEditingString));
                } else { this.RaisePropChanged(nameof(MaxEditingString)); }
            }
        }
    }
}
