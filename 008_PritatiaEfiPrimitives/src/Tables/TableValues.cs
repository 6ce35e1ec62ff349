using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.HTL;
using Pritatia.Efi.IO;
using Pritatia.Efi.Scalars;
#nullable disable
namespace Pritatia.Efi.Primitives.Tables;

/// <summary>
/// ViewModel for Table1D or Table2D
/// </summary>
/// <remarks>Its still under construction and subject to change</remarks>
public class TableValues : BaseTableModel
{
    internal TableValues(BasePritatiaTableBindable primary, Parameter param, TranslationRecord record, PritatiaTableOrientation orientation = PritatiaTableOrientation.Cartesian2D)
        : base(primary, param, record, orientation)
    {
    }

    /// <summary>
    /// Creates the table by reading raw memory of the control and converting it with the scalar service to Actual values expected by the table.
    /// </summary>
    /// <returns></returns>
    protected override PritatiaTable CreateTableSource()
    {
        // reading memory with the correct endianness and type convert to object
        var buf = _primary.CalInstance.Parameters.ReadBuffer(DbId);

        // Minimum and maximum from the model are passed so the table can bound its cells.
        var table = new PritatiaTable(base.TranslationRecord.Rows, base.TranslationRecord.Columns, base.Id, base.Minimum, base.Maximum);

        // helper to support recursive
        var reader = new CoreTypeReader(new MemoryStream(buf), PlatformTarget.Module);
        // Reads the buffer row by row, Columns by Rows cells, converting each raw value to the
        // display unit or custom unit through the scalar service.
        TableHelper.RecursiveRowRead(table, reader, 0, base.TranslationRecord.Columns, base.TranslationRecord.Rows, recursive: false, _scalarService, base.Unit, base.CustomUnit);

        // delegate to the primary the cells changed
        table.CellsChanged += (IEnumerable<FloatTableValue> c) => _primary.OnTableCellsChanged(c);

        return table;
    }

    protected override void SetValueFromText(string text)
    {
        // Table values are edited per cell, not from one text string.
        throw new NotSupportedException();
    }
}
