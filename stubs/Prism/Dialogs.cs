// Stand-in for Prism's dialog service (Prism.Services.Dialogs): shows the view registered with
// IContainerRegistry.RegisterDialog in a modal window, its IDialogAware view model as DataContext.
// Written from the calls in 005, 008 and 010.
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Prism.Ioc;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Only None and OK are defined in this stub; Prism's ButtonResult also has Cancel, Abort,
    /// Retry, Ignore, Yes and No.
    /// </summary>
    public enum ButtonResult
    {
        None = 0,
        OK = 1,
    }

    public interface IDialogParameters
    {
        void Add(string key, object value);
        T GetValue<T>(string key);
    }

    public class DialogParameters : IDialogParameters
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Add(string key, object value) => _values[key] = value;

        /// <summary>The value under the key, converted to T; default when absent.</summary>
        public T GetValue<T>(string key)
        {
            if (!_values.TryGetValue(key, out var value) || value == null)
                return default;
            if (value is T t)
                return t;
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult() : this(ButtonResult.None) { }
        public DialogResult(ButtonResult result) : this(result, new DialogParameters()) { }
        public DialogResult(ButtonResult result, IDialogParameters parameters)
        {
            Result = result;
            Parameters = parameters;
        }

        public ButtonResult Result { get; }
        public IDialogParameters Parameters { get; }
    }

    public interface IDialogAware
    {
        string Title { get; }
        event Action<IDialogResult> RequestClose;
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public class DialogService : IDialogService
    {
        readonly IContainerProvider _container;

        public DialogService(IContainerProvider container)
        {
            _container = container;
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var view = (FrameworkElement)_container.Resolve(typeof(object), name);
            var vm = (IDialogAware)_container.Resolve(typeof(IDialogAware), name);
            view.DataContext = vm;
            var window = new Window
            {
                Content = view,
                DataContext = vm,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));
            var owner = Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsVisible)
                window.Owner = owner;

            IDialogResult result = null;
            Action<IDialogResult> requestClose = r =>
            {
                result = r;
                window.Close();
            };
            vm.RequestClose += requestClose;
            window.Closing += (s, e) => e.Cancel = !vm.CanCloseDialog();
            window.Closed += (s, e) =>
            {
                vm.RequestClose -= requestClose;
                vm.OnDialogClosed();
                callback?.Invoke(result ?? new DialogResult());
            };

            vm.OnDialogOpened(parameters ?? new DialogParameters());
            window.ShowDialog();
        }
    }
}
