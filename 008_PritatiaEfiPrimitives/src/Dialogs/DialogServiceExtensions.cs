using Pritatia.Efi.Primitives.Tables;
using Prism.Services.Dialogs;
using System.Windows;

namespace Pritatia.Efi.Primitives.Dialogs;

/// <summary>
/// The dialogs of the tuning screens, shown through Prism's dialog service.
/// </summary>
public static class DialogServiceExtensions
{
    /// <summary>
    /// Name the <see cref="ScalarOffsetViewModel"/> dialog is registered under.
    /// </summary>
    public const string ScalarOffsetDialog = "ScalarOffsetDialog";

    /// <summary>
    /// Asks for the offset of <paramref name="operation"/> applied to <paramref name="value"/> of
    /// <paramref name="table"/>; false when the dialog was not confirmed.
    /// </summary>
    public static bool ShowOffset(this IDialogService dialogService, string operation, out float offset, BaseTableModel table, float value)
    {
        var parameters = new DialogParameters();
        parameters.Add("title", $"Offset {operation}");
        parameters.Add("description", table.FullName);
        parameters.Add("currentvalue", value);
        parameters.Add("operation", operation);
        parameters.Add("format", table.Precision);
        parameters.Add("units", table.DisplayUnit);
        parameters.Add("min", table.Minimum);
        parameters.Add("max", table.Maximum);

        IDialogResult result = null;
        dialogService.ShowDialog(ScalarOffsetDialog, parameters, r => result = r);
        bool ok = result?.Result == ButtonResult.OK;
        offset = ok ? result.Parameters.GetValue<float>("pritatia.dia.offset") : 0f;
        return ok;
    }

    /// <summary>
    /// Shows an error message.
    /// </summary>
    public static void Error(this IDialogService dialogService, string message)
    {
        MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
