/*
 * Selects a block of cells in the table shown by a Pritatia2DTableEditor when a ScalarEditControl
 * gets keyboard focus. The same focus event then marks the smoothing band that borders that block.
 * The base class calls two virtual hooks in order, and the idle and cruise subclasses fill them
 * in. Idle works on the block left of RegionColumn, and cruise on the block right of it. Changing
 * RegionRow, RegionColumn or CellsToSmooth re-runs only the highlight hook. This code only ever
 * sets IsHighlighted to true.
 */
using Pritatia.Efi.Controls.Parameters.Scalar;
using Pritatia.Efi.Controls.Tables;
using Pritatia.Efi.Primitives.Tables;
using Microsoft.Xaml.Behaviors;
using System.Windows;

namespace Pritatia.Efi.Controls.Behaviors
{
    /// <summary>
    /// Links a ScalarEditControl to a Pritatia2DTableEditor. On keyboard focus a subclass selects
    /// its region of the table, then highlights the smoothing band around it. By default the region
    /// is bounded by row 12 and column 4.
    /// </summary>
    public class TAFRTableSelectBehavior : Behavior<ScalarEditControl>
    {
        /// <summary>
        /// The subclasses act only when this editor's DataContext is a Pritatia2DTableBindable.
        /// Otherwise both hooks return without changes.
        /// </summary>
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register(
            "Target", typeof(Pritatia2DTableEditor), typeof(TAFRTableSelectBehavior), new PropertyMetadata(null));
        /// <summary>
        /// RegionRow is the exclusive row bound of the selection and the first row of the
        /// horizontal smoothing band.
        /// </summary>
        public static readonly DependencyProperty RegionRowProperty = DependencyProperty.Register(
            "RegionRow", typeof(int), typeof(TAFRTableSelectBehavior), new PropertyMetadata(IDLE_CRUISE_WOT_ROW, OnInterpChanged));
        public static readonly DependencyProperty RegionColumnProperty = DependencyProperty.Register(
            "RegionColumn", typeof(int), typeof(TAFRTableSelectBehavior), new PropertyMetadata(IDLE_CRUISE_COL, OnInterpChanged));
        /// <summary>
        /// CellsToSmooth is the band width in cells, default 1. The subclasses index the table
        /// without checking bounds, so the table must have at least RegionRow + CellsToSmooth rows.
        /// </summary>
        public static readonly DependencyProperty CellsToSmoothProperty = DependencyProperty.Register(
            "CellsToSmooth", typeof(int), typeof(TAFRTableSelectBehavior), new PropertyMetadata(1, OnInterpChanged));

        public const int IDLE_CRUISE_COL = 4;
        public const int IDLE_CRUISE_WOT_ROW = 12;

        protected override void OnAttached()
        {
            base.OnAttached();
            // Keyboard focus is the only trigger subscribed here.
            AssociatedObject.GotKeyboardFocus += AssociatedObject_GotKeyboardFocus;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject != null)
                AssociatedObject.GotKeyboardFocus -= AssociatedObject_GotKeyboardFocus;            
        }

        /// <summary>
        /// Selection runs before highlighting, so each focus event gives a fresh selection and then
        /// its band.
        /// </summary>
        void AssociatedObject_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            SelectEditCells();
            HighlightInterpolatedCells();
        }

        void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectEditCells();
            HighlightInterpolatedCells();
        }

        /// <summary>
        /// Select cells in the table
        /// </summary>
        protected virtual void SelectEditCells()
        {

        }

        /// <summary>
        /// Highlight cells that "smmooth" cells should interpolate
        /// </summary>
        protected virtual void HighlightInterpolatedCells()
        {

        }

        public Pritatia2DTableEditor Target
        {
            get
            {
                return (Pritatia2DTableEditor)GetValue(TargetProperty);
            }

            set
            {
                SetValue(TargetProperty, value);
            }
        }

        public int RegionRow
        {
            get
            {
                return (int)GetValue(RegionRowProperty);
            }
            set
            {
                SetValue(RegionRowProperty, value);
            }
        }

        public int RegionColumn
        {
            get
            {
                return (int)GetValue(RegionColumnProperty);
            }
            set
            {
                SetValue(RegionColumnProperty, value);
            }
        }

        public int CellsToSmooth
        {
            get { return (int)GetValue(CellsToSmoothProperty); }
            set { SetValue(CellsToSmoothProperty, value); }
        }

        /// <summary>
        /// This can fire before attachment, for example while XAML sets the values. That is why the
        /// subclass highlight hooks check for a null AssociatedObject.
        /// </summary>
        private static void OnInterpChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var b = d as TAFRTableSelectBehavior;
            if (b != null)
                b.HighlightInterpolatedCells();
        }
    }

    public class TAFRIdleTableSelectBehavior : TAFRTableSelectBehavior
    {
        protected override void SelectEditCells()
        {
            // A disabled editor leaves the current selection as it is.
            if (!AssociatedObject.IsEnabled)
                return;

            if (Target == null) return;
            var table = Target.DataContext as Pritatia2DTableBindable;

            if (table != null)
            {
                int row = RegionRow;
                int col = RegionColumn;

                // The Selected flags are cleared before the list is emptied, so earlier cells stop
                // showing as selected.
                foreach (var value in table.Values.Source.SelectedCells)
                    value.Selected = false;

                table.Values.Source.SelectedCells.Clear();

                // With the defaults 12 and 4, this selects rows 0–11 and columns 0–3, which is 48
                // cells.
                for (int r = 0; r < row; r++)
                    for (int c = 0; c < col; c++)
                    {
                        table.Values.Source[r, c].Selected = true;
                        table.Values.Source.SelectedCells.Add(table.Values.Source[r, c]);
                    }
            }
        }

        protected override void HighlightInterpolatedCells()
        {
            if (AssociatedObject == null || Target == null) return;
            var table = Target.DataContext as Pritatia2DTableBindable;

            if (table != null)
            {
                int interpRow = RegionRow;
                int interpCol = RegionColumn;

                // With row 12, column 4 and CellsToSmooth 1, this band is row 12, columns 0–4. The
                // next band is column 4, rows 0–12. Cell (12,4) falls in both, and column 4 is
                // highlighted but never selected.
                for (int r = interpRow; r < interpRow + CellsToSmooth; r++)
                    for (int c = 0; c < interpCol + 1; c++)
                        table.Values.Source[r, c].IsHighlighted = true;

                for (int r = 0; r <= interpRow; r++)
                    for (int c = interpCol; c < interpCol + CellsToSmooth; c++)
                        table.Values.Source[r, c].IsHighlighted = true;
            }
        }
    }

    public class TAFRCruiseTableSelectBehavior : TAFRTableSelectBehavior
    {
        protected override void SelectEditCells()
        {
            if (!AssociatedObject.IsEnabled)
                return;

            if (Target == null) return;
            var table = Target.DataContext as Pritatia2DTableBindable;

            if (table != null)
            {
                int row = RegionRow;
                int col = RegionColumn;
                // The column count comes from the underlying DataTable, so Source.Source must be
                // one. A larger RegionColumn leaves fewer columns to select.
                var numberOfColumns = (table.Values.Source.Source as System.Data.DataTable).Columns.Count;

                // Earlier selection flags are cleared the same way as in the idle subclass.
                foreach (var value in table.Values.Source.SelectedCells)
                    value.Selected = false;

                table.Values.Source.SelectedCells.Clear();

                // For a 16-column table with the defaults, this selects rows 0–11 and columns
                // 5–15, which is 132 cells. Column RegionColumn itself is left out.
                for (int r = 0; r < row; r++)
                    for (int c = col + 1; c < numberOfColumns; c++)
                    {
                        table.Values.Source[r, c].Selected = true;
                        table.Values.Source.SelectedCells.Add(table.Values.Source[r, c]);
                    }
            }
        }

        protected override void HighlightInterpolatedCells()
        {
            if (AssociatedObject == null || Target == null) return;
            var table = Target.DataContext as Pritatia2DTableBindable;

            if (table != null)
            {
                int interpRow = RegionRow;
                int interpCol = RegionColumn;
                var numberOfColumns = (table.Values.Source.Source as System.Data.DataTable).Columns.Count;

                // The horizontal band runs rightward from RegionColumn to the last column, over
                // CellsToSmooth rows starting at RegionRow.
                for (int r = interpRow; r < interpRow + CellsToSmooth; r++)
                    for (int c = interpCol; c < numberOfColumns; c++)
                        table.Values.Source[r, c].IsHighlighted = true;

                // The vertical band extends leftward from RegionColumn. With CellsToSmooth 2 and
                // column 4, it covers columns 3–4 for rows 0 to RegionRow inclusive. This requires
                // CellsToSmooth to be at most RegionColumn + 1.
                for (int r = 0; r <= interpRow; r++)
                    for (int c = interpCol - CellsToSmooth + 1; c <= interpCol; c++)
                        table.Values.Source[r, c].IsHighlighted = true;
            }
        }
    }
}
