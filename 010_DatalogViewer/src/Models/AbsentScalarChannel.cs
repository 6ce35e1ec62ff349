/*
 * Builds a scalar channel for a channel id and applies the preferences stored for its product,
 * serial number and index. When those preferences leave no label, it creates a default label from
 * the channel's class.
 */
using Pritatia.Efi;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Datalog.Charts.Preferences;
using System;

namespace DatalogViewer.Models
{
    class AbsentScalarChannel : ScalarChannel
    {
        public AbsentScalarChannel(ScalarChannelSource parent, uint ch, int index, Pritatia.Efi.Database.Objects.Channel dbChannel, ICollectionPreferences prefService)
            : base(ch, parent, dbChannel)
        {
            this.Index = index;
            this.Id = ch;

            //Load preferences
            PritatiaProductIdentifier id = new PritatiaProductIdentifier(parent.Id.Product, parent.SerialNumber);
            // Looks up the stored preferences by product identifier, channel id and index, then
            // hands them to MergePreferences with this channel as both of its first two arguments.
            ChannelPreferences chlPrefs = prefService.GetChannelPreferences(id, ch, this.Index, null);
            ChannelPreferences.MergePreferences(this, this, chlPrefs);

            // A default is built only when the label is null or empty. For example, an input
            // channel with IO index 3 becomes "Input 3". A channel that is not input, output or
            // extended keeps its empty label.
            if (string.IsNullOrEmpty(this._label))
            {
                if (ChannelBitConverter.IsInput(ch))
                {
                    this._label = $"Input {ChannelBitConverter.ToIOIndex(ch)}";
                }
                else if (ChannelBitConverter.IsOutput(ch))
                {
                    this._label = $"Output {ChannelBitConverter.ToIOIndex(ch)}";
                }
                else if (ChannelBitConverter.IsExtended(ch))
                {
                    //Extended defaults
                    this._label = $"Extended";
                }
            }
        }
    }
}
