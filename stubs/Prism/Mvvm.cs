// Stand-in for Prism's Prism.Mvvm.BindableBase, Prism.Commands.DelegateCommand(<T>) and the AddRange extension
// for Collection<T>; written from the calls in 001, 005, 008 and 010.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Commands")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Ioc")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Services.Dialogs")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value and raises PropertyChanged when it differs; returns whether it changed.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        /// <summary>
        /// A null canExecute means always executable in this stub, whereas Prism's two-argument
        /// DelegateCommand constructor throws ArgumentNullException for it.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;
        public void Execute() => _execute();
        public bool CanExecute() => _canExecute == null || _canExecute();
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        void ICommand.Execute(object parameter) => Execute();
        bool ICommand.CanExecute(object parameter) => CanExecute();
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        /// <summary>
        /// This stub accepts any T, whereas Prism throws InvalidCastException here when T is a
        /// value type that is not Nullable.
        /// </summary>
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;
        public void Execute(T parameter) => _execute(parameter);
        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        static T Cast(object parameter) => parameter == null ? default : (T)parameter;
        void ICommand.Execute(object parameter) => Execute(Cast(parameter));
        bool ICommand.CanExecute(object parameter) => CanExecute(Cast(parameter));
    }
}

namespace System.Collections.ObjectModel
{
    public static class CollectionExtensions
    {
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
            return collection;
        }
    }
}
