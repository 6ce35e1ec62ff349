/*
 * A view-model base class binds a calibration table, made of a grid of values and optional X and Y
 * axes, to a WPF data-grid view. It uses a calibration instance that can be assigned only once;
 * that assignment resolves the translation record and builds the value table and any axis models.
 * Grid edits flow back through OnTableCellsChanged or OnAxisCellsChanged into calibration writes,
 * and Undo pushes earlier values back into the grids. Compare support locks editing while a
 * comparison is shown, copies compare values onto the current values, and fills delta, percent and
 * heat-map ranges by interpolating both tables at each breakpoint. CalInstance must be set before
 * Values is read, because table construction reads through CalInstance.Parameters.
 */
using Pritatia.Efi.Calibration;
using Pritatia.Efi.Database.IO;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.HTL;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Primitives.Dialogs;
using Pritatia.Efi.Primitives.Extensions;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.UserSettings;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pritatia.Efi.Primitives.Tables
{
    /// <summary>
    /// The compare mode selected through DoTableCompareMode ("b", "c", "md", "fd"). None is the
    /// field's default until a mode is chosen, and only BaseValues lets TransferAllowed become
    /// true.
    /// </summary>
    public enum TableCompareModes
    {
        None,
        BaseValues,
        CompareValues,
        MinRange,
        FullDelta,
    }
    

    /// <summary>
    /// Holds the table models (_values, XAxis, YAxis) that the edit, undo, transfer and
    /// interpolation paths all read. Derived classes supply the hover and current-cell reactions
    /// and may add their own refresh of bound properties.
    /// </summary>
    public abstract class BasePritatiaTableBindable : BindableBase, IPritatiaBindableParameter
    {
        public Sdk.Parameters Id => PrimaryParameter.Id;

        private CalibrationInstance _calInstance;
        /// <summary>
        /// Assigning the same instance again does nothing. Once an instance is stored, assigning
        /// any other value, including null, throws NotSupportedException. The first non-null
        /// assignment resolves the translation record and then builds the tables.
        /// </summary>
        public CalibrationInstance CalInstance
        {
            get => _calInstance;
            set
            {
                if (_calInstance == value) return;
                if (_calInstance != null) {
                    throw new NotSupportedException("Not supporting live cal switch");
                }

                _calInstance = value;

                if (CalInstance != null)
                {
                    // The translation record must be resolved before VerifyInitializedTable runs,
                    // because TableValues is constructed with PrimaryHTTRecord.
                    PrimaryHTTRecord = CalInstance.Parameters.HTT.Translation(PrimaryParameter.DbId);
                    VerifyInitializedTable();
                }
            }
        }

        /// <summary>
        /// Restores earlier cell values from an undo payload. Stored values are converted from Unit
        /// to the display CustomUnit before they are written back. A segment payload covers
        /// consecutive columns in one row: for example, Row 2, Column 3 with PreviousValues [1, 2]
        /// restores cells (2,3) and (2,4) inside one bulk edit. If the record id matches no table
        /// of this bindable, nothing is written; any other argument type throws.
        /// </summary>
        public void Undo(BaseParameterChangedArguments args)
        {
            if (args is TableChangedArguments<float> tca)
            {
                var table = GetTableComponent(tca.Record.Id);
                if (table != null) {
                    // The bulk-edit bracket groups all restored cells of every segment into one
                    // edit on the source.
                    table.Source.BeginBulkEdit();
                    foreach (var seg in tca.Segments) {
                        for (int i = 0; i < seg.PreviousValues.Count(); i++) {
                            if (table.Orientation == PritatiaTableOrientation.Cartesian2D) {
                                table.Source[seg.Row, (seg.Column + i)].Value = ScalarService.Convert((float)seg.PreviousValues.ElementAt(i), table.Unit, table.CustomUnit);
                            }
                            else if (table.Orientation == PritatiaTableOrientation.Horizontal1D) {
                                table.Source[seg.Row, (seg.Column + i)].Value = ScalarService.Convert((float)seg.PreviousValues.ElementAt(i), table.Unit, table.CustomUnit);
                            }
                            else if (table.Orientation == PritatiaTableOrientation.Vertical1D) {
                                table.Source[seg.Row, (seg.Column + i)].Value = ScalarService.Convert((float)seg.PreviousValues.ElementAt(i), table.Unit, table.CustomUnit);
                                
                            }
                        }
                    } 
                    table.Source.EndBulkEdit();
                    return;
                }

            } else if (args is ArrayCellChangedArguments acca) {
                var table = GetTableComponent(acca.Record.Id);
                if (table != null)
                {
                    // A single-cell payload restores only OldValue at its own row and column.
                    table.Source.SetValue(acca.Row, acca.Column, ScalarService.Convert((float)acca.OldValue, table.Unit, table.CustomUnit), false);
                    return;
                }
            } else
                throw new Exception();
        }

        /// <summary>
        /// When the refresh topic includes ParameterAttributes, only properties are refreshed, even
        /// if Value is also set; values are refreshed only when the attributes flag is absent. The
        /// derived-class hook runs in every case.
        /// </summary>
        public void Refresh(RefreshParameterPayload refreshInfo)
        {
            if (refreshInfo.RefreshTopic.HasFlag(Topics.ParameterAttributes))
            {
                Values?.RefreshProperties();
                XAxis?.RefreshProperties();
                YAxis?.RefreshProperties();
            } else if (refreshInfo.RefreshTopic.HasFlag(Topics.Value))
            {
                Values?.RefreshValues();
                XAxis?.RefreshValues();
                YAxis?.RefreshValues();
            }
            RefreshBindableProperties();
        }

        /// <summary>
        /// Called at the end of every Refresh so that derived classes can re-raise their own bound
        /// properties.
        /// </summary>
        protected virtual void RefreshBindableProperties() { }


        public string this[string columnName]
        {
            get
            {
                return null;
            }
        }
        public String Error { get; set; }
               
        public string ViewKey { get; set; }

        bool _setAnimation;
        public bool SetAnimation
        {
            get => _setAnimation;
            set => SetProperty(ref _setAnimation, value);
        }

        private bool _setCompareDiff;
        public bool IsCompareDiff
        {
            get => _setCompareDiff;
            private set => SetProperty(ref _setCompareDiff, value);
        }

        /// <summary>
        /// A change locks or unlocks editing and re-raises TransferAllowed, which reads this mode.
        /// </summary>
        private ComparisonViewMode _compareViewMode;
        public ComparisonViewMode CompareViewMode
        {
            get => _compareViewMode;
            set
            {
                if (SetProperty(ref _compareViewMode, value)) {
                    RefreshWritableState();
                    RaisePropertyChanged("TransferAllowed");

                }
            }
        }

        /// <summary>
        /// A change recomputes the read-only state only; TransferAllowed does not read this value.
        /// </summary>
        private ComparisonType _compareType;
        public ComparisonType CompareType
        {
            get => _compareType;
            set
            {
                if (SetProperty(ref _compareType, value)) {
                    RefreshWritableState();
                }
            }
        }

        private bool _IsCtrlEnabled;
        public bool IsCtrlEnabled
        {
            get => _IsCtrlEnabled;
            set => SetProperty(ref _IsCtrlEnabled, value);
        }
        
        /// <summary>
        /// Editing is locked while a comparison is active and the view mode is not the enum's zero
        /// value. For example, CompareType Inactive leaves all tables writable whatever the view
        /// mode is. Values is read here, so the first call also builds the tables.
        /// </summary>
        private void RefreshWritableState()
        {
            var comparing = _compareType != ComparisonType.Inactive && _compareViewMode != 0;
            Values.IsReadOnly = comparing;
            if (XAxis != null) XAxis.IsReadOnly = comparing;
            if (YAxis != null) YAxis.IsReadOnly = comparing;
        }

        internal IPritatiaLogger Logger { get; }
        private IDialogService DialogService { get; }
        internal ISettings Settings { get; }
        public IScalarService ScalarService { get; }
        public TranslationRecord PrimaryHTTRecord { get; protected set; }
        public Parameter PrimaryParameter { get; }

        /// <summary>
        /// Used to read axis data and to look up product database axis channels when the tables are
        /// built. It may be null when the first constructor is used without a reader.
        /// </summary>
        private ParameterReader _parameterReader;

        /// <summary>
        /// The primary table
        /// </summary>
        protected TableValues _values;
        /// <summary>
        /// Reading Values builds the tables on first access, so any caller of Values triggers the
        /// database load.
        /// </summary>
        public TableValues Values
        {
            get
            {
                VerifyInitializedTable();
                return _values;
            }
        }
        public TableAxis XAxis { get; protected set; }
        public TableAxis YAxis { get; protected set; }


        public bool PartOf(Sdk.Parameters param, out PritatiaTableOrientation orientation) => PartOf((uint)param, out orientation);
        /// <summary>
        /// Maps a database id to the part of this table it names: the primary parameter gives
        /// Cartesian2D, the X axis Horizontal1D and the Y axis Vertical1D. The primary id is
        /// checked first. When nothing matches, the result is false and orientation is left as
        /// Cartesian2D.
        /// </summary>
        public bool PartOf(uint param, out PritatiaTableOrientation orientation) {
            orientation = PritatiaTableOrientation.Cartesian2D;
            if (param == PrimaryParameter.DbId) {
                orientation = PritatiaTableOrientation.Cartesian2D;
                return true;
            }
            if (param == ((Parameter)XAxis)?.DbId) { 
                orientation = PritatiaTableOrientation.Horizontal1D;
                return true;
            }
            if (param == ((Parameter)YAxis)?.DbId) {
                orientation = PritatiaTableOrientation.Vertical1D;
                return true;
            }

            return false;
        }

        private FloatTableValue _hoverCell;
        /// <summary>
        /// OnHoverCellChanged runs only when SetProperty reports an actual change, so hovering the
        /// same cell again does nothing.
        /// </summary>
        public FloatTableValue HoverCell
        {
            get => _hoverCell;
            set
            {
                if (SetProperty(ref _hoverCell, value))
                {
                    OnHoverCellChanged();
                }
            }
        }
        DelegateCommand<FloatTableValue> _onHoverCmd;
        /// <summary>
        /// The command is created on first use and cached; invoking it only sets HoverCell.
        /// </summary>
        public DelegateCommand<FloatTableValue> OnHoverCommand => _onHoverCmd ?? (_onHoverCmd = new DelegateCommand<FloatTableValue>((a) => { HoverCell = a; }));
        protected abstract void OnHoverCellChanged();

        private DataGridCellInfo _currentCell;
        /// <summary>
        /// On a change, the first location output becomes CurrentY and the second becomes CurrentX.
        /// </summary>
        public DataGridCellInfo CurrentCell {
            get => _currentCell; 
            set {
                if (SetProperty(ref _currentCell, value))
                {
                    value.GetLocation(out var y, out var x);
                    CurrentX = x;
                    CurrentY = y;
                }                
            }             
        }
        protected abstract void OnCurrentCellChanged();

        private int _currentX;
        public int CurrentX
        {
            get => _currentX;
            set => SetProperty(ref _currentX, value);
        }
        private int _currentY;        
        public int CurrentY
        {
            get => _currentY;
            set => SetProperty(ref _currentY, value);
        }

        protected bool _cursorEnabled;
        public bool CursorEnabled {
            get => _cursorEnabled;
            set => SetProperty(ref _cursorEnabled, value);
        }

        private bool _cellTraceEnabled;
        public bool CellTraceEnabled
        {
            get => _cellTraceEnabled;
            set => SetProperty(ref _cellTraceEnabled, value);
        }
        public Thickness _cursorPosition;
        public Thickness CursorPosition { 
            get => _cursorPosition;
            set => SetProperty(ref _cursorPosition, value);
        }
        /// <summary>
        /// Persisted in settings under "heatMap" and read as false when no settings object exists.
        /// The setter raises the change notification even when there is nothing to store.
        /// </summary>
        public bool HideHeatMap {
            get => Settings != null && Settings.Get("heatMap", false);
            set {
                Settings?.Set("heatMap", value);
                RaisePropertyChanged("HideHeatMap");
            }
        }

        /// <summary>
        /// The count comes from the grid, not from the list. A count of 1 shows that cell's value,
        /// a larger count shows the number (for example 3 gives "Transfer 3 cell values to base."),
        /// and zero or less gives the no-selection text.
        /// </summary>
        private string getToolTipString(int selectedDataGridCellCount, List<FloatTableValue> selectedBindableCells)
        {
            if (selectedDataGridCellCount == 1)
            {
                return $"Transfer {selectedBindableCells[0].Value} value to base.";
            }
            else if (selectedDataGridCellCount > 1)
            {
                return $"Transfer {selectedDataGridCellCount} cell values to base.";
            }

            return $"There are no selected values to transfer.";
        }

        /// <summary>
        /// These tooltip texts are filled by DoUpdateToolTips.
        /// </summary>
        public string TransferSelectedValuesToolTip
        {
            get => _transferSelectedValuesToolTip;
            protected set => SetProperty(ref _transferSelectedValuesToolTip, value);
        }
        public string TransferSelectedXToolTip
        {
            get => _transferSelectedXToolTip;
            protected set => SetProperty(ref _transferSelectedXToolTip, value);
        }
        public string TransferSelectedYToolTip
        {
            get => _transferSelectedYToolTip;
            protected set => SetProperty(ref _transferSelectedYToolTip, value);
        }
        public string TransferHighlightedToolTip
        {
            get => _transferHighlightedToolTip;
            protected set => SetProperty(ref _transferHighlightedToolTip, value);
        }
        /// <summary>
        /// Cleared by DoClosedToolTips when the tooltips close.
        /// </summary>
        public bool IsTransferClick
        {
            get => _isTransferClick;
            set => SetProperty(ref _isTransferClick, value);
        }

        private string _transferSelectedValuesToolTip;
        private string _transferSelectedXToolTip;
        private string _transferSelectedYToolTip;
        private string _transferHighlightedToolTip;
        private bool _isTransferClick;
        DelegateCommand<string> _transferCommand;
        DelegateCommand<string> _tableCompareModeCommand;
        DelegateCommand<object> _updateToolTipsCommand;
        DelegateCommand<object> _closedToolTipsCommand;

        public bool IsFixedX { get; }
        public bool IsFixedY { get; }

        /// <summary>
        /// Only stores dependencies and does not load anything. Tables are built later, when
        /// CalInstance is first assigned or Values is read.
        /// </summary>
        public BasePritatiaTableBindable(Parameter param,
            IScalarService scalarService, ISettings settings,
            ParameterReader paramReader = null,
            IPritatiaLogger logger = null,                        
            IDialogService dialogService = null) {
            
            PrimaryParameter = param;
            _parameterReader = paramReader;
            Logger = DebugLogger.SafeLogger(logger);
            ScalarService = scalarService;
            DialogService = dialogService;
            Settings = settings;
        }
        /// <summary>
        /// The composition is passed on as a plain Parameter. VerifyInitializedTable later
        /// recognises it as a PritatiaTableComposition to build the axes.
        /// </summary>
        public BasePritatiaTableBindable(PritatiaTableComposition pritatiaTableComposition,
            IScalarService scalarService, ISettings settings,
            ParameterReader paramReader,
            IPritatiaLogger logger,                       
            IDialogService dialogService) : 
            this((Parameter)pritatiaTableComposition, scalarService, settings, paramReader, logger, dialogService) { }

        /// <summary>
        /// Called from x/y/values to fire loading of the table from the database.
        /// </summary>
        private void VerifyInitializedTable()
        {
            // Guarded by _values, so the build runs once. A parameter that is not a composition
            // gets only Values, and XAxis and YAxis stay null. For a composition with an axis id,
            // CalInstance and _parameterReader are both used. The X axis uses the constructor
            // overload without an orientation, while Y passes Vertical1D explicitly.
            if (_values == null)
            {
                _values = new TableValues(this, PrimaryParameter, PrimaryHTTRecord, PritatiaTableOrientation.Cartesian2D);

                if (PrimaryParameter is PritatiaTableComposition comp)
                {
                    if (comp.XAxisDbId != null)
                    {
                        var xDbId = comp.XAxisDbId.Value;
                        var xChannel = GetAxisChannel(xDbId, comp.XAxisChannelPId);
                        // Each axis gets its own translation record, which is both read through
                        // the parameter reader and kept on the axis model for later writes.
                        var xRte = CalInstance.Parameters.HTT.Translation(xDbId);
                        XAxis = new TableAxis(this, _parameterReader.Read(xRte), xRte, xChannel);
                    }
                    if (comp.YAxisDbId != null)
                    {
                        var yDbId = comp.YAxisDbId.Value;
                        var yChannel = GetAxisChannel(yDbId, comp.YAxisChannelPId);
                        var yRte = CalInstance.Parameters.HTT.Translation(yDbId);
                        YAxis = new TableAxis(this, _parameterReader.Read(yRte), yRte, PritatiaTableOrientation.Vertical1D, yChannel);
                    }
                }
            }
        }

        /// <summary>
        /// The channel stored in the calibration at (0, 0) of the channel parameter wins. A zero
        /// value, a read failure, or no channel parameter id falls back to the product database
        /// value, which may itself be null.
        /// </summary>
        private uint? GetAxisChannel(uint param, uint? channelParameterId)
        {
            uint? channel = null;
            if (channelParameterId.HasValue)
            {
                try
                {
                    // Only cell (0, 0) of the channel parameter is read; zero counts as "not set".
                    var value = CalInstance.Parameters.ReadPritatiaU32(channelParameterId.Value, 0, 0);
                    if (value != 0)
                    {
                        channel = value;
                    }
                }
                catch (Exception e)
                {
                    // The failure is logged and swallowed so that the table still loads, using the
                    // product database channel instead.
                    Logger.Error($"Reading axis channel for {param} in {PrimaryParameter.Id}: {e.Message}");
                }
            }
            if (!channel.HasValue)
            {
                channel = _parameterReader.ProductDb.GetAxisChannel(param);
            }
            return channel;
        }

        /// <summary>
        /// Resolves a database id to the matching model, with the primary table checked first; used
        /// by Undo. Returning Values builds the tables if that has not happened yet. An unknown id
        /// gives null.
        /// </summary>
        private BaseTableModel GetTableComponent(uint parameter) {
            if (parameter == PrimaryParameter.DbId) {
                return Values;
            }

            if (XAxis != null && ((Parameter)XAxis).DbId == parameter) {
                return XAxis;
            }

            if (YAxis != null && ((Parameter)YAxis).DbId == parameter) { 
                return YAxis;
            }

            return null;
        }

        /// <summary>
        /// Writes edited value cells to the calibration after passing them through
        /// TableHelper.CloneAndConvert. With several cells, one segment write is attempted. If no
        /// segments can be formed, each cell is written on its own, with its axis breakpoints
        /// attached. Exactly one cell gives a single-cell write, and an empty input writes nothing.
        /// </summary>
        internal void OnTableCellsChanged(IEnumerable<FloatTableValue> cells)
        {
            var cloned = TableHelper.CloneAndConvert(cells, Values, ScalarService);
            
            if (cloned.Count() > 1)
            {
                var segs = TableHelper.GenerateTableEditWrite(cloned); // will return null if it is unable, e.g. not continous
                if (segs != null)
                {
                    var tca = new TableChangedArguments<float>(PrimaryHTTRecord, segs, ViewKey);
                    CalInstance.Parameters.WriteTable(tca);
                }
                else
                {
                    // write each change separately
                    foreach (var ftv in cloned)
                    {
                        var acca = GetCellChangeArguments(ftv);                     
                        CalInstance.Parameters.WriteTable(acca);
                    }
                }
            }
            else
            {
                var ftv = cloned.FirstOrDefault();
                if (ftv != null)
                {
                    var acca = GetCellChangeArguments(ftv);                    
                    CalInstance.Parameters.WriteTable(acca);
                }
            }
        }

        /// <summary>
        /// Builds a single-cell write and attaches the axis breakpoint for the cell. For example,
        /// cell row 2, column 5 takes X from XAxis.Source(0,5) and Y from YAxis.Source(2,0). Each
        /// breakpoint is converted from CustomUnit back to Unit, the reverse of the direction Undo
        /// uses.
        /// </summary>
        private ArrayCellChangedArguments GetCellChangeArguments(FloatTableValue ftv)
        {
            var acca = new ArrayCellChangedArguments(PrimaryHTTRecord, ftv.Value, ftv.PreviousValue, ViewKey, ftv.Row, ftv.Column);
            if (XAxis != null) 
            {
                var axisPoint = XAxis.Source.GetValue(0, ftv.Column);
                acca.XAxisValue = ScalarService.Convert(axisPoint.Value, XAxis.CustomUnit, XAxis.Unit); 
            }
            if (YAxis != null)
            {
                var axisPoint = YAxis.Source.GetValue(ftv.Row, 0);
                acca.YAxisValue = ScalarService.Convert(axisPoint.Value, YAxis.CustomUnit, YAxis.Unit);
            }
            return acca;
        }

        /// <summary>
        /// Same branching as OnTableCellsChanged, but the writes go to the axis's own translation
        /// record and carry no breakpoint values. Instead they name the owning table: ParentTable
        /// by id for segment writes, and ParentTableFullName for per-cell writes.
        /// </summary>
        internal void OnAxisCellsChanged(TableAxis axis, IEnumerable<FloatTableValue> cells)
        {
            var cloned = TableHelper.CloneAndConvert(cells, axis, ScalarService);
            
            if (cloned.Count() > 1)
            {
                var segs = TableHelper.GenerateTableEditWrite(cloned); // will return null if it is unable, e.g. not continous
                if (segs != null)
                {
                    var tca = new TableChangedArguments<float>(axis.TranslationRecord, segs, ViewKey);
                    tca.ParentTable = PrimaryParameter.Id;
                    CalInstance.Parameters.WriteTable(tca);
                }
                else
                {
                    // write each change separately
                    foreach (var ftv in cloned)
                    {
                        var acca = new ArrayCellChangedArguments(axis.TranslationRecord, ftv.Value, ftv.PreviousValue, ViewKey, ftv.Row, ftv.Column);
                        acca.ParentTableFullName = PrimaryParameter.FullName;
                        CalInstance.Parameters.WriteTable(acca);
                    }
                }
            }
            else
            {
                var ftv = cloned.FirstOrDefault();
                if (ftv != null)
                {
                    var acca = new ArrayCellChangedArguments(axis.TranslationRecord, ftv.Value, ftv.PreviousValue, ViewKey, ftv.Row, ftv.Column);
                    acca.ParentTableFullName = PrimaryParameter.FullName;
                    CalInstance.Parameters.WriteTable(acca);
                }
            }
        }


        public event ValueChangedHandler ValueChanged;

        /// <summary>
        /// TransferAllowed is re-raised on every assignment, even when SetProperty finds the value
        /// unchanged.
        /// </summary>
        TableCompareModes _tableCompareMode;
        public TableCompareModes TableCompareMode
        {
            get => _tableCompareMode;
            set { 
                SetProperty(ref _tableCompareMode, value);
                RaisePropertyChanged("TransferAllowed");
            }
        }

        public string Label => PrimaryParameter.Label;

        /// <summary>
        /// Asks the dialog service for an offset to apply. Any exception is logged and shown as an
        /// error, and the result is then false with offset 0.
        /// </summary>
        internal bool GetOffset(BaseTableModel table, string operation, float value, out float offset)
        {
            bool returnVal = false;
            offset = 0.0f;
            try
            {
                returnVal = DialogService.ShowOffset(operation, out offset, table, value);
            }
            catch (Exception e)
            {
                Logger.Error("Showing offset dialog: " + e.Message);
                DialogService?.Error(e.Message);
            }
            return returnVal;

        }

        internal bool GetClipboardOffset(BaseTableModel table, out float offset)
        {
            offset = 0.0f;
            DialogService?.Error("TODO");
            return false;
        }

        public ICommand AssignFromCompareCommand { get; }

        /// <summary>
        /// Operation codes: "v" values, "x" and "y" axes, "a" all, an "s" prefix for selected cells
        /// only, and "hl" for highlighted. Axis codes are disabled when that axis is absent;
        /// unlisted codes, including "hl", are allowed.
        /// </summary>
        public DelegateCommand<string> TransferCommand => _transferCommand ?? (_transferCommand = new DelegateCommand<string>(DoTransfer, CanTransfer));
        public bool CanTransfer(string operation)
        {
            switch (operation)
            {
                case "v":
                    return true;
                case "x":
                    return XAxis != null;
                case "y":
                    return YAxis != null;
                case "a":
                    return true;
                case "sv":
                    return true;
                case "sx":
                    return XAxis != null;
                case "sy":
                    return YAxis != null;
                default:
                    return true;
            }
        }
        /// <summary>
        /// Chooses which models take part. Models left null pass a null source, which the helper
        /// receives unchanged. "sx" and "sy" include their axis only when it has selected cells.
        /// "a" and "hl" both take all three, and "hl" differs only by counting as a selection. Axes
        /// are transferred before values, and the values call receives the axis sources after that
        /// step. Deltas are recomputed afterwards.
        /// </summary>
        public void DoTransfer(string operation)
        {
            BaseTableModel base_table_model = null;
            BaseTableModel x_base_table_model = null;
            BaseTableModel y_base_table_model = null;
            switch (operation)
            {
                case "v":
                case "sv":
                    base_table_model = Values;
                    break;
                case "x":
                    x_base_table_model = XAxis;
                    break;
                case "sx":
                    if (XAxis.Source.SelectedCells.Count > 0)
                        x_base_table_model = XAxis;
                    break;
                case "y":
                    y_base_table_model = YAxis;
                    break;
                case "sy":
                    if (YAxis.Source.SelectedCells.Count > 0)
                        y_base_table_model = YAxis;
                    break;
                case "a":
                case "hl":
                    base_table_model = Values;
                    x_base_table_model = XAxis;
                    y_base_table_model = YAxis;
                    break;
                default:
                    break;
            }
            // Selection-limited transfer covers the "s" codes and "hl"; "v", "x", "y" and "a"
            // transfer whole tables.
            var bIsSelected = operation == "sv" || operation == "sx" || operation == "sy" || operation == "hl";
            TableHelper.TransferCompareToCurrentAxis(x_base_table_model?.Source, bIsSelected, CompareViewMode);
            TableHelper.TransferCompareToCurrentAxis(y_base_table_model?.Source, bIsSelected, CompareViewMode);
            TableHelper.TransferCompareToCurrent(base_table_model?.Source, XAxis?.Source, YAxis?.Source, bIsSelected, CompareViewMode, TableCompareMode);

            UpdateDeltaPercentValues();
        }

        public DelegateCommand<string> TableCompareModeCommand => _tableCompareModeCommand ?? (_tableCompareModeCommand = new DelegateCommand<string>(DoTableCompareMode));
        /// <summary>
        /// Updates the axes with the chosen mode, then recomputes the value deltas, which take no
        /// mode, and stores the mode last, which also re-raises TransferAllowed. An unrecognised
        /// code changes nothing.
        /// </summary>
        public void DoTableCompareMode(string mode)
        {
            switch (mode)
            {
                case "b": //base values 
                    XAxis?.UpdateDeltaPercentValues(TableCompareModes.BaseValues);
                    YAxis?.UpdateDeltaPercentValues(TableCompareModes.BaseValues);
                    UpdateDeltaPercentValues();
                    TableCompareMode = TableCompareModes.BaseValues;
                    break;
                case "c": //compare values
                    XAxis?.UpdateDeltaPercentValues(TableCompareModes.CompareValues);
                    YAxis?.UpdateDeltaPercentValues(TableCompareModes.CompareValues);
                    UpdateDeltaPercentValues();
                    TableCompareMode = TableCompareModes.CompareValues;
                    break;
                case "md": // min range   
                    XAxis?.UpdateDeltaPercentValues(TableCompareModes.MinRange);
                    YAxis?.UpdateDeltaPercentValues(TableCompareModes.MinRange);
                    UpdateDeltaPercentValues();
                    TableCompareMode = TableCompareModes.MinRange;
                    break;
                case "fd": //full delta
                    XAxis?.UpdateDeltaPercentValues(TableCompareModes.FullDelta);
                    YAxis?.UpdateDeltaPercentValues(TableCompareModes.FullDelta);
                    UpdateDeltaPercentValues();
                    TableCompareMode = TableCompareModes.FullDelta;
                    break;
                default:
                    break;
            }
        }

        public DelegateCommand<object> UpdateToolTipsCommand => _updateToolTipsCommand ?? (_updateToolTipsCommand = new DelegateCommand<object>(DoUpdateToolTips));
        /// <summary>
        /// The parameter is an array of DataGrids: [0] values, [1] X axis and an optional [2] Y
        /// axis. Axis counts are forced to 0 whenever any value cell is selected. For example, 2
        /// value cells and 3 X cells give an X tooltip with no selection and a highlighted tooltip
        /// of "Transfer 2 cell values". With only two grids, the Y tooltip keeps its earlier text.
        /// </summary>
        public void DoUpdateToolTips(object parameters)
        {
            var dgCells = (object[])parameters;

            //Update Value tooltip
            var valueSelectedCellCount = ((DataGrid)dgCells[0]).SelectedCells.Count;
            var valueSelectedCells = GetValuesFromGridCells(((DataGrid)dgCells[0]).SelectedCells);
            TransferSelectedValuesToolTip = getToolTipString(valueSelectedCellCount, valueSelectedCells);

            //Update X-Axis tooltip
            int xAxisSelectedDataGridCellCount = valueSelectedCellCount == 0 ? ((DataGrid)dgCells[1]).SelectedCells.Count : 0;
            var xAxisSelectedCells = GetValuesFromGridCells(((DataGrid)dgCells[1]).SelectedCells);
            TransferSelectedXToolTip = getToolTipString(xAxisSelectedDataGridCellCount, xAxisSelectedCells);

            //Update Y-Axis tooltip - needs to be done for composition tables
            int yAxisSelectedDataGridCellCount = 0;
            List<FloatTableValue> yAxisSelectedCells = new List<FloatTableValue>();
            if (dgCells.Count() > 2)
            {
                yAxisSelectedDataGridCellCount = valueSelectedCellCount == 0 ? ((DataGrid)dgCells[2]).SelectedCells.Count : 0;
                yAxisSelectedCells = GetValuesFromGridCells(((DataGrid)dgCells[2]).SelectedCells);

                TransferSelectedYToolTip = getToolTipString(yAxisSelectedDataGridCellCount, yAxisSelectedCells);
            }

            //Update Highlighted tooltip
            List<FloatTableValue> selectedValues = new List<FloatTableValue>(valueSelectedCells);
            selectedValues.AddRange(xAxisSelectedCells);
            selectedValues.AddRange(yAxisSelectedCells);
            // The highlighted count adds the adjusted grid counts, while selectedValues still
            // holds every collected cell, including axis cells whose count was zeroed.
            var selectedCellCount = yAxisSelectedDataGridCellCount + xAxisSelectedDataGridCellCount + valueSelectedCellCount;
            TransferHighlightedToolTip = getToolTipString(selectedCellCount, selectedValues);
        }

        /// <summary>
        /// Returns the list of Bindable cells selected from the DataGrid
        /// </summary>
        /// <param name="cells"></param>
        /// <returns></returns>
        private List<FloatTableValue> GetValuesFromGridCells(IList<DataGridCellInfo> cells)
        {
            var cellList = new List<FloatTableValue>();
            foreach (DataGridCellInfo cell in cells)
            {
                // Only cells whose row item is a DataRowView are collected. The value is taken
                // from the row at the column's DisplayIndex, and an entry that is not a
                // FloatTableValue is added as null.
                if (cell.Item is System.Data.DataRowView item)
                {
                    cellList.Add(item.Row[cell.Column.DisplayIndex] as FloatTableValue);
                }
            }
            return cellList;
        }

        public DelegateCommand<object> ClosedToolTipsCommand => _closedToolTipsCommand ?? (_closedToolTipsCommand = new DelegateCommand<object>(DoClosedToolTips));
        /// <summary>
        /// Each grid with a selection gets focus, and its current cell moves to its first selected
        /// cell. The loop stops after the grid bound to Values, so grids after it in the array are
        /// not touched. Every array element must be a DataGrid for the foreach cast.
        /// </summary>
        public void DoClosedToolTips(object parameters)
        {
            var dgCells = (object[])parameters;
            IsTransferClick = false;
            foreach (DataGrid dg in dgCells)
            {
                if (dg.SelectedCells.Count > 0)
                {
                    dg.Focus();
                    dg.CurrentCell = dg.SelectedCells[0];
                    if (dg.DataContext == Values)
                        break;
                }
            }
        }

        /// <summary>
        /// For every value cell, the X breakpoint DeltaValue at column c and, when there is a Y
        /// axis, the Y breakpoint DeltaValue at row r are used to interpolate both the base and the
        /// compare table, with out-of-range points giving NaN. For example, base 110 and compare
        /// 100 give a percent of 10 and a delta of 10. NaN results fail every min/max comparison,
        /// so they never widen the ranges.
        /// </summary>
        public void UpdateDeltaPercentValues()
        {
            for (int r = 0; r < Values.Source.Rows.Count; r++)
            {
                for (int c = 0; c < Values.Source.Columns.Count; c++)
                {
                    var baseValue = InterpolateTableValue(XAxis.Source[0, c].DeltaValue, YAxis?.Source[r, 0].DeltaValue, true);
                    var compareValue = InterpolateCompareTableValue(XAxis.Source[0, c].DeltaValue, YAxis?.Source[r, 0].DeltaValue, true);
                    Values.Source[r, c].PercentValue = ((baseValue - compareValue) / compareValue) * 100;
                    Values.Source[r, c].DeltaValue = baseValue - compareValue;
                    UpdateHeatMapMinMax(Values.Source,r, c);
                }
            }
        }

        /// <summary>
        /// Only widens the table's stored extremes and never resets them, so ranges found in
        /// earlier passes remain.
        /// </summary>
        private void UpdateHeatMapMinMax(PritatiaTable pritatiaTable, int r, int c)
        {
            if (pritatiaTable[r, c].CompareValue < pritatiaTable.CompareMin) pritatiaTable.CompareMin = pritatiaTable[r, c].CompareValue;
            if (pritatiaTable[r, c].CompareValue > pritatiaTable.CompareMax) pritatiaTable.CompareMax = pritatiaTable[r, c].CompareValue;
            if (pritatiaTable[r, c].PercentValue > pritatiaTable.PercentMax) pritatiaTable.PercentMax = pritatiaTable[r, c].PercentValue;
            if (pritatiaTable[r, c].DeltaValue > pritatiaTable.DeltaMax) pritatiaTable.DeltaMax = pritatiaTable[r, c].DeltaValue;
            if (pritatiaTable[r, c].PercentValue < pritatiaTable.PercentMin) pritatiaTable.PercentMin = pritatiaTable[r, c].PercentValue;
            if (pritatiaTable[r, c].DeltaValue < pritatiaTable.DeltaMin) pritatiaTable.DeltaMin = pritatiaTable[r, c].DeltaValue;
        }

        /// <summary>
        /// True only in a side-by-side left or right view while the compare mode is BaseValues.
        /// </summary>
        public bool TransferAllowed
        {
            get => (CompareViewMode == ComparisonViewMode.SideBySideCompareLeft || CompareViewMode == ComparisonViewMode.SideBySideCompareRight) 
                    && TableCompareMode == TableCompareModes.BaseValues;
        }        

        /// <summary>
        /// The bounds check compares against the first and last breakpoints of Value, which treats
        /// the axes as ascending. For example, X breakpoints 0 to 100 with x = 120 give NaN. A null
        /// yValue does a 1D lookup along X; otherwise a 2D lookup is done, with each axis count
        /// passed twice.
        /// </summary>
        public float InterpolateTableValue(float xValue, float? yValue = null, Boolean doOutOfBoundsCheck = false)
        {
            if (doOutOfBoundsCheck)
            {
                if ((xValue < XAxis.Source[0, 0].Value) || (xValue > XAxis.Source[0, XAxis.Source.Columns.Count - 1].Value))
                {
                    return float.NaN;
                }
                else if (yValue.HasValue && ((yValue < YAxis.Source[0, 0].Value) || (yValue > YAxis.Source[YAxis.Source.Rows.Count - 1, 0].Value)))
                {
                    return float.NaN;
                }
            }
            if (yValue == null)
            {
                return TableInterpolator.Lookup1DValue(Values.Source, XAxis.Source, XAxis.Source.Columns.Count, xValue);
            }
            return TableInterpolator.Lookup2DValue(Values.Source, XAxis.Source, YAxis.Source, XAxis.Source.Columns.Count, XAxis.Source.Columns.Count, YAxis.Source.Rows.Count, YAxis.Source.Rows.Count, xValue, (float)yValue);
        }

        /// <summary>
        /// Mirrors InterpolateTableValue against the axes' CompareValue and the compare lookups.
        /// UpdateDeltaPercentValues relies on the SideBySideTotalDelta default view mode.
        /// </summary>
        public float InterpolateCompareTableValue(float xValue, float? yValue = null, Boolean doOutOfBoundsCheck = false, ComparisonViewMode compViewMode = ComparisonViewMode.SideBySideTotalDelta)
        {
            if (doOutOfBoundsCheck)
            {
                if ((xValue < XAxis.Source[0, 0].CompareValue) || (xValue > XAxis.Source[0, XAxis.Source.Columns.Count - 1].CompareValue))
                {
                    return float.NaN;
                }
                else if (yValue.HasValue && ((yValue < YAxis.Source[0, 0].CompareValue) || (yValue > YAxis.Source[YAxis.Source.Rows.Count - 1, 0].CompareValue)))
                {
                    return float.NaN;
                }
            }
            if (yValue == null)
            {
                return TableInterpolator.Lookup1DValueCompare(Values.Source, XAxis.Source, XAxis.Source.Columns.Count, xValue, compViewMode);
            }
            return TableInterpolator.Lookup2DValueCompare(Values.Source, XAxis.Source, YAxis.Source, XAxis.Source.Columns.Count, XAxis.Source.Columns.Count, YAxis.Source.Rows.Count, YAxis.Source.Rows.Count, xValue, (float)yValue, compViewMode);
        }
    }
}
