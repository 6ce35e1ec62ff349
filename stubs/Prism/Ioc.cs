// Stand-in for Prism's container abstraction (Prism.Ioc) and its Unity adapter, handing every call on to the
// served Unity.Container; written from the calls in 001, 005, 008 and 010.
using Prism.Services.Dialogs;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry Register(Type from, Type to, string name = null);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        bool IsRegistered(Type type);

        IContainerRegistry RegisterInstance<T>(T instance) => RegisterInstance(typeof(T), instance);
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom => Register(typeof(TFrom), typeof(TTo));
        bool IsRegistered<T>() => IsRegistered(typeof(T));

        /// <summary>Registers the view under the dialog name (default: the view's type name) and its view model
        /// as the IDialogAware of that name; IDialogService.ShowDialog resolves both.</summary>
        IContainerRegistry RegisterDialog<TView, TViewModel>(string name = null) where TViewModel : IDialogAware
        {
            name ??= typeof(TView).Name;
            Register(typeof(object), typeof(TView), name);
            return Register(typeof(IDialogAware), typeof(TViewModel), name);
        }
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
        T Resolve<T>() => (T)Resolve(typeof(T));
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }
}

namespace Prism.Unity
{
    using Prism.Ioc;

    public class UnityContainerExtension : IContainerExtension
    {
        public IUnityContainer Instance { get; } = new UnityContainer();

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name = null)
        {
            Instance.RegisterType(from, to, name);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterType(from, to, new ContainerControlledLifetimeManager());
            return this;
        }

        public bool IsRegistered(Type type) => Instance.IsRegistered(type);
        public object Resolve(Type type) => Instance.Resolve(type);
        public object Resolve(Type type, string name) => Instance.Resolve(type, name);
    }
}
