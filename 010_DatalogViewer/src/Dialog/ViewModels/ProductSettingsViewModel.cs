/*
 * A settings page titled Products with no fields of its own, so committing it changes nothing.
 */
using Prism.Ioc;

namespace DatalogViewer.Dialog.ViewModels
{
    public class ProductSettingsViewModel : BaseAppSettingsViewModel
    {
        public ProductSettingsViewModel(IContainerExtension container, AppSettingsViewModel appSettingsVm)
            : base(container, appSettingsVm)
        {

        }

        public override string Title => "Products";

        public override void CommitChanges()
        {
        }
    }
}
