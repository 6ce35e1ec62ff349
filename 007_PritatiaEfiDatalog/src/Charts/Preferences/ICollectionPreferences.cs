/*
 * Reads, saves and clears per-channel chart preferences within one view collection, which
 * CollectionId identifies. Settings common to a channel are kept apart from indexed entries, so
 * one channel can carry several indexed preference sets. Math channels are looked up by UUID
 * rather than by product and channel id.
 */
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Resources;

namespace Pritatia.Efi.Datalog.Charts.Preferences
{
    public interface ICollectionPreferences
    {
        long CollectionId { get; }

        CommonChannelPreferences GetCommonChannelPreferences(PritatiaProductIdentifier productIdentifier, uint channelId, IChartableChannel defaults = null);
      
        ChannelPreferences GetChannelPreferences(PritatiaProductIdentifier productIdentifier, uint channelId, int index,
            IChartableChannel defaults = null);
       
        ChannelPreferences[] GetChannelPreferencesSet(PritatiaProductIdentifier productIdentifier, uint channelId, IChartableChannel defaults = null);
        
        ChannelPreferences GetMathChannelPreferences(PritatiaUUID mathChannel, int index = 0,
            IChartableChannel defaults = null);

        ChannelPreferences[] GetChannelPreferencesSet(PritatiaUUID mathChannel, IChartableChannel defaults = null);
      
        void Save(CommonChannelPreferences common, ChannelPreferences indexedPreference = null);
        ChannelPreferences[] All();

        /// <summary>
        /// Clear is overloaded to remove either one indexed entry or a channel's common settings.
        /// </summary>
        void Clear(ChannelPreferences chPref);

        void Clear(CommonChannelPreferences chPref);
    }
}
