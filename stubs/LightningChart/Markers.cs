// Stand-in for Arction LightningChart's event markers, titles and labels (see Chart.cs): values are held,
// nothing is drawn.
using System.Windows.Input;
using System.Windows.Media;
using Arction.Wpf.Charting.Annotations;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Titles;

namespace Arction.Wpf.Charting.EventMarkers
{
    public class ChartEventMarker
    {
        public double XValue { get; set; }
        public MarkerLabel Label { get; } = new MarkerLabel();

        /// <summary>Raised by dragging the drawn marker, which the stand-in does not draw.</summary>
        public event MouseEventHandler MovedByMouse;

        /// <summary>Places the drawn marker back at XValue; nothing is drawn, so nothing moves.</summary>
        public void ResetLocation()
        {
        }
    }

    public class SeriesEventMarker
    {
        public SeriesEventMarker(PointLineSeriesBase series, SeriesMarkerPointShapeStyle symbol,
            SeriesEventMarkerVerticalPosition verticalPosition, double xValue, double yValue, EventMarkerTitle label)
        {
            this.Series = series;
            this.Symbol = symbol;
            this.VerticalPosition = verticalPosition;
            this.XValue = xValue;
            this.YValue = yValue;
            this.Label = label;
        }

        public PointLineSeriesBase Series { get; }
        public SeriesMarkerPointShapeStyle Symbol { get; }
        public SeriesEventMarkerVerticalPosition VerticalPosition { get; set; }
        public SeriesEventMarkerHorizontalPosition HorizontalPosition { get; set; }
        public double XValue { get; set; }
        public double YValue { get; set; }
        public EventMarkerTitle Label { get; }
        public bool Visible { get; set; } = true;
    }

    public class SeriesMarkerPointShapeStyle
    {
        /// <summary>
        /// owner, angle, thickness and image are accepted but dropped, and no properties read them
        /// back. LightningChart's point shape style keeps an angle, a body thickness and an image
        /// among its settings.
        /// </summary>
        public SeriesMarkerPointShapeStyle(object owner, SeriesMarkerPointShape shape, Color color1, Color color2, Color color3,
            Color borderColor, float width, float height, float borderWidth, float angle, float thickness,
            GradientFillPoint gradientFill, Direction direction, object image)
        {
            this.Shape = shape;
            this.Color1 = color1;
            this.Color2 = color2;
            this.Color3 = color3;
            this.BorderColor = borderColor;
            this.Width = width;
            this.Height = height;
            this.BorderWidth = borderWidth;
            this.GradientFill = gradientFill;
            this.Direction = direction;
        }

        public SeriesMarkerPointShape Shape { get; set; }
        public Color Color1 { get; set; }
        public Color Color2 { get; set; }
        public Color Color3 { get; set; }
        public Color BorderColor { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float BorderWidth { get; set; }
        public GradientFillPoint GradientFill { get; set; }
        public Direction Direction { get; set; }
    }

    public enum SeriesMarkerPointShape { Triangle }
    public enum Direction { Up }
    public enum SeriesEventMarkerVerticalPosition { Top }
    public enum SeriesEventMarkerHorizontalPosition { Middle }
}

namespace Arction.Wpf.Charting.Titles
{
    public class ChartTitle
    {
        public bool Visible { get; set; } = true;
        public bool MoveByMouse { get; set; } = true;
    }

    public class EventMarkerTitle
    {
        public EventMarkerTitle(object owner)
        {
        }

        public bool Visible { get; set; } = true;
    }
}

namespace Arction.Wpf.Charting.Annotations
{
    public class MarkerLabel
    {
        public string Text { get; set; }
    }

    public class TextShadow
    {
        public TextShadowStyle Style { get; set; }
    }

    public enum TextShadowStyle { Off }
}
