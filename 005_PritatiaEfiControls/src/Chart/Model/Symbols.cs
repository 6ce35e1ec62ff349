/*
 * Holds the look of a chart point marker (size, shape kind, border brush and thickness, fill
 * brush) and draws it as a WPF shape on a Canvas. A new instance defaults to an 8-unit black star
 * with a 1-unit border, and the copy constructor copies each setting. AddSymbol and the
 * three-argument DrawMarker both pass the settings to the long static DrawMarker. That method
 * builds the shape's geometry inside a SymbolSize square, centres the square on the given screen
 * point, adds the shape to the canvas and returns it. Callers may pass an existing Ellipse or
 * Polygon to be reused instead of a new one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Pritatia.Efi.Controls.Chart;


namespace Pritatia.Efi.Controls.Chart.Model {
    public class Symbols {
        private double symbolSize;
        SymbolTypeEnum symbolType;
        Brush borderColor;
        double borderThickness;
        Brush fillColor;

        public Symbols() {
            symbolSize = 8;
            symbolType = SymbolTypeEnum.Star;
            borderColor = Brushes.Black;
            borderThickness = 1;
            fillColor = Brushes.Black;
        }

        /// <summary>
        /// The brushes are copied as references, so changing a mutable brush through one instance
        /// also changes how the other draws. Sizes and the shape kind are plain values.
        /// </summary>
        public Symbols(Symbols sym) {
            symbolSize = sym.SymbolSize;
            symbolType = sym.SymbolType;
            borderColor = sym.BorderColor;
            borderThickness = sym.BorderThickness;
            fillColor = sym.FillColor;
        }
        public double SymbolSize {
            get { return symbolSize; }
            set { symbolSize = value; }
        }
        public SymbolTypeEnum SymbolType {
            get { return symbolType; }
            set { symbolType = value; }
        }
        public double BorderThickness {
            get { return borderThickness; }
            set { borderThickness = value; }
        }
        public Brush BorderColor {
            get { return borderColor; }
            set { borderColor = value; }
        }
        public Brush FillColor {
            get { return fillColor; }
            set { fillColor = value; }
        }

        /// <summary>
        /// Passes the given ellipse and polygon through so a caller redrawing markers can reuse
        /// them. Either may be null, in which case DrawMarker creates a new one.
        /// </summary>
        public System.Windows.Shapes.Shape AddSymbol(Canvas chartCanvas, System.Windows.Point pt, System.Windows.Shapes.Ellipse ellipse, System.Windows.Shapes.Polygon plg) {
            return DrawMarker(chartCanvas, SymbolSize, SymbolType, BorderColor, BorderThickness, FillColor, pt, ellipse, plg);
        }

        /// <summary>
        ///  แต่งจุดสำหรับเป็น Symbol
        /// </summary>
        public static System.Windows.Shapes.Shape DrawMarker(Canvas chartCanvas, Symbols symbol, System.Windows.Point pt) {
            return DrawMarker(chartCanvas, symbol.symbolSize, symbol.SymbolType, symbol.BorderColor, symbol.BorderThickness, symbol.FillColor, pt, null, null);


        }

        /// <summary>
        /// แต่งจุดสำหรับเป็น Symbol
        /// </summary>
        public static System.Windows.Shapes.Shape DrawMarker(Canvas chartCanvas, double SymbolSize, SymbolTypeEnum SymbolType, Brush BorderColor, double BorderThickness, Brush FillColor, System.Windows.Point _screenPoint, System.Windows.Shapes.Ellipse ellipse = null, System.Windows.Shapes.Polygon plg = null)
        {
            // Half the marker size. Subtracting it from the point in Canvas.SetLeft and SetTop
            // centres the square on the point: for SymbolSize 8 at (100, 50), margin is 4 and the
            // square spans 96 to 104 across and 46 to 54 down.
            double margin = 0.5 * SymbolSize;


            if (plg == null) {
                plg = new Polygon();
            }
            // Cleared every time because a reused polygon still holds the vertices of its last
            // shape, and each case below appends to the list rather than replacing it.
            plg.Points.Clear();
            if (ellipse == null) {
                ellipse = new Ellipse();
            }

            // Polygon kinds use plg and the round kinds use ellipse, while the shape not picked is
            // left untouched and not added to the canvas. A kind not handled here falls to the end
            // and returns the ellipse without adding it anywhere.
            switch (SymbolType) {
                case SymbolTypeEnum.Square:

                    // ZIndex 5 keeps markers above canvas children left at the default of 0, such
                    // as lines drawn between points, whatever order they were added in.
                    Panel.SetZIndex(plg, 5);
                    plg.Fill = FillColor;
                    plg.Stroke = BorderColor;
                    plg.StrokeThickness = BorderThickness;
                    plg.FillRule = FillRule.Nonzero;
                    // Vertices are in the shape's own space, from 0 to SymbolSize on both axes.
                    // The Canvas offsets below move that box into place.
                    plg.Points.Add(new System.Windows.Point(0, 0));
                    plg.Points.Add(new System.Windows.Point(SymbolSize, 0));
                    plg.Points.Add(new System.Windows.Point(SymbolSize, SymbolSize));
                    plg.Points.Add(new System.Windows.Point(0, SymbolSize));
                    Canvas.SetLeft(plg, _screenPoint.X - margin);
                    Canvas.SetTop(plg, _screenPoint.Y - margin);
                    // Children.Add fails if the shape already has a parent panel, so a reused
                    // shape must be removed from its canvas before it is passed in again.
                    chartCanvas.Children.Add(plg);
                    return plg;

                case SymbolTypeEnum.Circle:
                    Panel.SetZIndex(ellipse, 5);

                    ellipse.Stroke = BorderColor;
                    ellipse.StrokeThickness = BorderThickness;
                    ellipse.Fill = FillColor;
                    ellipse.Width = SymbolSize;
                    ellipse.Height = SymbolSize;

                    Canvas.SetLeft(ellipse, _screenPoint.X - margin);
                    Canvas.SetTop(ellipse, _screenPoint.Y - margin);
                    chartCanvas.Children.Add(ellipse);
                    return ellipse;
                // Sets only fill and size, leaving Stroke and StrokeThickness as they are on the
                // ellipse. A new ellipse gets no border, while a reused one keeps its earlier
                // border.
                case SymbolTypeEnum.Dot:
                    Panel.SetZIndex(ellipse, 5);
                    ellipse.Fill = FillColor;
                    ellipse.Width = SymbolSize;
                    ellipse.Height = SymbolSize;
                    Canvas.SetLeft(ellipse, _screenPoint.X - margin);
                    Canvas.SetTop(ellipse, _screenPoint.Y - margin);
                    chartCanvas.Children.Add(ellipse);
                    return ellipse;
                case SymbolTypeEnum.Diamond:
                    Panel.SetZIndex(plg, 5);

                    plg.Fill = FillColor;
                    plg.Stroke = BorderColor;
                    plg.StrokeThickness = BorderThickness;
                    plg.FillRule = FillRule.Nonzero;
                    // The four corners are the midpoints of the box edges in the order top, right,
                    // bottom, left. At size 8 they are (4,0), (8,4), (4,8), (0,4).
                    plg.Points.Add(new System.Windows.Point(margin, 0));
                    plg.Points.Add(new System.Windows.Point(SymbolSize, margin));
                    plg.Points.Add(new System.Windows.Point(margin, SymbolSize));
                    plg.Points.Add(new System.Windows.Point(0, margin));

                    Canvas.SetLeft(plg, _screenPoint.X - margin);
                    Canvas.SetTop(plg, _screenPoint.Y - margin);
                    chartCanvas.Children.Add(plg);
                    return plg;

                case SymbolTypeEnum.OpenDiamond:
                    Panel.SetZIndex(plg, 5);

                    // The open variants set a transparent fill and ignore FillColor. Only the
                    // border follows the style.
                    plg.Fill = Brushes.Transparent;
                    plg.Stroke = BorderColor;
                    plg.StrokeThickness = BorderThickness;
                    plg.FillRule = FillRule.Nonzero;
                    plg.Points.Add(new System.Windows.Point(margin, 0));
                    plg.Points.Add(new System.Windows.Point(SymbolSize, margin));
                    plg.Points.Add(new System.Windows.Point(margin, SymbolSize));
                    plg.Points.Add(new System.Windows.Point(0, margin));

                    Canvas.SetLeft(plg, _screenPoint.X - margin);
                    Canvas.SetTop(plg, _screenPoint.Y - margin);
                    chartCanvas.Children.Add(plg);
                    return plg;
                case SymbolTypeEnum.InvertedTriangle:
                    Panel.SetZIndex(plg, 5);

                    plg.Fill = FillColor;
                    plg.Stroke = BorderColor;
                    plg.StrokeThickness = BorderThickness;
                    plg.FillRule = FillRule.Nonzero;
                    // Apex at the bottom centre and base along the top edge, the mirror of the
                    // Triangle case.
                    plg.Points.Add(new System.Windows.Point(margin, SymbolSize));
                    plg.Points.Add(new System.Windows.Point(0, 0));
                    plg.Points.Add(new System.Windows.Point(SymbolSize, 0));

                    Canvas.SetLeft(plg, _screenPoint.X - margin);
                    Canvas.SetTop(plg, _screenPoint.Y - margin);
                    chartCanvas.Children.Add(plg);
                    return plg;
                case SymbolTypeEnum.OpenInvertedTriangle:
                    Panel.SetZIndex(plg, 5);

                    plg.Fill = Brushes.Transparent;
                    plg.Stroke = BorderColor;
                    plg.StrokeThickness = BorderThickness;
                    plg.FillRule = FillRule.Nonzero;
                    plg.Points.Add(new System.Windows.Point(margin, SymbolSize));
                    plg.Points.Add(new System.Windows.Point(0, 0));
                    plg.Points.Add(new System.Windows.Point(SymbolSize, 0));

                    Canvas.SetLeft(plg, _screenPoint.X - margin);
                    Canvas.SetTop(plg, _screenPoint.Y - margin);
                    chartCanvas.Children.Add(plg);
                    return plg;
                case SymbolTypeEnum.Triangle:
                    Panel.SetZIndex(plg, 5);

                    plg.Fill = FillColor;
                    plg.Stroke = BorderColor;
                    plg.StrokeThickness = BorderThickness;
                    plg.FillRule = FillRule.Nonzero;
                    // Base along the bottom edge and apex at the top centre.
                    plg.Points.Add(new System.Windows.Point(0, SymbolSize));
                    plg.Points.Add(new System.Windows.Point(margin, 0));
                    plg.Points.Add(new System.Windows.Point(SymbolSize, SymbolSize));

                    Canvas.SetLeft(plg, _screenPoint.X - margin);
                    Canvas.SetTop(plg, _screenPoint.Y - margin);
                    chartCanvas.Children.Add(plg);

                    return plg;
                case SymbolTypeEnum.OpenTriangle:
                    Panel.SetZIndex(plg, 5);

                    plg.Fill = Brushes.Transparent;
                    plg.Stroke = BorderColor;
                    plg.StrokeThickness = BorderThickness;
                    plg.FillRule = FillRule.Nonzero;
                    plg.Points.Add(new System.Windows.Point(0, SymbolSize));
                    plg.Points.Add(new System.Windows.Point(margin, 0));
                    plg.Points.Add(new System.Windows.Point(SymbolSize, SymbolSize));

                    Canvas.SetLeft(plg, _screenPoint.X - margin);
                    Canvas.SetTop(plg, _screenPoint.Y - margin);
                    chartCanvas.Children.Add(plg);

                    return plg;
                case SymbolTypeEnum.Star:
                    Panel.SetZIndex(plg, 5);

                    plg.Fill = FillColor;
                    plg.Stroke = BorderColor;
                    plg.StrokeThickness = BorderThickness;
                    // Nonzero fill also fills the inner pentagon where the star's edges cross,
                    // which EvenOdd would leave hollow.
                    plg.FillRule = FillRule.Nonzero;
                    // Five vertices visited in this order trace a pentagram whose edges cross. At
                    // size 8 they are (0.8,8), (4,0), (7.2,8), (0,3.2), (8,3.2).
                    plg.Points.Add(new System.Windows.Point(0.1 * SymbolSize, SymbolSize));
                    plg.Points.Add(new System.Windows.Point(margin, 0));
                    plg.Points.Add(new System.Windows.Point(0.9 * SymbolSize, SymbolSize));
                    plg.Points.Add(new System.Windows.Point(0, 0.4 * SymbolSize));
                    plg.Points.Add(new System.Windows.Point(SymbolSize, 0.4 * SymbolSize));
                    Canvas.SetLeft(plg, _screenPoint.X - margin);
                    Canvas.SetTop(plg, _screenPoint.Y - margin);
                    chartCanvas.Children.Add(plg);
                    return plg;


            }
            // Reached only for a SymbolType without a case above. The ellipse is returned with no
            // settings applied and is not on the canvas.
            return ellipse;

        }
    }
}
