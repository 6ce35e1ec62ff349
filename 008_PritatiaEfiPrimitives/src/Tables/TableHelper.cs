using Pritatia.Efi.Calibration;
using Pritatia.Efi.IO;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Primitives.Tables;

/// <summary>
/// Reading tables from calibration memory, and preparing their edits for writing back.
/// </summary>
internal static class TableHelper
{
    /// <summary>
    /// Reads <paramref name="rows"/> rows of <paramref name="columns"/> floats from <paramref name="row"/> on,
    /// each converted from <paramref name="fromUnit"/> to <paramref name="toUnit"/>.
    /// </summary>
    public static void RecursiveRowRead(PritatiaTable table, CoreTypeReader reader, int row, int columns, int rows, bool recursive, IScalarService scalarService, ScalarUnits fromUnit, ScalarUnits toUnit)
    {
        for (int r = row; r < rows; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                table.LoadValue(table[r, c], scalarService.Convert(reader.ReadSingle(), fromUnit, toUnit));
            }
        }
    }

    public static void Refresh(PritatiaTable table, CoreTypeReader reader, bool squeezing, IScalarService scalarService, ScalarUnits fromUnit, ScalarUnits toUnit)
    {
        RecursiveRowRead(table, reader, 0, table.Columns.Count, table.Rows.Count, false, scalarService, fromUnit, toUnit);
    }

    /// <summary>
    /// Copies of the edited cells with value and previous value in the calibration's unit.
    /// </summary>
    public static List<FloatTableValue> CloneAndConvert(IEnumerable<FloatTableValue> cells, BaseTableModel model, IScalarService scalarService)
    {
        return cells.Select(c => new FloatTableValue(null, c.Row, c.Column,
            scalarService.Convert(c.Value, model.CustomUnit, model.Unit),
            scalarService.Convert(c.PreviousValue, model.CustomUnit, model.Unit))).ToList();
    }

    /// <summary>
    /// One segment per row; null when the cells of a row are not contiguous.
    /// </summary>
    public static List<TableSegment<float>> GenerateTableEditWrite(IEnumerable<FloatTableValue> cells)
    {
        var segments = new List<TableSegment<float>>();
        foreach (var row in cells.GroupBy(c => c.Row).OrderBy(g => g.Key))
        {
            var ordered = row.OrderBy(c => c.Column).ToList();
            if (ordered.Last().Column - ordered.First().Column != ordered.Count - 1)
            {
                return null;
            }

            segments.Add(new TableSegment<float>
            {
                Row = row.Key,
                Column = ordered.First().Column,
                PreviousValues = ordered.Select(c => c.PreviousValue).ToList(),
                CurrentValues = ordered.Select(c => c.Value).ToList(),
            });
        }

        return segments;
    }

    /// <summary>
    /// Takes over the compared values of an axis (all cells, or the selected ones).
    /// </summary>
    public static void TransferCompareToCurrentAxis(PritatiaTable axis, bool selectedOnly, ComparisonViewMode mode)
    {
        TransferCompareToCurrent(axis, null, null, selectedOnly, mode, TableCompareModes.BaseValues);
    }

    /// <summary>
    /// Takes over the compared values of a table (all cells, or the selected ones) in one bulk edit.
    /// With axes, each cell takes the compared map as it reads at the current breakpoints.
    /// </summary>
    public static void TransferCompareToCurrent(PritatiaTable table, PritatiaTable xAxis, PritatiaTable yAxis, bool selectedOnly, ComparisonViewMode mode, TableCompareModes compareMode)
    {
        if (table == null)
        {
            return;
        }

        var cells = selectedOnly ? table.SelectedCells.ToList() : table.Elements.ToList();
        table.BeginBulkEdit();
        try
        {
            foreach (var cell in cells)
            {
                cell.Value = xAxis == null ? cell.CompareValue
                    : yAxis == null ? TableInterpolator.Lookup1DValueCompare(table, xAxis, xAxis.Columns.Count, xAxis[0, cell.Column].Value, mode)
                    : TableInterpolator.Lookup2DValueCompare(table, xAxis, yAxis, xAxis.Columns.Count, xAxis.Columns.Count, yAxis.Rows.Count, yAxis.Rows.Count, xAxis[0, cell.Column].Value, yAxis[cell.Row, 0].Value, mode);
            }
        }
        finally
        {
            table.EndBulkEdit();
        }
    }
}

/// <summary>
/// Linear table lookups along the axes, ends held.
/// </summary>
public static class TableInterpolator
{
    private static void Locate(Func<int, float> axis, int count, float value, out int i0, out int i1, out float t)
    {
        i0 = 0;
        i1 = 0;
        t = 0f;
        if (count < 2 || value <= axis(0))
        {
            return;
        }

        if (value >= axis(count - 1))
        {
            i0 = i1 = count - 1;
            return;
        }

        while (i0 < count - 2 && value > axis(i0 + 1))
        {
            i0++;
        }

        i1 = i0 + 1;
        float span = axis(i1) - axis(i0);
        t = span == 0f ? 0f : (value - axis(i0)) / span;
    }

    private static float Lookup(Func<int, int, float> cell, Func<int, float> xAxis, int xCount, Func<int, float> yAxis, int yCount, float x, float y)
    {
        Locate(xAxis, xCount, x, out int x0, out int x1, out float tx);
        Locate(yAxis, yCount, y, out int y0, out int y1, out float ty);
        float top = cell(y0, x0) + (cell(y0, x1) - cell(y0, x0)) * tx;
        float bottom = cell(y1, x0) + (cell(y1, x1) - cell(y1, x0)) * tx;
        return top + (bottom - top) * ty;
    }

    public static float Lookup1DValue(PritatiaTable values, PritatiaTable xAxis, int xCount, float x)
    {
        return Lookup((r, c) => values[r, c].Value, c => xAxis[0, c].Value, xCount, r => 0f, 1, x, 0f);
    }

    public static float Lookup2DValue(PritatiaTable values, PritatiaTable xAxis, PritatiaTable yAxis, int xSize, int xCount, int ySize, int yCount, float x, float y)
    {
        return Lookup((r, c) => values[r, c].Value, c => xAxis[0, c].Value, xCount, r => yAxis[r, 0].Value, yCount, x, y);
    }

    public static float Lookup1DValueCompare(PritatiaTable values, PritatiaTable xAxis, int xCount, float x, ComparisonViewMode mode)
    {
        return Lookup((r, c) => values[r, c].CompareValue, c => xAxis[0, c].CompareValue, xCount, r => 0f, 1, x, 0f);
    }

    public static float Lookup2DValueCompare(PritatiaTable values, PritatiaTable xAxis, PritatiaTable yAxis, int xSize, int xCount, int ySize, int yCount, float x, float y, ComparisonViewMode mode)
    {
        return Lookup((r, c) => values[r, c].CompareValue, c => xAxis[0, c].CompareValue, xCount, r => yAxis[r, 0].CompareValue, yCount, x, y);
    }
}
