// Stand-in for Prism's Prism.Unity.PrismApplication and Prism.Modularity.IModule: on start-up the application
// creates the Unity-backed container, registers the container itself, IRegionManager and IDialogService, calls
// RegisterTypes, then CreateShell, and shows the shell as MainWindow. Written from the calls in 001, 005 and 010.
using System.Windows;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        IContainerExtension _container;

        public IContainerProvider Container => _container;

        protected abstract Window CreateShell();
        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _container = new UnityContainerExtension();
            _container.RegisterInstance<IContainerExtension>(_container);
            _container.RegisterInstance<IContainerProvider>(_container);
            _container.RegisterInstance<IContainerRegistry>(_container);
            _container.RegisterInstance<IRegionManager>(new RegionManager());
            _container.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
            RegisterTypes(_container);
            var shell = CreateShell();
            if (shell != null)
            {
                MainWindow = shell;
                shell.Show();
            }
        }
    }
}

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }
}
