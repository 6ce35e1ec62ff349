/*
 * A horizontal panel that places cells side by side, each at its desired width, and skips
 * re-measuring or re-arranging children whose layout is still valid. Measure sums the widths.
 * Arrange places children left to right, and once one child is re-arranged, every later child is
 * too, so positions stay consistent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Pritatia.Efi.Primitives.Extensions;
using Standard;

namespace Pritatia.Efi.Controls.Tables;

public class StaticSizedDataGridCellPanel : StackPanel
{
    private DataGrid _parentDataGrid;

    public StaticSizedDataGridCellPanel()
    {
        base.Orientation = Orientation.Horizontal;
    }

    #region Overridden Methods

    protected override void ParentLayoutInvalidated(UIElement child)
    {
        base.ParentLayoutInvalidated(child);
    }

    /// <summary>
    /// Only children with invalid measure or zero desired width are measured again. Width is the
    /// sum of desired widths, height that of the last child; heights 20 then 18 with widths 40 and
    /// 60 give 100 by 18.
    /// </summary>
    protected override Size MeasureOverride(
        Size constraint)
    {
        var desiredSize = new Size();

        var children = InternalChildren;
        var availSize = constraint;
        int i = 0, count = children.Count;
        for (; i < count; i++)
        {
            UIElement uiElement = children[i];
            if (uiElement != null)
            {
                if (!uiElement.IsMeasureValid || uiElement.DesiredSize.Width == 0)
                {
                    uiElement.Measure(availSize);
                }

                Size childSize = uiElement.DesiredSize;
                desiredSize.Width += childSize.Width;
                desiredSize.Height = childSize.Height;
            }
        }

        return (desiredSize);
    }

    protected override Size ArrangeOverride(
        Size arrangeSize)
    {
        UIElementCollection children = InternalChildren;
        var finalRect = new Rect(arrangeSize);

        double accumulatedWidth = 0.0;
        bool arrangeFollowing = false;

        for (int i = 0, count = children.Count; i < count; i++)
        {
            UIElement child = children[i];
            if (child != null)
            {
                // Re-arranges a child when its arrange is invalid, it has zero width, it is
                // wider than the panel, or an earlier child was re-arranged.
                bool needArrange = (arrangeFollowing || !child.IsArrangeValid || child.DesiredSize.Width == 0);

                if (!needArrange)
                {
                    needArrange = DoubleUtilities.GreaterThan(child.DesiredSize.Width, arrangeSize.Width);
                }

                // X advances by the previous child's width: widths 40 and 60 put the second child
                // at X 40, width 60. The rectangle advances even for skipped children.
                finalRect.X += accumulatedWidth;
                accumulatedWidth = child.DesiredSize.Width;
                finalRect.Width = accumulatedWidth;
                finalRect.Height = Math.Max(arrangeSize.Height, child.DesiredSize.Height);

                if (needArrange)
                {
                    // Every later child is arranged too, since its X may have moved.
                    arrangeFollowing = true;
                    child.Arrange(finalRect);
                }
            }
        }

        // The full arrange size is reported whatever the children's total width.
        return (arrangeSize);
    }
    #endregion

    #region Private Properties

    /// <summary>
    /// Same lookup as in StaticSizedDataGridCell, cached once found.
    /// </summary>
    private DataGrid ParentDataGrid
    {
        get
        {
            if (_parentDataGrid == null)
            {
                ItemsControl parentPresenter = ParentPresenter;

                if (parentPresenter is DataGrid)
                {
                    _parentDataGrid = (DataGrid)parentPresenter;
                }
                else
                {
                    if (parentPresenter.FindParent<DataGrid>() != null)
                    {
                        _parentDataGrid = (DataGrid)parentPresenter;
                    }
                }

            }
            return _parentDataGrid;
        }
    }

    private ItemsControl ParentPresenter => !(base.TemplatedParent is FrameworkElement templatedParent) ? null : templatedParent.TemplatedParent as ItemsControl;

    #endregion
}
