using Arction.Wpf.Charting;
using Pritatia.Efi.Controls.Dialogs;
using Prism.Ioc;
using Prism.Modularity;

namespace Pritatia.Efi.Controls
{
    /// <summary>
    /// Entry point for assembly.
    /// </summary>
    public class Module : IModule
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ioc"></param>
        public Module(IContainerExtension ioc)
        {
        }

        /// <summary>
        /// Call when assembly used as Prism module cataloged for boot.
        /// </summary>
        /// <param name="containerProvider"></param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Prism calls this once, after RegisterTypes, so the chart deployment key is set at
            // module startup.
            LightningChart.SetDeploymentKey("YOUR_LIGHTNINGCHART_DEPLOYMENT_KEY");
        }

        /// <summary>
        /// Call of assembly is used as a Prism module cataloged for boot.
        /// </summary>
        /// <param name="containerRegistry"></param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Prism calls this before OnInitialized. Dialogs must be registered here before any
            // code asks the dialog service for them.
            Dialogs.Dialogs.RegisterCoreDialogs(containerRegistry);
        }
    }
}
