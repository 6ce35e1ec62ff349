/*
 * Wraps one table parameter as a bindable model for a data grid. The constructor builds the
 * backing table through the subclass's CreateTableSource and takes numeric limits from the
 * scalar's descriptions. Lazily created DelegateCommands edit the shared Source table by
 * offsetting, copying and pasting tab-separated text, linear fills and smoothing. The offset,
 * paste, paste-offset, fill and smooth commands return early while IsReadOnly is set. Grid
 * selection events keep Source.SelectedCells and each cell's Selected flag in step, and copy,
 * paste, fill and smooth act on that selection. RefreshValues reloads cell values from the
 * calibration's raw parameter bytes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Commands;
using Pritatia.Efi.Channels;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.HTL;
using Pritatia.Efi.IO;
using Pritatia.Efi.Primitives.Parameters.Scalar;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.Sdk;
using System.IO;

namespace Pritatia.Efi.Primitives.Tables;

public abstract class BaseTableModel : BindableBaseScalar, ISampleSubscriber
{
    /// <summary>
    /// Called once from the constructor, before Source is assigned and before _channel is set, so
    /// an override cannot rely on either.
    /// </summary>
    protected abstract PritatiaTable CreateTableSource();

    protected BasePritatiaTableBindable _primary;
    /// <summary>
    /// Reused on every selection change instead of allocating new lists; the initial capacity is
    /// the table's cell count.
    /// </summary>
    private List<FloatTableValue> _selectedCellsRemovedBuffer;
    private List<FloatTableValue> _selectedCellsAddBuffer;

    private float _minimum;
    private float _maximum;
    private uint? _channel;
    private ObservableCollection<FloatTableValue> _cellsToHighlight;

    public bool _enabled;
    protected bool _lockedReadOnly;
    protected bool _isReadOnly;
    /// <summary>
    /// Once set to true through Squeezing, it also locks the model read-only.
    /// </summary>
    private bool _squeezing;

    // Setup Commands and Delegated Commands
    public DelegateCommand<TableOffsetCommandParameters> _offsetCommand;
    public DelegateCommand<MouseButtonEventArgs> _mouseDownCommand;
    public DelegateCommand<SelectedCellsChangedEventArgs> _selectedCellsCommand;
    public DelegateCommand _copyCommand;
    public DelegateCommand _pasteCommand;
    public DelegateCommand<TableOffsetCommandParameters> _pasteOffsetCommand;
    public DelegateCommand<string> _fillCommand;
    public DelegateCommand<string> _smoothCommand;

    internal BaseTableModel(
        BasePritatiaTableBindable primary,
        Parameter param,
        TranslationRecord record,
        PritatiaTableOrientation orientation = PritatiaTableOrientation.Cartesian2D,
        uint? channel = null)
        : base(primary.ScalarService, param as ScalarParameter, null)
    {
        _primary = primary;
        TranslationRecord = record;
        Orientation = orientation;


        // If MinDescription is not a float, the lower limit falls back to float.MinValue, so it
        // places no restriction.
        if (!float.TryParse(base.MinDescription, out _minimum))
        {
            _minimum = float.MinValue;
        }

        if (!float.TryParse(base.MaxDescription, out _maximum))
        {
            _maximum = float.MaxValue;
        }

        _enabled = true;
        Source = CreateTableSource();
        Source.TableName = base.Id.ToString();
        Source.Title = base.FullName;
        // Re-evaluates the fill command's CanExecute whenever editing state changes; the null
        // check is needed because _fillCommand exists only after FillCommand is first read.
        Source.EditingChanged += delegate
        {
            _fillCommand?.RaiseCanExecuteChanged();
        };
        _selectedCellsRemovedBuffer = new List<FloatTableValue>(Source.Elements);
        _selectedCellsAddBuffer = new List<FloatTableValue>(Source.Elements);
        _channel = channel;
    }

    public float Minimum
    {
        get => _minimum;
        set => SetProperty(ref _minimum, value);
    }

    public float Maximum
    {
        get => _maximum;
        set => SetProperty(ref _maximum, value);
    }

    public uint? Channel
    {
        get => _channel;
        set => SetProperty(ref _channel, value);
    }

    /// <summary>
    /// Left empty, so precision changes never touch the cell values.
    /// </summary>
    protected override void OnPrecisionChanged(string oldFormat, string newFormat)
    {
    }

    /// <summary>
    /// CustomUnit is read before the base call, so the conversion runs from the unit in effect
    /// before the change. A conversion exception is logged and turns the result into false.
    /// </summary>
    protected override bool SetUnits(ScalarUnits targetUnit, string targetDisplayUnits)
    {
        ScalarUnits curUnit = CustomUnit;
        bool res = base.SetUnits(targetUnit, targetDisplayUnits);

        if (Source == null)
        {
            return res;
        }

        try
        {
            // Convert values from old to new units
            if (res)
            {
                Source.ApplyUnitConversion(_scalarService, curUnit, targetUnit);
            }
        }
        catch (Exception e)
        {
            res = false;
            _primary.Logger.Error($"Setting units {curUnit} -> {targetUnit}: {e.Message}");
        }

        return res;
    }

    public PritatiaTableOrientation Orientation { get; }
    public TranslationRecord TranslationRecord { get; internal set; }
    public PritatiaTable Source { get; private set; }

    public ObservableCollection<FloatTableValue> CellsToHighlight
    {
        get => _cellsToHighlight;
        set => SetProperty(ref _cellsToHighlight, value);
    }

    public bool Enabled
    {
        get => _enabled;
        set => SetProperty(ref _enabled, value);
    }

    /// <summary>
    /// While _lockedReadOnly is set, attempts to clear read-only are ignored, but setting it to
    /// true still goes through.
    /// </summary>
    public bool IsReadOnly
    {
        get => _isReadOnly;
        set
        {
            if (_lockedReadOnly && !value)
            {
                return;
            }

            SetProperty(ref _isReadOnly, value);
        }
    }

    /// <summary>
    /// Setting true locks read-only for good; setting false later does not unlock it. It does not
    /// itself set _isReadOnly.
    /// </summary>
    protected bool Squeezing
    {
        get => _squeezing;
        set
        {
            _squeezing = value;
            if (_squeezing)
            {
                _lockedReadOnly = true;
            }
        }
    }

    /// <summary>
    /// Re-reads the raw parameter bytes in the module byte order, reloads the cells and then recomputes the
    /// table's min and max.
    /// </summary>
    public void RefreshValues()
    {
        // The parameter's raw buffer is read in module byte order; TableHelper.Refresh then
        // decodes it into Source, taking the squeeze flag and both units into account.
        CoreTypeReader byteStream = new CoreTypeReader(
            new MemoryStream(_primary.CalInstance.Parameters.ReadBuffer(base.DbId)),
            PlatformTarget.Module);

        TableHelper.Refresh(Source, byteStream, Squeezing, _scalarService, base.Unit, CustomUnit);
        Source.RefreshMinMax();
    }

    public ICommand OffsetCommand
    {
        get => _offsetCommand ?? (_offsetCommand = new DelegateCommand<TableOffsetCommandParameters>(PromptOffsetCommand));
    }

    /// <summary>
    /// When args.Offset is null, _primary.GetOffset asks for a value; cancelling returns without
    /// editing. The value is used for this run only and reset to null in the finally block, so the
    /// next call asks again. An offset already supplied by the caller, as from the paste-offset
    /// path, is used as given and left in place.
    /// </summary>
    private void PromptOffsetCommand(TableOffsetCommandParameters args)
    {
        if (IsReadOnly)
        {
            return;
        }

        FloatTableValue modifiedCell = args.Value;
        if (modifiedCell is null)
        {
            return;
        }

        bool shouldClearOffset = !args.Offset.HasValue;
        float offset;
        if (shouldClearOffset)
        {
            if (_primary.GetOffset(this, args.Operation, args.Value.Value, out offset))
            {
                args.Offset = offset;
            }
            else
            {
                return;
            }
        }

        try
        {
            // Each cell yielded by BeginBulkEdit on the clicked cell's table is replaced by
            // ScalarService.Offset applied with the chosen operation and amount; any exception
            // stops the loop silently.
            foreach (FloatTableValue cell in modifiedCell.Table.BeginBulkEdit())
            {
                cell.Value = _primary.ScalarService.Offset(cell.Value, args.Operation, args.Offset!.Value);
            }
        }
        catch
        {
            return;
        }
        finally
        {
            // Runs on success, failure and early return alike, so the bulk edit is always closed.
            modifiedCell.Table.EndBulkEdit();

            if (shouldClearOffset)
            {
                args.Offset = null;
            }
        }
    }

    public ICommand MouseDownCommand
    {
        get => _mouseDownCommand ?? (_mouseDownCommand = new DelegateCommand<MouseButtonEventArgs>(DoMouseDown));
    }

    /// <summary>
    /// With Ctrl held, the click extends the selection and nothing is cleared. Otherwise each
    /// cell's Selected flag is reset before the collection is emptied.
    /// </summary>
    private void DoMouseDown(MouseButtonEventArgs e)
    {
        if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
        {
            return;
        }

        // Clear selected cells
        foreach (FloatTableValue cell in Source.SelectedCells)
        {
            cell.Selected = false;
        }

        Source.SelectedCells.Clear();
    }

    public ICommand SelectedCellsCommand
    {
        get => _selectedCellsCommand ?? (_selectedCellsCommand = new DelegateCommand<SelectedCellsChangedEventArgs>(DoSelectedCellsChanged));
    }

    /// <summary>
    /// Grid cell infos are mapped to FloatTableValue through the row's DataRowView. Removals and
    /// additions are applied to Source.SelectedCells in one AddRemoveRanges call.
    /// </summary>
    private void DoSelectedCellsChanged(SelectedCellsChangedEventArgs e)
    {
        _selectedCellsRemovedBuffer.Clear();
        _selectedCellsAddBuffer.Clear();

        foreach (DataGridCellInfo cell in e.RemovedCells)
        {

            if (cell.Item is DataRowView drvCells)
            {
                // The column's DisplayIndex serves as the DataRow column index, which assumes the
                // grid shows columns in DataTable order.
                FloatTableValue removeCell = drvCells.Row[cell.Column.DisplayIndex] as FloatTableValue;
                removeCell.Selected = false;
                _selectedCellsRemovedBuffer.Add(removeCell);
            }
        }

        foreach (DataGridCellInfo cell in e.AddedCells)
        {
            if (cell.Item is DataRowView drvCells)
            {
                FloatTableValue addCell = drvCells.Row[cell.Column.DisplayIndex] as FloatTableValue;
                addCell.Selected = true;
                _selectedCellsAddBuffer.Add(addCell);
            }
        }

        Source.SelectedCells.AddRemoveRanges(_selectedCellsRemovedBuffer, _selectedCellsAddBuffer);
    }

    public ICommand CopyCommand
    {
        // The command can execute only while at least one cell is selected.
        get => _copyCommand ?? (_copyCommand = new DelegateCommand(CopyTableCells, () => Source.SelectedCells.Any()));
    }

    private void CopyTableCells()
    {
        string sPayload = CreateTabAndNewLineString();
        Clipboard.SetData(DataFormats.Text, sPayload);
    }

    /// <summary>
    /// Builds text covering the bounding rectangle of the selection. Fields are tab-separated and
    /// each line ends with CRLF; rectangle positions without a selected cell produce empty fields.
    /// </summary>
    private string CreateTabAndNewLineString()
    {
        var cells = Source.SelectedCells.OrderBy(c => c.Row).ThenBy(c => c.Column).ToList();

        int rowMin = (cells.MinBy(c => c.Row) as FloatTableValue).Row, rowMax = (cells.MaxBy(c => c.Row) as FloatTableValue).Row;
        int colMin = (cells.MinBy(c => c.Column) as FloatTableValue).Column, colMax = (cells.MaxBy(c => c.Column) as FloatTableValue).Column;

        string tabTackedString = "";

        // Lines run from the highest row index down to the lowest. For example, rows 1 to 2 write
        // row 2 first, and paste mirrors this with its row arithmetic.
        for (int row = rowMax; row >= rowMin; row--)
        {
            for (int col = colMin; col <= colMax; col++)
            {
                FloatTableValue cell = cells.FirstOrDefault(c => c.Row == row && c.Column == col);
                if (cell is null)
                {
                    if (col == colMax)
                    {
                        tabTackedString += cell + "\r\n";
                    }
                    else
                    {
                        tabTackedString += "\t";
                    }
                }
                else
                {
                    if (col == colMax)
                    {
                        tabTackedString += cell + "\r\n";
                    }
                    else
                    {
                        tabTackedString += cell.Value + "\t";
                    }
                }
            }
        }

        return tabTackedString;
    }

    public ICommand PasteCommand
    {
        get => _pasteCommand ?? (_pasteCommand = new DelegateCommand(PasteTableCells));
    }
    /// <summary>
    /// Snapshots and clears the selection, parses clipboard text, writes the values relative to an
    /// anchor cell, and restores the original selection in the finally block.
    /// </summary>
    private void PasteTableCells()
    {
        if (IsReadOnly)
        {
            return;
        }

        List<FloatTableValue> sourceSelectedCells = new List<FloatTableValue>(Source.SelectedCells);
        List<FloatTableValue> sortedSelectedCells = Source.SelectedCells.OrderBy(c => c.Row).ThenBy(c => c.Column).ToList();

        if (sourceSelectedCells.Count < 1)
        {
            return;
        }

        var tempSelectedCells = Source.SelectedCells.ToList();

        // The anchor is the first cell of the selection in its enumeration order, not in sorted
        // order.
        int clipboardStartRow = sourceSelectedCells == null ? 0 : sourceSelectedCells[0].Row;
        int clipboardStartColumn = sourceSelectedCells == null ? 0 : sourceSelectedCells[0].Column;

        Source.SelectedCells.Clear();

        try
        {
            string pasteString = Clipboard.GetData(DataFormats.Text).ToString();

            var sortedPasteCells = ParseTabAndNewLineString(pasteString);
            sortedPasteCells.OrderBy(c => c.Row).ThenBy(c => c.Column);

            int pasteStartRow = sortedPasteCells[0].Row;
            int pasteStartColumn = sortedPasteCells[0].Column;

            Source.BeginBulkEdit();
            foreach (FloatTableValue pasteCell in sortedPasteCells)
            {
                int rowPos = (clipboardStartRow - pasteCell.Row) - pasteStartRow;
                int colPos = (pasteCell.Column - pasteStartColumn) + clipboardStartColumn;

                // Values falling outside the table are dropped rather than wrapped.
                if (rowPos < Source.Rows.Count && rowPos >= 0 && colPos < Source.Columns.Count && colPos >= 0)
                {
                    Source[rowPos, colPos].Value = pasteCell.Value;
                    var cellPasted = Source[rowPos, colPos];
                    // Compared by reference, so a cell written twice is added to the selection
                    // only once.
                    if (!Source.SelectedCells.Any(c => (object)c == (object)cellPasted))
                    {
                        Source.SelectedCells.Add(cellPasted);
                    }
                }
            }
            Source.EndBulkEdit();
        }
        catch (Exception e)
        {
            _primary.Logger.Error("Pasting cells " + e.Message);
        }
        finally
        {
            // Cells added to the selection during the loop are discarded here in favour of the
            // selection as it was before pasting.
            Source.SelectedCells.Clear();
            Source.SelectedCells.AddRange(tempSelectedCells);
        }
    }

    /// <summary>
    /// Expects a JSON array of cells. A parse error is logged and an empty list is returned.
    /// </summary>
    private List<FloatTableValue> DeserializePasteString(string pasteString)
    {
        List<FloatTableValue> deserializedPasteList = new List<FloatTableValue>();
        try
        {
            deserializedPasteList.AddRange(System.Text.Json.JsonSerializer.Deserialize<List<FloatTableValue>>(pasteString));
        }
        catch (Exception e)
        {
            _primary.Logger.Error("Deserializing paste " + e.Message);
        }

        return deserializedPasteList;
    }

    /// <summary>
    /// Splits on CRLF, then on tab; row is the line index and column is the field index. Empty
    /// lines are skipped but still advance the index. Empty fields yield a cell with the default
    /// value, and float.Parse uses the current culture and throws on non-numeric text. For example,
    /// "1\t\t3\r\n" gives (0,0)=1, (0,1) empty, (0,2)=3.
    /// </summary>
    private List<FloatTableValue> ParseTabAndNewLineString(string stringToParse)
    {
        List<FloatTableValue> parsedFinal = new List<FloatTableValue>();

        var tabSplit = stringToParse.Split("\r\n");

        for (int i = 0; i <= tabSplit.Length - 1; ++i)
        {
            string? tab = tabSplit[i];
            if (tab != "")
            {
                var leftOver = tab.Split("\t");
                for (int j = 0; j < leftOver.Length; ++j)
                {
                    string tempString = leftOver[j];
                    FloatTableValue temp = new FloatTableValue();
                    if (tempString == "")
                    {
                        temp.Row = i;
                        temp.Column = j;
                    }
                    else
                    {
                        temp.Value = float.Parse(tempString);
                        temp.Row = i;
                        temp.Column = j;
                    }
                    parsedFinal.Add(temp);
                }
            }
        }

        return parsedFinal;
    }

    public ICommand PasteOffsetCommand
    {
        get => _pasteOffsetCommand ?? (_pasteOffsetCommand = new DelegateCommand<TableOffsetCommandParameters>(ExecuteDoPasteOffsetCommand));
    }

    /// <summary>
    /// The offset comes from the clipboard through _primary. Because args.Offset is then non-null,
    /// PromptOffsetCommand applies it without prompting and leaves it set.
    /// </summary>
    private void ExecuteDoPasteOffsetCommand(TableOffsetCommandParameters tableOffsetCommandParameters)
    {
        if (IsReadOnly)
        {
            return;
        }

        if (_primary.GetClipboardOffset(this, out float res))
        {
            tableOffsetCommandParameters.Offset = res;
            PromptOffsetCommand(tableOffsetCommandParameters);
        }
    }

    private void PrintTableValues(IEnumerable<FloatTableValue> values)
    {
        foreach (var value in values)
        {
        }
    }

    public ICommand FillCommand
    {
        get => _fillCommand ?? (_fillCommand = new DelegateCommand<string>(FillTableCells, CanFillCommand));
    }

    /// <summary>
    /// A value fill needs at least two selected cells; row and column fills need only one, because
    /// GetTargetFillCells expands a single cell.
    /// </summary>
    private bool CanFillCommand(string type)
    {
        if (type == FillOperations.Values)
            return Source.SelectedCells.Count() > 1;

        return Source.SelectedCells.Count() > 0;
    }

    /// <summary>
    /// A single selected cell becomes its whole row for a row fill or its whole column for a column
    /// fill. With any other type, the list is emptied, so FillTableCells does nothing.
    /// </summary>
    private List<FloatTableValue> GetTargetFillCells(string type)
    {
        var res = Source.SelectedCells.ToList();
        if (res.Count == 1)
        {
            var selectedValueCell = res.First();
            res.Clear();

            if (type == FillOperations.Rows)
            {
                res.AddRange(Source.GetRowValues(selectedValueCell.Row));
            }
            else if (type == FillOperations.Columns)
            {
                res.AddRange(Source.GetColumnValues(selectedValueCell.Column));
            }
        }

        return res;
    }

    /// <summary>
    /// A value fill runs both passes. A row fill interpolates only across rows, and a column fill
    /// only down columns. All edits share one bulk edit.
    /// </summary>
    private void FillTableCells(string type)
    {
        if (IsReadOnly)
        {
            return;
        }

        var fillList = GetTargetFillCells(type);

        if (fillList.Count < 2)
        {
            return;
        }

        // Make sure all filled cells (if a non-squared selection) are filled from starting
        // from outer edge of square enclosing these cells, to preserve linear distribution
        fillList.Sort(PritatiaTable.CellPositionOrderEvaluation);

        var startingCell = fillList.First();
        var endingCell = fillList.Last();
        // If the sorted first and last cells are opposite corners of a 3-row by 4-column
        // selection, totalColumns is 4 and totalRows is 3.
        int totalColumns = ((endingCell.Column - startingCell.Column) + 1);
        int totalRows = Math.Abs(endingCell.Row - startingCell.Row) + 1;

        bool withValues = type == FillOperations.Values || type == FillOperations.Rows;
        bool withRowsColumns = type == FillOperations.Values || type == FillOperations.Columns;

        Source.BeginBulkEdit();

        if (withValues)
        {
            // Fill values in a linear way
            for (int col = 0; col < totalRows; col++)
            {
                // Treats the sorted list as consecutive chunks of totalColumns cells, one chunk
                // per row; with totalColumns 4, chunk 1 covers indices 4 to 7.
                Source.LinearInterpolation(fillList, col * totalColumns, (col * totalColumns) + (totalColumns - 1));
            }
        }

        if (withRowsColumns)
        {
            // Fill values in a linear way
            int currentCol = startingCell.Column;
            while (currentCol <= endingCell.Column)
            {
                // Gathers each column's cells and interpolates them over positions 0 to totalRows
                // - 1.
                var values = fillList.Where(f => f.Column == currentCol);
                Source.LinearInterpolation(values, 0, totalRows - 1);

                currentCol++;
            }
        }

        Source.EndBulkEdit();
    }

    public ICommand SmoothCommand
    {
        get => _smoothCommand ?? (_smoothCommand = new DelegateCommand<string>(SmoothTableCells, (t) => { return Source.SelectedCells.Count() > 0; }));
    }

    /// <summary>
    /// Each selected cell is smoothed in position order under one bulk edit, closed even if Smooth
    /// throws. The type argument is not used.
    /// </summary>
    private void SmoothTableCells(string type)
    {
        if (IsReadOnly)
        {
            return;
        }

        var smoothableList = Source.SelectedCells.ToList();
        smoothableList.Sort(PritatiaTable.CellPositionOrderEvaluation);

        Source.BeginBulkEdit();

        try
        {
            smoothableList.ForEach(f =>
            {
                f.Smooth();
            });
        }
        finally
        {
            Source.EndBulkEdit();
        }
    }

    public event StatusTransitionHandler OnStatusTransition;

    private float _currSample;
    public float CurrentSample
    {
        get => _currSample;
        set => SetProperty(ref _currSample, value);
    }

    public CoreTypes SampleType => CoreTypes.Float;

    /// <summary>
    /// Two models are equal when they share DbId and reference the same calibration instance; any
    /// other object falls back to base equality.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is BaseTableModel datalogParam)
        {
            return datalogParam.DbId == base.DbId && (object)datalogParam._primary.CalInstance == (object)_primary.CalInstance;
        }

        return base.Equals(obj);
    }
}
