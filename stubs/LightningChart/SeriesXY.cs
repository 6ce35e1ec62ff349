// Stand-in for Arction LightningChart's XY line/point series and value-range palette (see Chart.cs):
// points and styles are held; solving works on the held points (nearest point by X), the palette
// interpolates colours between its steps.
using System.Windows;
using System.Windows.Media;
using Arction.Wpf.Charting.Axes;

namespace Arction.Wpf.Charting.SeriesXY
{
    public abstract class PointLineSeriesBase
    {
        protected PointLineSeriesBase(ViewXY owner, AxisX axisX, AxisY axisY)
        {
            this.OwnerView = owner;
            this.AxisX = axisX;
            this.AxisY = axisY;
        }

        public ViewXY OwnerView { get; }
        internal AxisX AxisX { get; }
        internal AxisY AxisY { get; }
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public bool LineVisible { get; set; } = true;
        public bool PointsVisible { get; set; }
        public bool MouseInteraction { get; set; } = true;
        public LineStyle LineStyle { get; } = new LineStyle();
        public PointShapeStyle PointStyle { get; } = new PointShapeStyle();
        public SeriesPoint[] Points { get; set; } = Array.Empty<SeriesPoint>();
        public int PointCount => this.Points.Length;
        /// <summary>
        /// Read-only here, derived from the axis passed to the constructor. In LightningChart,
        /// AssignYAxisIndex can be set to move the series onto another Y axis.
        /// </summary>
        public int AssignYAxisIndex => this.OwnerView.YAxes.IndexOf(this.AxisY);

        public double[] GetXValues() => this.Points.Select(p => p.X).ToArray();

        public double[] GetYValues() => this.Points.Select(p => p.Y).ToArray();
    }

    /// <summary>A series whose points rise in X.</summary>
    public abstract class ProgressiveSingleLineSeriesBase : PointLineSeriesBase
    {
        protected ProgressiveSingleLineSeriesBase(ViewXY owner, AxisX axisX, AxisY axisY) : base(owner, axisX, axisY)
        {
        }

        /// <summary>Ok with the point nearest to x when x lies within the points' X span.</summary>
        public LineSeriesValueSolveResult SolveYValueAtXValue(double x)
        {
            SeriesPoint[] points = this.Points;
            if (points.Length == 0 || x < points[0].X || x > points[points.Length - 1].X)
            {
                return new LineSeriesValueSolveResult { SolveStatus = LineSeriesSolveStatus.OutOfRange, NearestDataPointIndex = -1 };
            }

            return new LineSeriesValueSolveResult { SolveStatus = LineSeriesSolveStatus.Ok, NearestDataPointIndex = NearestIndex(points, x) };
        }

        internal static int NearestIndex(SeriesPoint[] points, double x)
        {
            int lo = 0, hi = points.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (points[mid].X <= x)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }

            return x - points[lo].X <= points[hi].X - x ? lo : hi;
        }
    }

    public class PointLineSeries : ProgressiveSingleLineSeriesBase
    {
        private const double HighlightRadius = 5;

        public PointLineSeries(ViewXY owner, AxisX axisX, AxisY axisY) : base(owner, axisX, axisY)
        {
        }

        public bool ShowInLegendBox { get; set; } = true;
        public bool CursorTrackEnabled { get; set; } = true;
        public MouseOverHighlight MouseHighlight { get; set; }

        /// <summary>The point nearest in X to the pixel column x (the row y is not needed for that).</summary>
        public bool SolveNearestDataPointByCoord(int x, int y, out double xValue, out double yValue, out int index)
        {
            xValue = yValue = double.NaN;
            index = -1;
            if (this.Points.Length == 0)
            {
                return false;
            }

            this.AxisX.CoordToValue(x, out double atX, false, false);
            index = NearestIndex(this.Points, atX);
            xValue = this.Points[index].X;
            yValue = this.Points[index].Y;
            return true;
        }

        /// <summary>Whether the mouse pointer is over this visible, highlightable series.</summary>
        public bool IsHighlighted()
        {
            if (this.MouseHighlight == MouseOverHighlight.None || !this.Visible || !(this.OwnerView.OwnerChart.PointerPosition is Point p))
            {
                return false;
            }

            if (!this.SolveNearestDataPointByCoord((int)p.X, (int)p.Y, out double xValue, out double yValue, out _))
            {
                return false;
            }

            double dx = this.AxisX.ValueToCoord(xValue) - p.X, dy = this.AxisY.ValueToCoord(yValue) - p.Y;
            return dx * dx + dy * dy <= HighlightRadius * HighlightRadius;
        }
    }

    public class FreeformPointLineSeries : PointLineSeriesBase
    {
        public FreeformPointLineSeries(ViewXY owner, AxisX axisX, AxisY axisY) : base(owner, axisX, axisY)
        {
            this.ValueRangePalette = new ValueRangePalette(this);
        }

        public PointColoringTarget IndividualPointColoring { get; set; }
        public ValueRangePalette ValueRangePalette { get; set; }

        /// <summary>
        /// invalidate is ignored because nothing is drawn. In LightningChart, passing true asks the
        /// chart to redraw after the points are appended.
        /// </summary>
        public void AddPoints(SeriesPoint[] points, bool invalidate) => this.Points = this.Points.Concat(points).ToArray();
    }

    public class ValueRangePalette : IDisposable
    {
        public ValueRangePalette(PointLineSeriesBase owner)
        {
            this.Owner = owner;
        }

        public PointLineSeriesBase Owner { get; }
        public List<PaletteStep> Steps { get; } = new List<PaletteStep>();
        public double MinValue { get; set; }
        public PaletteType Type { get; set; }

        public void Dispose() => this.Steps.Clear();

        /// <summary>Steps are in rising order; a value between two steps blends their colours, one
        /// outside them takes the nearest end step. Returns false when there are no steps.</summary>
        public bool GetColorByValue(double value, ref Color color)
        {
            if (this.Steps.Count == 0)
            {
                return false;
            }

            color = this.Steps[this.Steps.Count - 1].Color;
            for (int i = 0; i < this.Steps.Count; i++)
            {
                PaletteStep step = this.Steps[i];
                if (value <= step.Value)
                {
                    if (i == 0)
                    {
                        color = step.Color;
                    }
                    else
                    {
                        PaletteStep prev = this.Steps[i - 1];
                        double f = (value - prev.Value) / (step.Value - prev.Value);
                        color = Color.FromArgb(Blend(prev.Color.A, step.Color.A, f), Blend(prev.Color.R, step.Color.R, f),
                            Blend(prev.Color.G, step.Color.G, f), Blend(prev.Color.B, step.Color.B, f));
                    }

                    break;
                }
            }

            return true;
        }

        private static byte Blend(byte a, byte b, double f) => (byte)Math.Round(a + (b - a) * f);
    }

    public class PaletteStep
    {
        public PaletteStep(ValueRangePalette owner, Color color, double value)
        {
            this.Owner = owner;
            this.Color = color;
            this.Value = value;
        }

        public ValueRangePalette Owner { get; }
        public Color Color { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// Carries only the status and the nearest index in this stub. LightningChart's result also
    /// reports the solved Y range as YMin and YMax.
    /// </summary>
    public class LineSeriesValueSolveResult
    {
        public LineSeriesSolveStatus SolveStatus { get; set; }
        public int NearestDataPointIndex { get; set; }
    }

    public enum LineSeriesSolveStatus { Ok, OutOfRange }
}
