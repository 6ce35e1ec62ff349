/*
 * Builds the breakpoint table for one axis of a calibration table and fills in the coordinates
 * used when two tables are compared. Both constructors pass through to the base model, and the
 * shorter one defaults to a horizontal axis. CreateTableSource reads the axis floats from the
 * calibration's parameter bytes and lays them out as one row or one column. It forwards later cell
 * edits to the owning table. UpdateDeltaPercentValues works on that built Source.
 */
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.HTL;
using Pritatia.Efi.IO;

namespace Pritatia.Efi.Primitives.Tables;

/// <summary>
/// An axis of a table: a one-row (X) or one-column (Y) table of breakpoints.
/// </summary>
public class TableAxis : BaseTableModel
{
    /// <summary>
    /// Without an orientation the axis is a horizontal row of breakpoints.
    /// </summary>
    internal TableAxis(BasePritatiaTableBindable primary, Parameter param, TranslationRecord record, uint? channel)
        : this(primary, param, record, PritatiaTableOrientation.Horizontal1D, channel)
    {
    }

    internal TableAxis(BasePritatiaTableBindable primary, Parameter param, TranslationRecord record, PritatiaTableOrientation orientation, uint? channel)
        : base(primary, param, record, orientation, channel)
    {
    }

    protected override PritatiaTable CreateTableSource()
    {
        // Raw bytes of this parameter, looked up by its database id in the owning table's
        // calibration.
        var buf = _primary.CalInstance.Parameters.ReadBuffer(DbId);
        // The record's rows and columns are flattened into one breakpoint count, so a 2×8 record
        // gives 16 breakpoints.
        int count = TranslationRecord.Rows * TranslationRecord.Columns;
        bool vertical = Orientation == PritatiaTableOrientation.Vertical1D;
        // A vertical axis is count rows by one column; any other orientation is one row by count
        // columns.
        var table = new Pritatia1DTable(vertical ? count : 1, vertical ? 1 : count, Id, Minimum, Maximum) { Orientation = Orientation };
        var reader = new CoreTypeReader(new MemoryStream(buf), PlatformTarget.Module);
        // Reads floats in order from the start of the buffer, converting each from Unit to
        // CustomUnit.
        TableHelper.RecursiveRowRead(table, reader, 0, table.Columns.Count, table.Rows.Count, recursive: false, _scalarService, Unit, CustomUnit);
        // Edits to the axis are forwarded so the owning table can react to changed breakpoints.
        table.CellsChanged += c => _primary.OnAxisCellsChanged(this, c);
        return table;
    }

    /// <summary>
    /// Sets each breakpoint's DeltaValue to the coordinate the compared tables are looked up at: the
    /// base or compared breakpoints, or evenly spread over the range both share (MinRange) or cover
    /// (FullDelta).
    /// </summary>
    public void UpdateDeltaPercentValues(TableCompareModes mode)
    {
        var cells = Source.Elements.ToList();
        // An empty axis has nothing to set.
        if (cells.Count == 0)
        {
            return;
        }

        float first = 0f, last = 0f;
        // MinRange takes the overlap: the later first breakpoint and the earlier last. With base
        // 0..100 and compare 10..120, it gives 10..100.
        if (mode == TableCompareModes.MinRange)
        {
            first = Math.Max(cells[0].Value, cells[0].CompareValue);
            last = Math.Min(cells[^1].Value, cells[^1].CompareValue);
        }
        else if (mode == TableCompareModes.FullDelta)
        {
            // FullDelta takes the union. The same example gives 0..120.
            first = Math.Min(cells[0].Value, cells[0].CompareValue);
            last = Math.Max(cells[^1].Value, cells[^1].CompareValue);
        }

        for (int i = 0; i < cells.Count; i++)
        {
            // In the spread modes, cells are evenly spaced between first and last. Five cells over
            // 10..100 give 10, 32.5, 55, 77.5 and 100, and a single cell takes first.
            cells[i].DeltaValue = mode switch
            {
                TableCompareModes.BaseValues => cells[i].Value,
                TableCompareModes.CompareValues => cells[i].CompareValue,
                _ => cells.Count == 1 ? first : first + (last - first) * i / (cells.Count - 1),
            };
        }
    }

    protected override void SetValueFromText(string text)
    {
        // An axis cannot be set from text. Any call throws NotSupportedException.
        throw new NotSupportedException();
    }
}
