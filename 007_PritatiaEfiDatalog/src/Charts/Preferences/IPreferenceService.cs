/*
 * Hands out the preference store for a view collection and copies preferences from one collection
 * to another.
 */
using Pritatia.Efi.Datalog.Charts.Views;

namespace Pritatia.Efi.Datalog.Charts.Preferences
{
    public interface IPreferenceService
    {
        ICollectionPreferences GetCollectionService(ChartViewCollection collection);

        ICollectionPreferences Copy(ChartViewCollection source, ChartViewCollection destination, bool overright = true);
    }
}
