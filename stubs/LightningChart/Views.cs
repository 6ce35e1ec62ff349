// Stand-in for Arction LightningChart's XY view parts (see Chart.cs): zoom/pan options, axis layout and
// segments, bands, constant lines, the line-series cursor and their event arguments. Values are held;
// setting a band's values or a cursor's position raises its change event.
using System.Windows.Input;
using System.Windows.Media;
using Arction.Wpf.Charting.Axes;

namespace Arction.Wpf.Charting.Views
{
    public class ZoomPanOptions
    {
        public MouseButtonAction LeftMouseButtonAction { get; set; }
        public MouseButtonAction RightMouseButtonAction { get; set; }
        public RightToLeftZoomActionXY RightToLeftZoomAction { get; set; }
        public PanDirection PanDirection { get; set; }
        public RectangleZoomDirection RectangleZoomDirection { get; set; }

        /// <summary>Held only; takes the caller's own zoom-mode enumeration.</summary>
        public Enum MouseWheelZooming { get; set; }
    }
}

namespace Arction.Wpf.Charting.Views.ViewXY
{
    using ViewXY = Arction.Wpf.Charting.ViewXY;

    public class AxisLayout
    {
        public YAxisAutoPlacement YAxisAutoPlacement { get; set; }
        public XAxisAutoPlacement XAxisAutoPlacement { get; set; }
        public YAxesLayout YAxesLayout { get; set; }
        public List<YAxisSegment> Segments { get; } = new List<YAxisSegment>();
        public double SegmentsGap { get; set; }
    }

    public class YAxisSegment
    {
        public YAxisSegment(AxisLayout owner)
        {
            this.Owner = owner;
        }

        public AxisLayout Owner { get; }

        /// <summary>Relative to the other segments' heights.</summary>
        public double Height { get; set; } = 1;
    }

    public class Band
    {
        private double begin, end;

        public Fill Fill { get; } = new Fill();
        public ColorSetting Title { get; } = new ColorSetting();
        public bool Visible { get; set; } = true;
        public MouseOverHighlight MouseHighlight { get; set; }
        public bool ShowInLegendBox { get; set; } = true;
        public double BorderWidth { get; set; }
        public Color BorderColor { get; set; }
        public double ValueBegin { get => this.begin; set => this.SetValues(value, this.end); }
        public double ValueEnd { get => this.end; set => this.SetValues(this.begin, value); }

        public event EventHandler<ValuesChangedEventArgs> ValuesChanged;

        /// <summary>Raised by clicks on the drawn band, which the stand-in does not draw.</summary>
        public event MouseEventHandler MouseClick;

        public void SetValues(double begin, double end)
        {
            if (begin == this.begin && end == this.end)
            {
                return;
            }

            this.begin = begin;
            this.end = end;
            this.ValuesChanged?.Invoke(this, new ValuesChangedEventArgs { NewBeginValue = begin, NewEndValue = end });
        }
    }

    public class ConstantLine
    {
        private readonly ViewXY owner;
        private readonly AxisY axisY;

        public ConstantLine(ViewXY owner, AxisX axisX, AxisY axisY)
        {
            this.owner = owner;
            this.axisY = axisY;
        }

        public object Tag { get; set; }
        public bool MoveByMouse { get; set; } = true;
        public bool MouseInteraction { get; set; } = true;
        public bool IncludeInAutoFit { get; set; } = true;
        public bool ShowInLegendBox { get; set; } = true;
        public LineStyle LineStyle { get; } = new LineStyle();
        public double Value { get; set; }
        public int AssignYAxisIndex => this.owner.YAxes.IndexOf(this.axisY);

        /// <summary>Raised by dragging the drawn line, which the stand-in does not draw.</summary>
        public event MouseEventHandler MouseUp;
    }

    public class LineSeriesCursor
    {
        private double valueAtXAxis;

        /// <summary>
        /// The axisX argument is dropped in this stub, while LightningChart assigns the cursor to
        /// that X axis (its AssignXAxisIndex).
        /// </summary>
        public LineSeriesCursor(ViewXY owner, AxisX axisX)
        {
            this.OwnerView = owner;
        }

        public ViewXY OwnerView { get; }
        public LineStyle LineStyle { get; } = new LineStyle();
        public bool ThinHairCross { get; set; }
        public bool SnapToPoints { get; set; }
        public CursorStyle Style { get; set; }
        public PointShapeStyle TrackPoint { get; } = new PointShapeStyle();

        public double ValueAtXAxis
        {
            get => this.valueAtXAxis;
            set
            {
                if (value != this.valueAtXAxis)
                {
                    this.valueAtXAxis = value;
                    this.PositionChanged?.Invoke(this, new PositionChangedEventArgs { NewValue = value });
                }
            }
        }

        public event EventHandler<PositionChangedEventArgs> PositionChanged;
    }

    public class ValuesChangedEventArgs : EventArgs
    {
        public double NewBeginValue { get; set; }
        public double NewEndValue { get; set; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public double NewValue { get; set; }
    }

    public class RangeChangeInfo
    {
        public double NewMin { get; set; }
        public double NewMax { get; set; }
        public double OldMin { get; set; }
        public double OldMax { get; set; }
    }

    public class BeforeZoomingXYEventArgs : EventArgs
    {
        public List<RangeChangeInfo> XRanges { get; } = new List<RangeChangeInfo>();
        public bool Cancel { get; set; }
    }

    public class ZoomedXYEventArgs : EventArgs
    {
    }

    public class PannedXYEventArgs : EventArgs
    {
    }
}
