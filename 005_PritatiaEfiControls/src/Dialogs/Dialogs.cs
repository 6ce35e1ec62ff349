using Pritatia.Efi.Primitives.Dialogs;
using Prism.Ioc;

namespace Pritatia.Efi.Controls.Dialogs;

/// <summary>
/// Registers the dialogs of this library with Prism's dialog service.
/// </summary>
public static class Dialogs
{
    public const string SimpleInputDialog = "SimpleInputDialog";

    public static void RegisterCoreDialogs(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterDialog<ScalarOffsetView, ScalarOffsetViewModel>(DialogServiceExtensions.ScalarOffsetDialog);
        containerRegistry.RegisterDialog<SimpleInputView, SimpleInputViewModel>(SimpleInputDialog);
    }
}
