using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Pritatia.Efi.Controls.Tables.Primitives;

/// <summary>
/// DataGrid base of the table grids: debug logging, and <see cref="LayoutComplete"/> once the grid
/// has been laid out after loading.
/// </summary>
public class BaseCellDataGrid : DataGrid
{
    public BaseCellDataGrid()
    {
        Loaded += (s, e) => LayoutUpdated += OnFirstLayoutUpdated;
    }

    /// <summary>
    /// Raised once, at the first layout pass after the grid was loaded.
    /// </summary>
    public event EventHandler LayoutComplete;

    private void OnFirstLayoutUpdated(object sender, System.EventArgs e)
    {
        LayoutUpdated -= OnFirstLayoutUpdated;
        LayoutComplete?.Invoke(this, System.EventArgs.Empty);
    }

    protected void Log(string message, bool isError)
    {
        Debug.WriteLine($"{(isError ? "ERR " : "")}{GetType().Name}[{Name}]|{message}");
    }
}
