/*
 * Holds a log view model together with a chart object and a view-collection object, stored as
 * untyped references that the constructor sets once.
 */
using GongSolutions.Wpf.DragDrop;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Preferences;

namespace DatalogViewer.ViewModels
{
    internal class LogUxTrilogy
    {
        internal LogUxTrilogy(BaseLogViewViewModel log, object chart, object viewCollection)
        {
            _chartView = chart;
            _viewCollectionView = viewCollection;
            _log = log;
        }
        internal BaseLogViewViewModel _log;
        internal object _chartView;
        internal object _viewCollectionView;
    }


}
