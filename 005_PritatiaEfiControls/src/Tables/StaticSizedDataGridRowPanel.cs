/*
 * Lays data grid rows out top to bottom, each row as tall as its own desired height. The measure
 * pass sums the row heights, and the arrange pass stacks the rows by the same heights. Both passes
 * reuse a row's cached size or placement unless it is invalid or fails a height check. A lazily
 * cached lookup walks the templated-parent chain to find the owning grid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pritatia.Efi.Primitives.Extensions;
using Standard;

namespace Pritatia.Efi.Controls.Tables
{
    public class StaticSizedDataGridRowPanel : StackPanel
    {
        #region Protected Methods
        protected override void ParentLayoutInvalidated(UIElement child)
        {
            base.ParentLayoutInvalidated(child);
        }

        /// <summary>
        /// Every row is measured against the panel's full constraint, not an unbounded height. The
        /// reported width is that of the last non-null row.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            Size result = new Size();
            UIElementCollection children = InternalChildren;
            Size childConstraint = constraint;

            for (int index = 0, count = children.Count; index < count; index++)
            {
                UIElement child = children[index];
                if (child != null)
                {
#warning HACK: Due to an undiagnosed issue, on occasion rows do not properly receive a desired height
                    // A row with a valid measure and a non-zero height keeps its cached
                    // DesiredSize, so it is not measured again.
                    if (!child.IsMeasureValid || child.DesiredSize.Height == 0)
                    {
                        child.Measure(childConstraint);
                    }

                    Size childSize = child.DesiredSize;
                    
                    result.Width = childSize.Width;
                    result.Height += childSize.Height;
                }
            }
            return result;
        }

        /// <summary>
        /// Rows whose arrangement is still valid are skipped, but every non-null row still advances
        /// the running offset, so later rows keep their places.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UIElementCollection children = InternalChildren;
            Rect childLocation = new Rect(arrangeSize);
            double heightAdjustment = 0;

            for (int index = 0, count = children.Count; index < count; index++)
            {
                UIElement child = children[index];
                if (child != null)
                {
                    bool shouldArrange = !child.IsArrangeValid;
#warning HACK: Due to an undiagnosed issue, if the datagrid's RowHeight is changed, children can get an incorrect desired height 
                    if (!shouldArrange)
                    {
                        // A valid row is arranged again only when the panel is shorter than that
                        // row's desired height.
                        shouldArrange = DoubleUtilities.LessThan(arrangeSize.Height, child.DesiredSize.Height);
                    }

                    // Y grows by the previous row's height. For example, rows of 20 and 30 are
                    // placed at Y 0 and Y 20, and a third row at Y 50.
                    childLocation.Y += heightAdjustment;
                    heightAdjustment = child.DesiredSize.Height;
                    childLocation.Height = heightAdjustment;
                    // A row is never narrower than the panel, but it may be wider if it asks for
                    // more.
                    childLocation.Width = Math.Max(arrangeSize.Width, child.DesiredSize.Width);

                    if (shouldArrange)
                    {
                        child.Arrange(childLocation);
                    }
                }
            }

            // The panel keeps exactly the size it was given, whatever the total height of its
            // rows.
            return arrangeSize;
        }
        #endregion Protected Methods

        #region Private Members
        private DataGrid _parentDataGrid;
        #endregion Private Members

        #region Private Properties
        private DataGrid ParentDataGrid
        {
            get
            {
                // Only a found grid is cached, so while none is found the lookup is repeated on
                // each read.
                if (_parentDataGrid == null)
                {
                    ItemsControl itemsPresenter = ParentPresenter;

                    if (itemsPresenter is DataGrid)
                    {
                        _parentDataGrid = (DataGrid)itemsPresenter;
                    }
                    else if (itemsPresenter.FindParent<System.Windows.Controls.DataGrid>() != null)
                    {
                        _parentDataGrid = itemsPresenter.FindParent<System.Windows.Controls.DataGrid>();
                    }
                }

                return _parentDataGrid;
            }
        }

        private ItemsControl ParentPresenter
        {
            get
            {
                // Steps up two templated parents and yields null if either one is missing or is
                // not of the expected type.
                return (TemplatedParent as FrameworkElement)?.TemplatedParent as ItemsControl;
            }
        }
        #endregion Private Properties
    }
}
