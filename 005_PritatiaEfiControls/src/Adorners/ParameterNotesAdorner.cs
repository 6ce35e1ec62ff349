/*
 * Draws a filled yellow right triangle in the bottom-left corner of the adorned element on every
 * render. It has no state of its own. Its legs are half the element's height.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Pritatia.Efi.Controls.Adorners;

public class ParameterNotesAdorner : Adorner
{
    private const double PenThickness = 1.5;

    public ParameterNotesAdorner(UIElement adornedElement) : base(adornedElement)
    {
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        Rect renderSize = new Rect(AdornedElement.RenderSize);
        
        // Example: a height of 20 gives a size of 10 and vertices (1.5,18.5), (1.5,8.5) and
        // (10,18.5).
        double size = renderSize.Height / 2;

        // Create points for the triangle
        Point bottomLeft = new Point(PenThickness, renderSize.Height - PenThickness);
        LineSegment topLeftSegment = new LineSegment(new Point(PenThickness, size - PenThickness), true);
        LineSegment bottomRightSegment = new LineSegment(new Point(size, renderSize.Height - PenThickness), true);

        PathGeometry pathGeometry = new PathGeometry(new[] { new PathFigure(bottomLeft, new[] { topLeftSegment, bottomRightSegment }, true) });

        // Create a brush and pen
        SolidColorBrush brush = new SolidColorBrush(Colors.Yellow);
        Pen pen = new Pen(brush, PenThickness);

        // Draw the geometry with the appropriate brush and pen
        drawingContext.DrawGeometry(brush, pen, pathGeometry);
    }
}
