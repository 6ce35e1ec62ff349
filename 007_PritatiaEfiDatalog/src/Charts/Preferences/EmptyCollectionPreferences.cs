/*
 * ICollectionPreferences that keeps nothing. CollectionId is 0, single lookups return null, Clear
 * and Save do nothing, and All and the math channel set return empty arrays.
 */
namespace Pritatia.Efi.Datalog.Charts.Preferences
{
    public class EmptyCollectionPreferences : ICollectionPreferences
    {
        #region ICollectionPreferences Members
        public long CollectionId
        {
            get { return 0; }
        }
        public void Clear(ChannelPreferences chPref) { }
        public void Clear(CommonChannelPreferences chPref) { }
        public ChannelPreferences GetChannelPreferences(PritatiaProductIdentifier productIdentifier, uint channelId, int index, IChartableChannel defaults = null) { return null; }
        public ChannelPreferences[] GetChannelPreferencesSet(PritatiaProductIdentifier productIdentifier, uint channelId, IChartableChannel defaults = null)
        {
            // The product channel set differs: it has MaxOpenDatalogs (5) entries, all null, so
            // indexes 0 to 4 are in range; the loop only repeats the array's default nulls.
            ChannelPreferences[] prefs = new ChannelPreferences[ChannelPreferences.MaxOpenDatalogs];
            for (int i = 0; i < prefs.Length; ++i) { prefs[i] = null; }
            return prefs;
        }
        public CommonChannelPreferences GetCommonChannelPreferences(PritatiaProductIdentifier productIdentifier, uint channelId, IChartableChannel defaults = null) { return null; }
        public ChannelPreferences GetMathChannelPreferences(PritatiaUUID mathChannel, int index = 0, IChartableChannel defaults = null) { return null; }
        public ChannelPreferences[] GetChannelPreferencesSet(PritatiaUUID mathChannel, IChartableChannel defaults = null) { return new ChannelPreferences[0]; }
        public void Save(CommonChannelPreferences common, ChannelPreferences indexedPreference = null) { }
        public ChannelPreferences[] All() { return new ChannelPreferences[0]; }
        #endregion
    }
}
