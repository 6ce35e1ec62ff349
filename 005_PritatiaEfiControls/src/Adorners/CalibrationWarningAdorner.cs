/*
 * Draws a filled red right triangle in the top-left corner of the adorned element, but only while
 * HasError is true. Setting HasError to a new value invalidates the visual, so OnRender runs again
 * and either draws the triangle or draws nothing. The triangle's legs are half the element's
 * height.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Pritatia.Efi.Controls.Adorners;

public class CalibrationWarningAdorner : Adorner
{
    private bool _hasError;
    private const double PenThickness = 1.5;

    public CalibrationWarningAdorner(UIElement adornedElement) : base(adornedElement)
    {
    }

    public bool HasError
    {
        get => _hasError;
        set
        {
            // Only a real change of state triggers a re-render, so setting the same value
            // repeatedly costs nothing.
            if (_hasError != value)
            {
                _hasError = value;
                InvalidateVisual(); // Trigger a re-render when the error state changes
            }
        }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        if (!_hasError)
            return;
        Rect renderSize = new Rect(AdornedElement.RenderSize);

        // Example: a height of 20 gives a size of 10, so the triangle's vertices are (1.5,1.5),
        // (10,1.5) and (1.5,10). Insetting by the pen thickness keeps the stroke inside the
        // element's bounds.
        double size = renderSize.Height / 2;

        // Create points for the triangle
        Point topLeft = new Point(PenThickness, PenThickness);
        LineSegment rightSegment = new LineSegment(new Point(size, PenThickness), true);
        LineSegment bottomSegment = new LineSegment(new Point(PenThickness, size), true);

        PathGeometry pathGeometry = new PathGeometry(new[] {new PathFigure(topLeft, new[] {rightSegment, bottomSegment}, true)});

        // Create a brush and pen
        SolidColorBrush brush = new SolidColorBrush(Colors.Red);
        Pen pen = new Pen(brush, PenThickness);

        // Draw the geometry with the appropriate brush and pen
        drawingContext.DrawGeometry(brush, pen, pathGeometry);
    }
}
