/*
 * Collection preference service built on a chart view collection and a product database, both
 * passed to its base. Both Clear overloads are overridden to do nothing, so clearing a channel or
 * common preference has no effect through this service.
 */
using Pritatia.Efi.Database;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Datalog.Charts.Views;

namespace Pritatia.Efi.Datalog.Charts.Preferences
{
    /// <summary>
    /// A service for database persistence of charting preferences
    /// </summary>
    internal class ProductDbCollectionPreferenceService : CollectionPreferenceService
    {
        #region Constructor
        internal ProductDbCollectionPreferenceService(ChartViewCollection collection, PritatiaProductDb productDb)
            : base(collection, productDb)
        {
        }
        #endregion

        #region CollectionPreferenceService implementation

        public override void Clear(ChannelPreferences chPref) { }
        public override void Clear(CommonChannelPreferences chPref) { }
        #endregion
    }
}
