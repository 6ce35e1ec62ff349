/*
 * A DataGridCell whose layout overrides defer to the base class, and which can find and cache the
 * DataGrid that hosts it.
 */
using System.Windows;
using System.Windows.Controls;
using Pritatia.Efi.Primitives.Extensions;
using Standard;

namespace Pritatia.Efi.Controls.Tables;

public class StaticSizedDataGridCell : DataGridCell
{
    private DataGrid _parentDataGrid;

    #region Overridden Methods

    protected override void ParentLayoutInvalidated(UIElement child)
    {
        base.ParentLayoutInvalidated(child);
    }

    protected override Size MeasureOverride(Size constraint)
    {
        return base.MeasureOverride(constraint);
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        return base.ArrangeOverride(arrangeSize);
    }
    #endregion

    #region Private Properties
    /// <summary>
    /// Cached once found. The presenter is the templated parent of this cell's templated parent.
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

    /// <summary>
    /// Null when the templated parent is not a FrameworkElement or its own templated parent is not
    /// an ItemsControl.
    /// </summary>
    private ItemsControl ParentPresenter => !(this.TemplatedParent is FrameworkElement templatedParent) ? null : templatedParent.TemplatedParent as ItemsControl;
    #endregion
}
