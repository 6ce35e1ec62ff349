/*
 * Base view model for the program's dialogs. OkCommand raises CloseRequested with Result and
 * CancelCommand raises it with false, and the dialog service closes the window on that event.
 * Selected holds the bound choice of type T.
 */
using Pritatia.Efi.Shell.Dialogs;
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace DatalogViewer.Dialog.ViewModels
{
    public enum DialogTypes
    {
        Infomation,
        Selection,
        OkCancel
    }

    /// <summary>
    /// Base of the program's dialogs: OK closes the view with Result, Cancel closes it with false.
    /// </summary>
    public abstract class PritatiaDialogViewModel<T> : BindableBase, IDialogRequestClose
    {
        private T _selected;

        public event Action<bool> CloseRequested;

        /// <summary>
        /// The parameterless form gives an OK/Cancel dialog with an empty title.
        /// </summary>
        protected PritatiaDialogViewModel() : this(DialogTypes.OkCancel, string.Empty) { }

        protected PritatiaDialogViewModel(DialogTypes dialogType, string title)
        {
            DialogType = dialogType;
            Title = title;
            // Subclasses override CanOk to disable OK, but Prism rechecks it only when
            // RaiseCanExecuteChanged is called.
            OkCommand = new DelegateCommand(Ok, CanOk);
            CancelCommand = new DelegateCommand(Cancel);
        }

        public DialogTypes DialogType { get; }
        public string Title { get; set; }

        public T Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public bool Result { get; protected set; }

        public DelegateCommand OkCommand { get; }
        public DelegateCommand CancelCommand { get; }

        protected virtual bool CanOk() => true;

        protected virtual void Ok()
        {
            // Passes whatever Result a subclass has set, which defaults to false.
            CloseRequested?.Invoke(Result);
        }

        protected virtual void Cancel()
        {
            Result = false;
            CloseRequested?.Invoke(false);
        }
    }
}
