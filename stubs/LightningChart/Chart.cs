// Stand-in for Arction LightningChart (WPF), the chart renderer, written from the calls in 011
// Views/DetailSummaryChartView.xaml.cs, Views/ScatterPlotChart.xaml.cs, Views/PointArrayCollection.cs,
// Charting.cs and 005 Module.cs. It holds the values set on it and draws nothing; coordinates map
// linearly over the control's size (a nominal 1000 x 600 before layout).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Views;
using Arction.Wpf.Charting.Views.ViewXY;

namespace Arction.Wpf.Charting
{
    public abstract class LightningChart : Control, IDisposable
    {
        private static string deploymentKey;

        /// <summary>Stores the key; the stand-in renders nothing, so no watermark depends on it.</summary>
        public static void SetDeploymentKey(string key) => deploymentKey = key;

        /// <summary>
        /// Frees nothing in this stub, whereas disposing the LightningChart control releases its
        /// rendering resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    public class LightningChartUltimate : LightningChart
    {
        private int updateLevel;
        private bool pressed;

        public LightningChartUltimate()
        {
            this.ViewXY = new ViewXY(this);
        }

        public ChartTitle Title { get; } = new ChartTitle();

        public ChartRenderOptions ChartRenderOptions { get; } = new ChartRenderOptions();

        public Fill ChartBackground { get; } = new Fill();

        public ViewXY ViewXY { get; }

        /// <summary>Raised when a mouse button goes down and up again on the chart.</summary>
        public event MouseEventHandler MouseClick;

        internal Point? PointerPosition { get; private set; }

        /// <summary>
        /// BeginUpdate and EndUpdate only keep a nesting count here, and nothing is deferred or
        /// redrawn by them. In LightningChart, drawing is held between BeginUpdate and the matching
        /// EndUpdate, which then refreshes the chart.
        /// </summary>
        public void BeginUpdate() => this.updateLevel++;

        public void EndUpdate() => this.updateLevel = Math.Max(0, this.updateLevel - 1);

        protected override void OnMouseMove(MouseEventArgs e)
        {
            this.PointerPosition = e.GetPosition(this);
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.PointerPosition = null;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            this.pressed = true;
            this.Focus();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (this.pressed)
            {
                this.pressed = false;
                this.MouseClick?.Invoke(this, e);
            }
        }
    }

    public class ChartRenderOptions
    {
        public bool InvokeRenderingInUIThread { get; set; } = true;
    }

    public class Fill
    {
        public Color Color { get; set; }
        public Color GradientColor { get; set; }
        public GradientFill GradientFill { get; set; }
    }

    public class ColorSetting
    {
        public Color Color { get; set; }
    }

    public class LineStyle
    {
        public LinePattern Pattern { get; set; }
        public float Width { get; set; } = 1;
        public Color Color { get; set; }
    }

    public class PointShapeStyle
    {
        public Shape Shape { get; set; }
        public Color Color1 { get; set; }
        public GradientFillPoint GradientFill { get; set; }
        public Color BorderColor { get; set; }
        public float BorderWidth { get; set; }
        public float Width { get; set; } = 5;
        public float Height { get; set; } = 5;
    }

    public struct SeriesPoint
    {
        public double X;
        public double Y;
        public object Tag;
        public Color PointColor;

        public SeriesPoint(double x, double y, object tag)
        {
            this.X = x;
            this.Y = y;
            this.Tag = tag;
            this.PointColor = default;
        }
    }

    public class ViewXY
    {
        internal const double NominalWidth = 1000, NominalHeight = 600;

        public ViewXY(LightningChartUltimate owner)
        {
            this.OwnerChart = owner;
            this.XAxes.Add(new AxisX(this));
            this.YAxes.Add(new AxisY(this));
        }

        public LightningChartUltimate OwnerChart { get; }

        public List<AxisX> XAxes { get; } = new List<AxisX>();
        public List<AxisY> YAxes { get; } = new List<AxisY>();
        public List<PointLineSeries> PointLineSeries { get; } = new List<PointLineSeries>();
        public List<FreeformPointLineSeries> FreeformPointLineSeries { get; } = new List<FreeformPointLineSeries>();
        public List<LineSeriesCursor> LineSeriesCursors { get; } = new List<LineSeriesCursor>();
        public List<ConstantLine> ConstantLines { get; } = new List<ConstantLine>();
        public List<Band> Bands { get; } = new List<Band>();
        public List<EventMarkers.ChartEventMarker> ChartEventMarkers { get; } = new List<EventMarkers.ChartEventMarker>();
        public List<object> LegendBoxes { get; } = new List<object>();

        public ZoomPanOptions ZoomPanOptions { get; } = new ZoomPanOptions();
        public Fill GraphBackground { get; } = new Fill();
        public ColorSetting Border { get; } = new ColorSetting();
        public AxisLayout AxisLayout { get; } = new AxisLayout();

        /// <summary>Raised by interactive zooming and panning, which the stand-in does not do.</summary>
        public event EventHandler<ZoomedXYEventArgs> Zoomed;
        public event EventHandler<BeforeZoomingXYEventArgs> BeforeZooming;
        public event EventHandler<PannedXYEventArgs> Panned;

        /// <summary>
        /// Width and Height cover the whole control here, with no margins or axis areas taken off.
        /// LightningChart maps axis values over the graph area inside the view's margins, so pixel
        /// coordinates from this stub differ from the real ones.
        /// </summary>
        internal double Width => this.OwnerChart.ActualWidth > 0 ? this.OwnerChart.ActualWidth : NominalWidth;
        internal double Height => this.OwnerChart.ActualHeight > 0 ? this.OwnerChart.ActualHeight : NominalHeight;

        public List<AxisY> GetYAxesInSegment(int segmentIndex) => this.YAxes.FindAll(a => a.SegmentIndex == segmentIndex);

        /// <summary>Segments stack top (index 0) to bottom over the height, sized by their relative
        /// Height and separated by SegmentsGap pixels; the normal layout is one segment.</summary>
        public GraphSegmentInfo GetGraphSegmentInfo()
        {
            var heights = this.AxisLayout.YAxesLayout == YAxesLayout.Segmented && this.AxisLayout.Segments.Count > 0
                ? this.AxisLayout.Segments.Select(s => s.Height).ToArray()
                : new[] { 1.0 };
            double gap = heights.Length > 1 ? this.AxisLayout.SegmentsGap : 0;
            double space = this.Height - gap * (heights.Length - 1);
            double total = heights.Sum();
            var info = new GraphSegmentInfo { SegmentTops = new float[heights.Length], SegmentBottoms = new float[heights.Length] };
            double y = 0;
            for (int i = 0; i < heights.Length; i++)
            {
                info.SegmentTops[i] = (float)y;
                y += total > 0 ? space * heights[i] / total : 0;
                info.SegmentBottoms[i] = (float)y;
                y += gap;
            }

            return info;
        }
    }

    public enum GradientFill { Solid }
    public enum GradientFillPoint { Solid, Radial, Flat }
    public enum Shape { RectangleRound, Pill }
    public enum LinePattern { Solid, Dash, Dot, DashDot, DashDotDot }
    public enum MouseOverHighlight { None, SeriesLine }
    public enum MouseButtonAction { None }
    public enum RightToLeftZoomActionXY { ZoomOut, ClearOut }
    public enum PanDirection { Horizontal }
    public enum RectangleZoomDirection { XAndYAxes }
    public enum PointColoringTarget { Y }
    public enum PaletteType { Gradient }
    public enum CursorStyle { HorizontalLine }
}
