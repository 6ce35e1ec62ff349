/*
 * Extension methods for a WPF DataGrid that select or deselect cells by row and column index, find
 * the row being edited, and resolve row and cell containers. Index-based calls go through
 * GetCellInfo, which asks GetCell and GetRow for a realised container and otherwise builds the
 * cell info from the item and column. Selection changes all go through grid.SelectedCells, guarded
 * by Contains, so repeat calls leave the selection as it is. GetLocation maps a cell back to
 * indices and expects every item to be a DataRowView over a DataTable row.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives; 

namespace Pritatia.Efi.Primitives.Extensions
{
    public static class DataGridExtensions
    {
        /// <summary>
        /// Negative columns are ignored; no upper bound is checked, so for a row without a
        /// container an out-of-range column reaches grid.Columns[column] and throws there.
        /// </summary>
        public static void SelectColumn(this DataGrid grid, int column)
        {
            if (column < 0)
            {
                return;
            }

            // Cells are resolved through row containers; rows not realised even after layout
            // are resolved from the item and column instead.
            for (int row = 0; row < grid.Items.Count; row++)
            {
                DataGridCellInfo cell = GetCellInfo(grid, row, column);
                // Only cells not already selected are added, so calling this twice selects nothing
                // new.
                if (!grid.SelectedCells.Contains(cell))
                {
                    grid.SelectedCells.Add(cell);
                }
            }
        }

        public static void DeselectColumn(this DataGrid grid, int column)
        {
            if (column < 0)
            {
                return;
            }

            for (int row = 0; row < grid.Items.Count; row++)
            {
                DataGridCellInfo cell = GetCellInfo(grid, row, column);
                // Cells that are not selected are skipped, so deselecting an unselected column
                // changes nothing.
                if (grid.SelectedCells.Contains(cell))
                {
                    grid.SelectedCells.Remove(cell);
                }
            }
        }

        public static void SelectRow(this DataGrid grid, int row)
        {
            if (row < 0)
            {
                return;
            }

            // The column index is used both as the cell container index inside the row's presenter
            // and as the grid.Columns index in the fallback.
            for (int column = 0; column < grid.Columns.Count; column++)
            {
                DataGridCellInfo cell = GetCellInfo(grid, row, column);
                if (!grid.SelectedCells.Contains(cell))
                {
                    grid.SelectedCells.Add(cell);
                }
            }
        }

        public static bool IsEditing(this DataGrid dataGrid)
        {
            // True when any realised row is in edit mode; rows without a generated container are
            // never counted.
            return dataGrid.GetEditingRow() != null;
        }

        public static TContainer GetContainerFromIndex<TContainer>(this ItemsControl itemsControl, int index) where TContainer : DependencyObject
        {
            // ContainerFromIndex gives null for ungenerated rows, which passes through the cast as
            // null; a container of another type makes the cast throw.
            return (TContainer)itemsControl.ItemContainerGenerator.ContainerFromIndex(index);
        }

        /// <summary>
        /// Tries the selected row first, then scans the rest, skipping the selected index. Example:
        /// SelectedIndex 3 not editing and row 5 editing gives the scan order 0, 1, 2, 4, 5,
        /// returning row 5. No layout pass is forced, so only currently realised rows are found.
        /// </summary>
        public static DataGridRow GetEditingRow(this DataGrid dataGrid)
        {
            // Pull up the currently selected row first.
            var selectedRowIndex = dataGrid.SelectedIndex;
            if (selectedRowIndex >= 0)
            {
                var row = dataGrid.GetContainerFromIndex<DataGridRow>(selectedRowIndex);
                if (row != null && row.IsEditing)
                {
                    return row;
                }
            }
            // If the currently selected row isn't open, find the one that is


            for (var i = 0; i < dataGrid.Items.Count; i++)
            {
                if (i == selectedRowIndex) continue;
                var row = dataGrid.GetContainerFromIndex<DataGridRow>(i);
                if (row != null && row.IsEditing)
                {
                    return row;
                }
            }

            return null;
        }

        public static bool HasCurrentItem(this DataGrid dg)
        {
            // Becomes false after DeselectAll, because a default DataGridCellInfo is not valid.
            return dg.CurrentCell.IsValid;
        }

        public static void DeselectRow(this DataGrid grid, int row)
        {
            if (row < 0)
            {
                return;
            }

            for (int column = 0; column < grid.Columns.Count; column++)
            {
                DataGridCellInfo cell = GetCellInfo(grid, row, column);
                if (grid.SelectedCells.Contains(cell))
                {
                    grid.SelectedCells.Remove(cell);
                }
            }
        }

        /// <summary>
        /// Sets the <see cref="DataGrid.CurrentCell"/> to a default <see cref="DataGridCellInfo"/>, then clears the <see cref="DataGrid.SelectedCells"/> collection.
        /// </summary>
        /// <param name="grid"></param>
        public static void DeselectAll(this DataGrid grid)
        {
            grid.CurrentCell = default(DataGridCellInfo);
            grid.SelectedCells.Clear();
        }


        /// <summary>
        /// Focus a specific DataGridCell.
        /// </summary>
        public static void FocusCell(this DataGrid grid, int row, int column)
        {
            if (row < 0 || column < 0)
            {
                return;
            }

            DataGridCell cell = grid.GetCell(row, column);
            cell.Focus();
        }

        public static DataGridRow GetRow(this DataGrid grid, int index)
        {
            // ContainerFromIndex returns null for a virtualised row; one layout pass is forced
            // before retrying, and the result can still be null, which GetCell passes on as a null
            // cell.
            var row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                // May be virtualized, update the layout and try again.
                grid.UpdateLayout();
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        public static DataGridCell GetCell(this DataGrid grid, int row, int column)
        {
            DataGridRow rowContainer = grid.GetRow(row);

            return grid.GetCell(rowContainer, column);
        }

        public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int column)
        {
            // A null row gives a null cell; GetCellInfo then falls back to building the info from
            // the item and column.
            if (row != null)
            {
                DataGridCellsPresenter presenter = grid.GetRowCellPresenter(row);

                // The presenter generates one DataGridCell per column, so the column index picks
                // the cell container.
                return (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
            }

            return null;
        }

        public static DataGridCellInfo GetCellInfo(this DataGrid grid, int row, int column)
        {
            DataGridCell cell = grid.GetCell(row, column);
            // A row index outside grid.Items throws in the fallback branch.
            return cell != null
                ? new DataGridCellInfo(cell)
                : new DataGridCellInfo(grid.Items[row], grid.Columns[column]);
        }

        public static bool IsInRow(this DataGridCellInfo cell, int row)
        {
            int cellRow, cellColumn;
            cell.GetLocation(out cellRow, out cellColumn);

            // The row compared is the position in the DataTable from GetLocation, and a cell
            // without a column gives -1, which matches only row -1.
            return cellRow == row;
        }

        public static bool IsInColumn(this DataGridCellInfo cell, int column)
        {
            int cellRow, cellColumn;
            cell.GetLocation(out cellRow, out cellColumn);

            return cellColumn == column;
        }

        /// <summary>
        /// Column is DisplayIndex, the shown order, while row is the position in the underlying
        /// DataTable.Rows, found by reference. Example: a cell whose view wraps table row 7 reports
        /// row 7 even when sorting shows it first.
        /// </summary>
        public static void GetLocation(this DataGridCellInfo cell, out int row, out int column)
        {
            if (cell.Column == null)
            {
                row = column = -1;
            }
            else
            {
                column = cell.Column.DisplayIndex;

                // An item that is not a DataRowView makes this cast throw.
                var cellView = (DataRowView)cell.Item;
                DataRow cellRow = cellView.Row;
                DataTable cellTable = cellRow.Table;

                // get the target rows index
                row = -1;

                // Row stays -1 when no entry of Rows is the same object as the cell's row.
                for (int i = 0; i < cellTable.Rows.Count; ++i)
                {
                    if (object.ReferenceEquals(cellTable.Rows[i], cellRow))
                    {
                        row = i;
                        break;
                    }
                }
            }
        }

        private static DataGridCellsPresenter GetRowCellPresenter(this DataGrid grid, int row)
        {
            return grid.GetRowCellPresenter(grid.GetRow(row));
        }

        private static DataGridCellsPresenter GetRowCellPresenter(this DataGrid grid, DataGridRow row)
        {
            // Takes the DataGridCellsPresenter that VisualExtensions finds in the row's visual
            // tree; that presenter holds the row's cell containers.
            return VisualExtensions.GetVisualChild<DataGridCellsPresenter>(row);
        }

        public static void SelectSingleCell(this DataGrid grid, int row, int column)
        {
            // Selects one cell and leaves any other selected cells in place.
            DataGridCellInfo cell = GetCellInfo(grid, row, column);

            if (!grid.SelectedCells.Contains(cell))
            {
                grid.SelectedCells.Add(cell);
            }
        }

        public static void DeselectSingleCell(this DataGrid grid, int row, int column)
        {
            DataGridCellInfo cell = GetCellInfo(grid, row, column);

            if (grid.SelectedCells.Contains(cell))
            {
                grid.SelectedCells.Remove(cell);
            }
        }
    }
}
