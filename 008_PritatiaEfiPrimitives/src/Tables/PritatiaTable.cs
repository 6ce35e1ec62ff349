using System.ComponentModel;
using System.Data;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Primitives.Tables;

/// <summary>
/// How a table is laid out on screen.
/// </summary>
public enum PritatiaTableOrientation
{
    Cartesian2D,
    Horizontal1D,
    Vertical1D,
}

/// <summary>
/// The cells selected in a table.
/// </summary>
public class PritatiaTableSelection : List<FloatTableValue>
{
    public void AddRemoveRanges(IEnumerable<FloatTableValue> removed, IEnumerable<FloatTableValue> added)
    {
        foreach (var cell in removed)
        {
            Remove(cell);
        }

        AddRange(added.Where(c => c != null && !Contains(c)));
    }
}

/// <summary>
/// A calibration table as a DataTable of <see cref="FloatTableValue"/> cells (columns named "0", "1", ...).
/// Cell edits are collected and, after clamping to the limits and interpolation, reported once per edit
/// or bulk edit through <see cref="CellsChanged"/>.
/// </summary>
public class PritatiaTable : DataTable
{
    private readonly List<FloatTableValue> _changed = new List<FloatTableValue>();
    private int _bulkDepth;
    private bool _suppress;
    private bool _noInterpolation;

    public PritatiaTable(int r, int c, Sdk.Parameters param)
        : this(r, c, param, float.MinValue, float.MaxValue)
    {
    }

    public PritatiaTable(int r, int c, Sdk.Parameters param, float limitMin, float limitMax)
    {
        LimitMin = limitMin;
        LimitMax = limitMax;
        for (int col = 0; col < c; col++)
        {
            Columns.Add(col.ToString(), typeof(FloatTableValue));
        }

        for (int row = 0; row < r; row++)
        {
            var cells = new object[c];
            for (int col = 0; col < c; col++)
            {
                var cell = new FloatTableValue(this, row, col, 0f);
                cell.PropertyChanged += OnCellPropertyChanged;
                cells[col] = cell;
            }

            Rows.Add(cells);
        }
    }

    public event Action<IEnumerable<FloatTableValue>> CellsChanged;

    public event EventHandler EditingChanged;

    public string Title { get; set; }

    public PritatiaTableOrientation Orientation { get; set; }

    public float LimitMin { get; set; }

    public float LimitMax { get; set; }

    public float Min { get; private set; }

    public float Max { get; private set; }

    public float CompareMin { get; set; } = float.MaxValue;

    public float CompareMax { get; set; } = float.MinValue;

    public float DeltaMin { get; set; } = float.MaxValue;

    public float DeltaMax { get; set; } = float.MinValue;

    public float PercentMin { get; set; } = float.MaxValue;

    public float PercentMax { get; set; } = float.MinValue;

    public PritatiaTableSelection SelectedCells { get; } = new PritatiaTableSelection();

    /// <summary>
    /// The table as the grid binds it.
    /// </summary>
    public DataTable Source => this;

    /// <summary>
    /// The cells the grid is editing; null entries are dropped.
    /// </summary>
    public List<FloatTableValue> EditingCells { get; } = new List<FloatTableValue>();

    public FloatTableValue this[int row, int col] => (FloatTableValue)Rows[row][col];

    public IEnumerable<FloatTableValue> Elements => Rows.Cast<DataRow>().SelectMany(r => r.ItemArray.Cast<FloatTableValue>());

    public FloatTableValue GetValue(int row, int col) => this[row, col];

    public IEnumerable<FloatTableValue> GetRowValues(int row) => Rows[row].ItemArray.Cast<FloatTableValue>();

    public IEnumerable<FloatTableValue> GetColumnValues(int col) => Rows.Cast<DataRow>().Select(r => (FloatTableValue)r[col]);

    /// <summary>
    /// Row first, then column.
    /// </summary>
    public static int CellPositionOrderEvaluation(FloatTableValue a, FloatTableValue b)
    {
        int byRow = a.Row.CompareTo(b.Row);
        return byRow != 0 ? byRow : a.Column.CompareTo(b.Column);
    }

    public void BeginEdit(List<FloatTableValue> cells, bool cancel)
    {
        EditingCells.Clear();
        if (!cancel)
        {
            EditingCells.AddRange(cells.Where(c => c != null));
        }

        EditingChanged?.Invoke(this, System.EventArgs.Empty);
    }

    public void BeginEdit(FloatTableValue cell)
    {
        BeginEdit(new List<FloatTableValue> { cell }, false);
    }

    /// <summary>
    /// Starts collecting cell changes; returns the selected cells to change.
    /// </summary>
    public IEnumerable<FloatTableValue> BeginBulkEdit()
    {
        _bulkDepth++;
        return SelectedCells.ToList();
    }

    public void EndBulkEdit()
    {
        if (_bulkDepth > 0 && --_bulkDepth == 0)
        {
            Flush();
        }
    }

    /// <summary>
    /// Sets one cell; without <paramref name="interpolate"/> the table keeps the value as given (undo).
    /// </summary>
    public void SetValue(int row, int col, float value, bool interpolate)
    {
        _noInterpolation = !interpolate;
        try
        {
            this[row, col].Value = value;
        }
        finally
        {
            _noInterpolation = false;
        }
    }

    /// <summary>
    /// Replaces the cell with the mean of itself and its direct neighbours.
    /// </summary>
    public void Smooth(int row, int col)
    {
        float sum = 0f;
        int count = 0;
        foreach (var (r, c) in new[] { (row, col), (row - 1, col), (row + 1, col), (row, col - 1), (row, col + 1) })
        {
            if (r >= 0 && r < Rows.Count && c >= 0 && c < Columns.Count)
            {
                sum += this[r, c].Value;
                count++;
            }
        }

        this[row, col].Value = sum / count;
    }

    /// <summary>
    /// Sets the cells strictly between positions <paramref name="from"/> and <paramref name="to"/> of
    /// <paramref name="values"/> on the straight line between the two end values.
    /// </summary>
    public void LinearInterpolation(IEnumerable<FloatTableValue> values, int from, int to)
    {
        var list = values.ToList();
        if (to - from < 2 || from < 0 || to >= list.Count)
        {
            return;
        }

        float start = list[from].Value;
        float step = (list[to].Value - start) / (to - from);
        for (int i = from + 1; i < to; i++)
        {
            list[i].Value = start + step * (i - from);
        }
    }

    /// <summary>
    /// Adjusts other cells after an edit; a 2D table keeps them as they are.
    /// </summary>
    protected virtual void Interpolate(IEnumerable<FloatTableValue> modifiedCells)
    {
    }

    public void RefreshMinMax()
    {
        var values = Elements.Select(e => e.Value).ToList();
        Min = values.Count > 0 ? values.Min() : 0f;
        Max = values.Count > 0 ? values.Max() : 0f;
    }

    /// <summary>
    /// Shows every cell in another unit; the calibration is not changed.
    /// </summary>
    public void ApplyUnitConversion(IScalarService scalarService, ScalarUnits fromUnit, ScalarUnits toUnit)
    {
        foreach (var cell in Elements)
        {
            LoadValue(cell, scalarService.Convert(cell.Value, fromUnit, toUnit));
        }

        RefreshMinMax();
    }

    /// <summary>
    /// Sets a cell from the calibration without reporting it as an edit.
    /// </summary>
    internal void LoadValue(FloatTableValue cell, float value)
    {
        _suppress = true;
        try
        {
            cell.Value = value;
            cell.UpdatePreviousValue();
        }
        finally
        {
            _suppress = false;
        }
    }

    private void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_suppress || e.PropertyName != "Value" || sender is not FloatTableValue cell)
        {
            return;
        }

        if (!_changed.Contains(cell))
        {
            _changed.Add(cell);
        }

        if (_bulkDepth == 0)
        {
            Flush();
        }
    }

    private void Flush()
    {
        if (_changed.Count == 0)
        {
            return;
        }

        _bulkDepth++;
        try
        {
            foreach (var cell in _changed.ToList())
            {
                cell.Value = Math.Clamp(cell.Value, LimitMin, LimitMax);
            }

            if (!_noInterpolation)
            {
                Interpolate(_changed.ToList());
            }
        }
        finally
        {
            _bulkDepth--;
        }

        var cells = _changed.ToList();
        _changed.Clear();
        RefreshMinMax();
        CellsChanged?.Invoke(cells);
    }
}

/// <summary>
/// Parameter of the table offset commands: the cell acted on, the operation ("+", "-", "*", "/", "+%",
/// "-%") and the offset, prompted for when not set.
/// </summary>
public class TableOffsetCommandParameters
{
    public FloatTableValue Value { get; set; }

    public string Operation { get; set; }

    public float? Offset { get; set; }
}
