using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Views
{
    /// <summary>
    /// Loads, clones, saves and deletes view collections and their views, split into default and
    /// user collections.
    /// </summary>
    public interface IViewManagementService
    {
        ChartViewCollection GetDefaultCollection(long collectionID);

        ChartViewCollection GetUserCollection(long collectionID);

        /// <summary>
        /// Create a new, un-added, clone based on the provided. The Destination will not be set. No views will be
        /// duplicated.
        /// </summary>
        ChartViewCollection NewFrom(ChartViewCollection col);

        /// <summary>
        /// Default collections are looked up by product rather than by filter.
        /// </summary>
        T[] GetDefaultCollections<T>(Products[] productIdArray) where T : ChartViewCollection, IPritatiaPath;

        /// <summary>
        /// dbFilterString narrows the query; null applies no filter.
        /// </summary>
        T[] GetUserCollections<T>(string dbFilterString = null) where T : ChartViewCollection, IPritatiaPath;

        ChartView[] GetViews(ChartViewCollection collection);

        /// <summary>
        /// Returns new copies for the given views, not the same instances.
        /// </summary>
        ChartView[] DuplicateViewsFrom(ChartView[] views);

        /// <summary>
        /// Separate overloads persist a collection and a single view.
        /// </summary>
        void Save(ChartViewCollection newCollection);
        void Save(ChartView view);

        void Delete(ChartViewCollection collection);
        void Delete(ChartView view);
        void Delete(ChartViewChannel ch);
    }
}
