/*
 * Comparison-mode variant of the view collection view model; it adds nothing and passes the
 * comparison log and container to its base.
 */
using Pritatia.Efi.Datalog.Charts.Views;
using DatalogViewer.Dialog.ViewModels;
using Prism.Ioc;
using Pritatia.Efi.Resources;
using DatalogViewer.Models;

namespace DatalogViewer.ViewModels.Compare
{
    public class ComparisonViewCollectionViewModel : ViewCollectionViewModel
    {
        public ComparisonViewCollectionViewModel( ComparisonViewModel comparisonLog, IContainerExtension iocContainer) : base(comparisonLog, iocContainer)
        {
        }
    }
}
