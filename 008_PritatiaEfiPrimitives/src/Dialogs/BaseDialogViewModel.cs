/*
 * Gives Prism dialogs a common base with a bindable title and OK and Cancel commands. Both
 * commands close the dialog by raising RequestClose, with an OK or a None button result.
 * Subclasses override CanOk, OnOk and the open and close hooks; an OnOk override that skips the
 * base call keeps the dialog open.
 */
using Pritatia.Efi.Primitives.ViewModels;
using Prism.Commands;
using Prism.Ioc;
using Prism.Services.Dialogs;

namespace Pritatia.Efi.Primitives.Dialogs;

/// <summary>
/// View model of a dialog shown through Prism's dialog service: title, OK and Cancel.
/// </summary>
public abstract class BaseDialogViewModel : BaseViewModel, IDialogAware
{
    private string _title;
    private DelegateCommand _okCommand;
    private DelegateCommand _cancelCommand;

    protected BaseDialogViewModel(IContainerExtension ioc)
        : base(ioc)
    {
    }

    public event Action<IDialogResult> RequestClose;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    /// <summary>
    /// Built on first access. Prism's DelegateCommand re-checks CanOk only when
    /// RaiseCanExecuteChanged is called on it.
    /// </summary>
    public DelegateCommand OkCommand => _okCommand ??= new DelegateCommand(OnOk, CanOk);

    public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(() => RaiseRequestClose(new DialogResult(ButtonResult.None)));

    public virtual bool CanOk() => true;

    public virtual void OnOk()
    {
        RaiseRequestClose(new DialogResult(ButtonResult.OK));
    }

    public virtual void OnDialogOpened(IDialogParameters parameters)
    {
    }

    public virtual bool CanCloseDialog() => true;

    public virtual void OnDialogClosed()
    {
    }

    protected void RaiseRequestClose(IDialogResult result)
    {
        // When no dialog service has subscribed, closing does nothing.
        RequestClose?.Invoke(result);
    }
}
