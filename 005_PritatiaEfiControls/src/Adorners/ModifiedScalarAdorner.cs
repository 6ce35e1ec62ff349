/*
 * Draws a filled right triangle on the right edge of the adorned element to show the sign of
 * CompareValue. A negative value gives a blue triangle at the top, a positive value gives a green
 * one at the bottom, and zero draws nothing. The adorner's visibility follows the adorned
 * element's IsVisible through a binding. Changing CompareValue invalidates the visual, but
 * changing SizeAdjustment does not, so a new adjustment shows only after some other render.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Pritatia.Efi.Controls.Adorners;

public class ModifiedScalarAdorner : Adorner
{
    private int _compareValue;

    private double _sizeAdjustment = 0;

    private double _penThickness = 1.5;

    public ModifiedScalarAdorner(UIElement adornedElement) : base(adornedElement)
    {
        // This will hide the adorner when the adornedElement is hidden
        Binding bind = new Binding("IsVisible");
        bind.Source = adornedElement;
        bind.Converter = new BooleanToVisibilityConverter();
        // BooleanToVisibilityConverter maps false to Collapsed, so the adorner disappears together
        // with its element.
        this.SetBinding(VisibilityProperty, bind);
    }

    public int CompareValue
    {
        get => _compareValue;
        set
        {
            if (_compareValue != value)
            {
                _compareValue = value;
                InvalidateVisual(); // Trigger a re-render when the comparison value changes
            }
        }
    }
    public double SizeAdjustment
    {
        get => _sizeAdjustment;
        set
        {
            // There is no InvalidateVisual call here, unlike CompareValue.
            _sizeAdjustment = value;
        }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        if (_compareValue == 0)
            return;

        // A negative value means the triangle is placed at the top edge.
        bool upArrow = _compareValue < 0;
        Rect renderSize = new Rect(AdornedElement.RenderSize);

        double size = renderSize.Height / 2;

        // Define the triangle points
        Point point1 = new Point(upArrow ? renderSize.Width - size - _penThickness + SizeAdjustment : renderSize.Width - size - _penThickness + SizeAdjustment, upArrow ? _penThickness : renderSize.Height - _penThickness);
        LineSegment segment1 = new LineSegment(new Point(renderSize.Width - _penThickness, upArrow ? _penThickness : renderSize.Height - _penThickness), true);
        // A positive SizeAdjustment moves the left vertex right and the vertical leg's end toward
        // the nearer edge, which shrinks the triangle on both legs.
        LineSegment segment2 = new LineSegment(new Point(renderSize.Width - _penThickness, upArrow ? size - SizeAdjustment : size + SizeAdjustment), true);

        PathGeometry path = new PathGeometry
            (new[]
        {
            new PathFigure(point1, new[] { segment1, segment2 }, true)
        });

        // Create a brush and pen
        SolidColorBrush brush = new SolidColorBrush(upArrow ? Colors.Blue : Colors.Green);
        Pen pen = new Pen(brush, _penThickness);

        // Draw the geometry with the appropriate brush and pen
        drawingContext.DrawGeometry(brush, pen, path);
    }
}
