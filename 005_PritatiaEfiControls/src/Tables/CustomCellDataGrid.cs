using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Pritatia.Efi.Controls.Numeric;
using Pritatia.Efi.Controls.Tables.Primitives;
using Pritatia.Efi.Primitives;
using Pritatia.Efi.Primitives.Extensions;
using Pritatia.Efi.Primitives.Tables;
using Prism.Commands;
using Standard;

namespace Pritatia.Efi.Controls.Tables;

public class CustomCellDataGrid : BaseCellDataGrid
{
    /// <summary>
    /// Indexed by the key's distance from Key.D0 or Key.NumPad0 (see IsDigit), so Key.D7 and
    /// Key.NumPad7 both give '7'.
    /// </summary>
    [NotNull] private readonly char[] _charKeyMap = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

    /// <summary>
    /// Set by CommitEdit and cleared only by CancelEdit; the value is spread over a multi-cell
    /// selection only while it is true.
    /// </summary>
    private bool _isCommitEdit;
    private DelegateCommand<RoutedEventArgs> _onEditLoadedCommand;
    public static readonly DependencyProperty ViewTemplateProperty = DependencyProperty.Register("ViewTemplate", typeof(DataTemplate), typeof(CustomCellDataGrid));
    public static readonly DependencyProperty EditTemplateProperty = DependencyProperty.Register("EditTemplate", typeof(DataTemplate), typeof(CustomCellDataGrid));
    public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(CustomCellDataGrid));

    public CustomCellDataGrid()
    {
        // Takes the application's default DataGrid style, since a subclass would otherwise look
        // for a style keyed by its own type.
        SetResourceReference(StyleProperty, typeof(DataGrid));
        CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, (s, e) =>
        {
            SelectAllCells();
        }));
    }

    [CanBeNull]
    internal FloatTableValue GetCellValue(DataGridCellInfo info)
    {
        var rv = info.Item as DataRowView;
        return rv?.Row[info.Column.DisplayIndex] as FloatTableValue;
    }

    /// <summary>
    /// Empty or unparsable text goes to CancelEdit instead; otherwise the parsed number is stored
    /// in Value before the grid commits. Events from other sources commit without parsing.
    /// </summary>
    public void CommitEdit(object sender, RoutedEventArgs args)
    {
        if (args.OriginalSource is BaseNumericTextBox txtBox && txtBox.DataContext is FloatTableValue value)
        {
            if (value.ValueText == "")
            {
                CancelEdit(sender, args);
                return;
            }

            if (!float.TryParse(value.ValueText, out float parsed))
            {
                CancelEdit(sender, args);
                return;
            }

            value.Value = parsed;
        }

        // Set before CommitEdit() so that OnExecutedCommitEdit sees it when deciding whether to
        // copy the value.
        _isCommitEdit = true;
        CommitEdit();
    }

    /// <summary>
    /// Resets ValueText from the stored Value, which discards the typed text.
    /// </summary>
    public void CancelEdit(object sender, RoutedEventArgs args)
    {
        Log("CancelEdit!", false);
        if (args.OriginalSource is BaseNumericTextBox txtBox && txtBox.DataContext is FloatTableValue value)
        {
            value.ValueText = value.Value.ToString();
        }

        _isCommitEdit = false;
        CancelEdit();
    }

    /// <summary>
    /// With several cells selected, the whole selection and the cancel flag go to the table
    /// (entries may be null); otherwise only the current cell's value is passed, and cancel is
    /// dropped.
    /// </summary>
    private void NotifyDataTableOnEdit(bool cancel = false)
    {
        if (ItemsSource is DataView view
            && view.Table is PritatiaTable tb)
        {
            if (SelectedCells.Count() > 1)
            {
                tb.BeginEdit(
                    new List<FloatTableValue>(
                        SelectedCells.Select(v => GetCellValue(v))),
                    cancel);
            }
            else
            {
                tb.BeginEdit(GetCellValue(CurrentCell));
            }
        }
    }

    private DataGridCell MouseOverCell
    {
        get
        {
            UIElement d = Mouse.DirectlyOver as UIElement;
            DataGridCell dataGridCell = null;
            if (d != null)
            {
                dataGridCell = d.FindVisualParent<DataGridCell>();
            }

            return dataGridCell;
        }
    }

    protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
    {
        Log($"BeginningEdit: {e.Row.GetIndex()},{e.Column.DisplayIndex} selected:({SelectedCells.Count()}) edit+", false);
        base.OnBeginningEdit(e);
    }

    /// <summary>
    /// With several cells selected and a commit from CommitEdit, the committing cell's value is
    /// written to each selected cell inside a bulk edit; typing 5 with three cells selected sets
    /// all three to 5. The base handler runs afterwards.
    /// </summary>
    protected override void OnExecutedCommitEdit(ExecutedRoutedEventArgs e)
    {
        FloatTableValue cv = null;
        if (e.OriginalSource is DataGridCell cell)
        {
            cv = GetCellValue(new DataGridCellInfo(cell));
        }

        bool hasMulti = (cv != null) && SelectedCells.Count > 1;
        if (hasMulti && _isCommitEdit)
        {
            cv.Table.BeginBulkEdit();
        }

        Log("OnExecutedCommitEdit!", false);
        if (hasMulti && _isCommitEdit)
        {
            foreach (DataGridCellInfo info in SelectedCells)
            {
                FloatTableValue entry = GetCellValue(info);
                if (entry is not null)
                {
                    entry.Value = cv.Value;
                }
            }

            cv.Table.EndBulkEdit();
        }

        base.OnExecutedCommitEdit(e);
    }

    protected override void OnSelectedCellsChanged(SelectedCellsChangedEventArgs e)
    {
        Log($"OnSelectedCellsChanged: ({SelectedCells.Count()}) selected *", false);
        base.OnSelectedCellsChanged(e);
        NotifyDataTableOnEdit();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (!HandleKeyDown(e))
        {
            base.OnKeyDown(e);
        }
    }

    /// <summary>
    /// Returns true only for Tab, so base handling is skipped just for it. Numeric keys start an
    /// edit and still reach the base handler. Ctrl with an arrow key reaches it already marked
    /// handled.
    /// </summary>
    private bool HandleKeyDown(KeyEventArgs e)
    {
        bool isCtrlDown = (e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
        if (e.Key >= Key.D0 && e.Key <= Key.D9 ||
            e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 ||
            e.Key == Key.OemPeriod ||
            e.Key == Key.Subtract || e.Key == Key.OemMinus ||
            e.Key == Key.Decimal)
        {
            Log($"{e.Key} Down, ->Edit", false);
            // Passing the key event lets OnPreparingCellForEdit put the typed character into the
            // editor.
            BeginEdit(e);
        }
        else if (isCtrlDown && e.Key >= Key.Left && e.Key <= Key.Down)
        {
            Log($"CTRL_MOD {e.Key} Down", false);
            e.Handled = true;
            return false;
        }
        else if (e.Key == Key.Tab)
        {
            Log("TAB", false);
            return true;
        }

        return false;
    }

    /// <summary>
    /// With several cells selected, a click on the current cell starts an edit and is marked
    /// handled, so the grid's default click handling is skipped. Any other click goes to the base
    /// handler.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        if (SelectedCells.Count > 1 && this.HasCurrentItem())
        {
            Point pos = e.GetPosition(e.Source as IInputElement);
            HitTestResult result = VisualTreeHelper.HitTest(this, pos);
            if (result != null)
            {
                FrameworkElement fe = result.VisualHit as FrameworkElement;
                if (fe != null)
                {
                    DataGridCell cell = fe.FindVisualParent<DataGridCell>();
                    if (cell != null)
                    {
                        CurrentCell.GetLocation(out int x, out int y);
                        DataGridCell currentCell = this.GetCell(x, y);
                        if (currentCell != null && cell == currentCell)
                        {
                            Log($"OnPreviewMouseLeftButtonDown: Curr:{x},{y} @ {pos} == {cell} fr:{e.Source}, {SelectedCells.Count}", false);

                            e.Handled = true;
                            BeginEdit(e);
                            return;
                        }
                    }
                }
            }
        }

        base.OnPreviewMouseLeftButtonDown(e);
    }

    [CanBeNull]
    public DataTemplate ViewTemplate
    {
        get => (DataTemplate)GetValue(ViewTemplateProperty);
        set => SetValue(ViewTemplateProperty, value);
    }

    [CanBeNull]
    public DataTemplate EditTemplate
    {
        get => (DataTemplate)GetValue(EditTemplateProperty);
        set => SetValue(EditTemplateProperty, value);
    }

    public bool IsEditable
    {
        get => (bool)GetValue(IsEditableProperty);
        set => SetValue(IsEditableProperty, value);
    }

    /// <summary>
    /// Replaced only when the property name parses as an integer and both templates are set.
    /// Property "3" gets header 3, and the column cannot be reordered, resized or sorted.
    /// </summary>
    protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
    {
        base.OnAutoGeneratingColumn(e);

        var d1 = this.ViewTemplate;
        var d2 = this.EditTemplate;

        if (Int32.TryParse(e.PropertyName, out int colIndex) && d1 != null && d2 != null)
        {
            DataGridTemplateColumn col = new DataGridTemplateColumn
            {
                CellTemplate = d1,
                CellEditingTemplate = d2,
                Header = colIndex,
                HeaderTemplate = e.Column.HeaderTemplate,
                HeaderStringFormat = e.Column.HeaderStringFormat,
                SortMemberPath = e.PropertyName,
                CanUserReorder = false,
                CanUserResize = false,
                CanUserSort = false
            };

            e.Column = col;
        }
    }

    public DelegateCommand<RoutedEventArgs> OnEditLoadedCommand =>
        this._onEditLoadedCommand ?? (this._onEditLoadedCommand = new DelegateCommand<RoutedEventArgs>(this.OnEditLoaded));

    private void OnEditLoaded(RoutedEventArgs args)
    {
        if (args.Source is UIElement uiElement)
        {
            uiElement.Focus();
        }
    }

    /// <summary>
    /// For a digit key, offset is the first key of its range; otherwise offset is the key's own
    /// value and the result is false.
    /// </summary>
    private bool IsDigit(Key k, out int offset)
    {
        offset = (int)k;
        if (k >= Key.D0 && k <= Key.D9)
        {
            offset = (int)Key.D0;
            return true;
        }
        else if (k >= Key.NumPad0 && k <= Key.NumPad9)
        {
            offset = (int)Key.NumPad0;
            return true;
        }

        return false;
    }

    /// <summary>
    /// For any other key, c is '0' and the result is false.
    /// </summary>
    private bool IsOtherAllowedKey(Key k, out char c)
    {
        switch (k)
        {
            case Key.OemPeriod:
            case Key.Decimal:
            {
                c = '.';
                return true;
            }
            case Key.Subtract:
            case Key.OemMinus:
            {
                c = '-';
                return true;
            }
        }

        c = '0';
        return false;
    }

    /// <summary>
    /// A key that starts an edit replaces the editor text with its character and puts the caret
    /// after it; a cell showing 12.5 opens as "4" when 4 is typed. Other starts keep the text and
    /// select it all.
    /// </summary>
    protected override void OnPreparingCellForEdit(DataGridPreparingCellForEditEventArgs e)
    {
        Log($"CellPrepareEdit:{e.EditingEventArgs}-{e.Row.GetIndex()},{e.Column.DisplayIndex} ({SelectedCells.Count()}) edit+", false);
        TextBox textBox = GetEdittingElementInTree<TextBox>(e.EditingElement);
        if (textBox is not null)
        {
            if (e.EditingEventArgs is KeyEventArgs args)
            {
                if (IsDigit(args.Key, out var offset))
                {
                    textBox.Text = new string(_charKeyMap[(int)args.Key - offset], 1);
                    textBox.CaretIndex = 1;
                    textBox.Focus();
                }
                else if (IsOtherAllowedKey(args.Key, out char c))
                {
                    textBox.Text = new string(c, 1);
                    textBox.CaretIndex = 1;
                    textBox.Focus();
                }
            }
            else
            {
                textBox.Focus();
                textBox.SelectAll();
            }
        }
    }

    /// <summary>
    /// Starts from the popup's child when a Popup is found, else from the element itself; null if
    /// no T is found.
    /// </summary>
    private T GetEdittingElementInTree<T>(FrameworkElement control) where T : FrameworkElement
    {
        if (control is Visual v)
        {
            Visual root = v;
            var popup = v.GetVisualChild<Popup>();
            if (popup != null)
            {
                root = popup.Child;
            }

            return root.GetFirstVisual(vv => vv is T) as T;
        }

        return default(T);
    }
}
