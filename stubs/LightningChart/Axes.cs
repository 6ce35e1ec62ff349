// Stand-in for Arction LightningChart's XY axes (see Chart.cs): ranges, revert ranges and styles are
// held; value <-> pixel conversions are a linear mapping of [Minimum, Maximum] over the graph width
// (X, left to right) or over the axis' segment (Y, bottom to top).
using System.Windows.Input;
using System.Windows.Media;
using Arction.Wpf.Charting.Annotations;

namespace Arction.Wpf.Charting.Axes
{
    public abstract class AxisBase
    {
        private double minimum = 0, maximum = 10;

        protected AxisBase(ViewXY owner)
        {
            this.OwnerView = owner;
        }

        public ViewXY OwnerView { get; }
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public bool MouseInteraction { get; set; } = true;
        public bool MouseScaling { get; set; } = true;
        public bool MouseScrolling { get; set; } = true;
        public bool ZoomingEnabled { get; set; } = true;
        public bool PanningEnabled { get; set; } = true;
        public GridOptions MajorGrid { get; } = new GridOptions();
        public Color AxisColor { get; set; }
        public Color LabelsColor { get; set; }
        public ColorSetting ScaleNibs { get; } = new ColorSetting();
        public ColorSetting MajorDivTickStyle { get; } = new ColorSetting();
        public ColorSetting MinorDivTickStyle { get; } = new ColorSetting();
        public bool RangeRevertEnabled { get; set; }
        public double RangeRevertMinimum { get; set; }
        public double RangeRevertMaximum { get; set; }

        public double Minimum { get => this.minimum; set => this.SetRange(value, this.maximum); }
        public double Maximum { get => this.maximum; set => this.SetRange(this.minimum, value); }

        /// <summary>Raised before a changed range is applied, so handlers still see the old one on the axis.</summary>
        public event EventHandler<RangeChangedEventArgs> RangeChanged;

        public void SetRange(double minimum, double maximum)
        {
            if (minimum == this.minimum && maximum == this.maximum)
            {
                return;
            }

            this.RangeChanged?.Invoke(this, new RangeChangedEventArgs { NewMin = minimum, NewMax = maximum, Axis = this });
            this.minimum = minimum;
            this.maximum = maximum;
        }

        protected double Fraction(double value) => (value - this.minimum) / (this.maximum - this.minimum);

        protected double FromFraction(double fraction) => this.minimum + fraction * (this.maximum - this.minimum);
    }

    public class AxisX : AxisBase
    {
        public AxisX(ViewXY owner) : base(owner)
        {
        }

        public AxisTitle Title { get; } = new AxisTitle();
        public AxisValueType ValueType { get; set; }

        public float ValueToCoord(double value) => (float)(this.Fraction(value) * this.OwnerView.Width);

        /// <summary>Returns whether the coordinate lies on the graph; clampToGraph limits it to the graph first.</summary>
        public bool CoordToValue(int coord, out double value, bool clampToGraph, bool reserved)
        {
            double width = this.OwnerView.Width;
            double c = clampToGraph ? Math.Clamp(coord, 0, width) : coord;
            value = this.FromFraction(c / width);
            return coord >= 0 && coord <= width;
        }

        /// <summary>Sets the range to the X extent of the series on this axis, when there are points.</summary>
        public void Fit(out bool changed, bool ignoreCache)
        {
            changed = false;
            var xs = this.OwnerView.PointLineSeries.Where(s => s.AxisX == this).Cast<SeriesXY.PointLineSeriesBase>()
                .Concat(this.OwnerView.FreeformPointLineSeries.Where(s => s.AxisX == this))
                .SelectMany(s => s.GetXValues()).ToArray();
            if (xs.Length > 0)
            {
                double min = xs.Min(), max = xs.Max();
                changed = min != this.Minimum || max != this.Maximum;
                this.SetRange(min, max);
            }
        }
    }

    public class AxisY : AxisBase
    {
        public AxisY(ViewXY owner) : base(owner)
        {
        }

        public AxisYTitle Title { get; } = new AxisYTitle();
        public int SegmentIndex { get; set; }

        /// <summary>Held only; takes the caller's own side enumeration.</summary>
        public Enum ExplicitAutoPlacementSide { get; set; }

        public float ValueToCoord(double value)
        {
            this.SegmentBounds(out double top, out double bottom);
            return (float)(bottom - this.Fraction(value) * (bottom - top));
        }

        /// <summary>Returns whether the coordinate lies within the axis' segment.</summary>
        public bool CoordToValue(float coord, out double value)
        {
            this.SegmentBounds(out double top, out double bottom);
            value = this.FromFraction((bottom - coord) / (bottom - top));
            return coord >= top && coord <= bottom;
        }

        private void SegmentBounds(out double top, out double bottom)
        {
            GraphSegmentInfo info = this.OwnerView.GetGraphSegmentInfo();
            int i = this.SegmentIndex >= 0 && this.SegmentIndex < info.SegmentTops.Length ? this.SegmentIndex : 0;
            top = info.SegmentTops[i];
            bottom = info.SegmentBottoms[i];
        }
    }

    public class AxisTitle
    {
        public bool Visible { get; set; } = true;
        public bool MoveByMouse { get; set; } = true;
        public string Text { get; set; }
        public Color Color { get; set; }
        public object Tag { get; set; }
        public TextShadow Shadow { get; } = new TextShadow();
    }

    public class AxisYTitle : AxisTitle
    {
        /// <summary>Raised by clicks on the drawn title, which the stand-in does not draw.</summary>
        public event MouseEventHandler MouseClick;
    }

    public class GridOptions
    {
        public bool Visible { get; set; } = true;
        public Color Color { get; set; }
    }

    public class RangeChangedEventArgs : EventArgs
    {
        public double NewMin { get; set; }
        public double NewMax { get; set; }
        public AxisBase Axis { get; set; }
    }

    public class GraphSegmentInfo
    {
        public float[] SegmentTops { get; set; }
        public float[] SegmentBottoms { get; set; }
    }

    public enum AxisValueType { Number }
    public enum YAxisAutoPlacement { LeftSeriesRightLabelsTitles }
    public enum XAxisAutoPlacement { BottomSeriesTopLabelsTitles }
    public enum YAxesLayout { Normal, Segmented }
}
