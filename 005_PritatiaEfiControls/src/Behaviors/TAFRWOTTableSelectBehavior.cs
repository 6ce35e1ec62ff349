/*
 * Overrides two steps of the base table-select behavior for a two-dimensional table.
 * SelectEditCells replaces the current selection with every cell in the rows after RegionRow.
 * HighlightInterpolatedCells marks cells as highlighted in a block of rows that ends at RegionRow.
 * Both methods act only when Target's DataContext is a Pritatia2DTableBindable and otherwise do
 * nothing.
 */
#nullable enable

using System;
using System.Windows;
using Pritatia.Efi.Primitives.Tables;

namespace Pritatia.Efi.Controls.Behaviors;

public class TAFRWOTTableSelectBehavior : TAFRTableSelectBehavior
{
    protected override void SelectEditCells()
    {
        if (!this.AssociatedObject.IsEnabled)
            return;
        if (this.Target is null)
            return;
        Pritatia2DTableBindable dataGrid = this.Target.DataContext as Pritatia2DTableBindable;

        if (dataGrid != null)
        {
            int rowIndex = this.RegionRow;
            int totalRows = dataGrid.Values.Source.Rows.Count;
            int totalCols = dataGrid.Values.Source.Columns.Count;

            // Each cell's Selected flag is cleared before the list is emptied, so no cell stays
            // marked once it is no longer in the list.
            foreach (FloatTableValue cell in dataGrid.Values.Source.SelectedCells)
            {
                cell.Selected = false;
            }
            dataGrid.Values.Source.SelectedCells.Clear();

            // Example: RegionRow 2 in a 5-row table selects all columns of rows 3 and 4. If
            // RegionRow is the last row, the old selection is still cleared but nothing new is
            // selected.
            for (int i = rowIndex + 1; i < totalRows; i++)
            {
                for (int j = 0; j < totalCols; j++)
                {
                    dataGrid.Values.Source[i, j].Selected = true;
                    dataGrid.Values.Source.SelectedCells.Add(dataGrid.Values.Source[i, j]);
                }
            }
        }
    }

    protected override void HighlightInterpolatedCells()
    {
        // Unlike SelectEditCells, this method does not check IsEnabled.
        if (this.AssociatedObject is null || this.Target is null)
            return;

        Pritatia2DTableBindable dataGrid = this.Target.DataContext as Pritatia2DTableBindable;

        if (dataGrid != null)
        {
            int rowIndex = this.RegionRow;
            int totalCols = dataGrid.Values.Source.Columns.Count;

            // Covers up to CellsToSmooth rows ending at RegionRow inclusive, starting no earlier
            // than the first row: RegionRow 5 with CellsToSmooth 3 marks rows 3 to 5.
            for (int i = Math.Max(0, rowIndex - CellsToSmooth + 1); i <= rowIndex; i++)
            {
                for (int j = 0; j < totalCols; j++)
                {
                    // Highlights from earlier calls are not cleared here, so they accumulate.
                    dataGrid.Values.Source[i, j].IsHighlighted = true;
                }
            }
        }
    }
}
