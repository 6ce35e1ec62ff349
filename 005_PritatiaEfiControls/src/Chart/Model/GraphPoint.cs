/*
 * Represents one chart point that carries both its data coordinates and its canvas position,
 * together with the WPF shape drawn for it. DrawMarker creates that shape through the Symbols
 * object and attaches mouse handlers to it. Hovering or selecting the point doubles its size about
 * its center, and the handlers raise select, capture, move and release events while a drag is
 * under way. Move, SetTooltip and the selection scaling all act on the shape, so DrawMarker, or
 * the PointShape setter, must run before them.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Pritatia.Efi.Controls.Chart.Model
{
    public class GraphPoint
    {
        public GraphPoint()
        {
            _symbol = new Symbols();
            _selected = false;
        }

        /// <summary>
        /// Sets a tooltip on the point's shape
        /// <param name="tip">Tool tip as a string</param>
        /// </summary>
        public void SetTooltip(string tip)
        {
            // Uses the shape directly, so a shape must be assigned first.
            _pointShape.ToolTip = tip;
        }
                
        /// <summary>
        /// Move event  
        /// </summary>
        public event EventHandler PointMoved;

        public event EventHandler PointSelected;

        public event EventHandler MouseCaptured;

        public event EventHandler MouseReleased;

        private Symbols _symbol;
        public Symbols Symbol
        {
            get { return _symbol; }
            set { _symbol = value; }
        }


        /// <summary>
        /// ValuePoint is in data units and ScreenPoint in canvas pixels. Nothing here converts one
        /// to the other, so both are set from outside.
        /// </summary>
        private Point _valuePoint,_screenPoint;
        public Point ScreenPoint
        {
            get{ return _screenPoint;}
            set { _screenPoint = value; }
        }
               
        public Point ValuePoint
        {
            get{ return _valuePoint;}
            set { _valuePoint = value; }
        }      

        private bool _selected;
        public bool Selected
        {
            get 
            {
                return _selected; 
            }

            set 
            { 
                // Every assignment reapplies the scale, even when the value is unchanged.
                _selected = value;
                OnSelectedChanged();
            }
        }

        private Shape _pointShape;

        public bool IsValueDirty
        {
            get { return _isValueDirty; }
            set { _isValueDirty = value; }
        }

        public bool IsAxisDirty
        {
            get { return _isAxisDirty; }
            set { _isAxisDirty = value; }
        }

        public Shape PointShape
        {
            get
            {
                return _pointShape;
            }
            set
            {
                _pointShape = value;
            }
        }

        bool _isValueDirty;
        bool _isAxisDirty;
        /// <summary>
        /// These shape instances are kept for the point's lifetime and passed to Symbol.AddSymbol
        /// on each DrawMarker call.
        /// </summary>
        private Ellipse _ellipse = new Ellipse();
        private Polygon _plg = new Polygon();
        private void OnSelectedChanged()
        {
            if (null == _pointShape)
                return;
            // The scale is centered at half the symbol size, so the shape grows about its middle.
            // For example, a symbol of size 8 scales about (4,4) and becomes 16 wide.
            double halfSize = 0.5 * Symbol.SymbolSize;
            if( Selected )
                 _pointShape.RenderTransform = new ScaleTransform(2, 2, halfSize, halfSize);
            else
                 _pointShape.RenderTransform = new ScaleTransform(1, 1, halfSize, halfSize); 
        }
        /// <summary>
        /// Moves the point within the canvas.
        /// </summary>
        public void Move()
        {
            double halfSize = 0.5 * Symbol.SymbolSize;
            // The shape's corner is offset by half its size so that its center lands on
            // ScreenPoint. For example, a point at (50,30) with size 10 is placed at Left 45, Top
            // 25.
            Canvas.SetLeft(_pointShape, ScreenPoint.X - halfSize);
            Canvas.SetTop(_pointShape, ScreenPoint.Y - halfSize);
        }     
       
        /// <summary>
        /// Places the point in the canvas.
        /// </summary>
        /// <param name="chartCanvas"></param>
        public void DrawMarker(Canvas chartCanvas)
        {
            // The lambdas below capture this value, so changing SymbolSize after drawing does not
            // move their scale center.
            double halfSize = 0.5 * Symbol.SymbolSize;

            // The field is replaced by the shape AddSymbol returns, and the handlers below are
            // attached to that shape.
            _pointShape = Symbol.AddSymbol(chartCanvas, _screenPoint,_ellipse,_plg);

            _pointShape.MouseEnter += (s, e) =>
            {
                (s as UIElement).RenderTransform = new ScaleTransform(2, 2, halfSize, halfSize);
                chartCanvas.Cursor = Cursors.Hand;
            };

            // Leaving the point undoes the hover enlargement only for an unselected point, so a
            // selected one stays doubled.
            _pointShape.MouseLeave += (s, e) =>
            {
                if (!Selected)
                {
                    (s as UIElement).RenderTransform = new ScaleTransform(1, 1, halfSize, halfSize);
                }
                chartCanvas.Cursor = Cursors.Cross;
            };

            _pointShape.MouseLeftButtonDown += (s, e) =>
            {
                Shape shape = s as Shape;
                if (null != shape)
                {
                    // Capturing the mouse keeps move and button-up events coming to this shape
                    // even when the pointer leaves it. PointSelected is raised before
                    // MouseCaptured.
                    shape.CaptureMouse();
                    PointSelected?.Invoke(this, e);
                    MouseCaptured?.Invoke(this, e);
                }
            };

            _pointShape.MouseMove += (s, e) =>
            {
                Shape shape = s as Shape;
                if (null != shape)
                {
                    // Moves are reported only while this shape holds the capture, which means only
                    // during a drag started on it.
                    if (shape.IsMouseCaptured)
                    {
                        PointMoved?.Invoke(this, e);
                    }
                }
            };

            // Release the mouse capture and stop tracking it.
            _pointShape.MouseLeftButtonUp += (s, e) =>
            {
                Shape shape = s as Shape;
                if (null != shape)
                {
                    // The release event fires only if this shape still held the capture, so a
                    // stray button-up raises nothing.
                    if (shape.IsMouseCaptured)
                    {
                        shape.ReleaseMouseCapture();
                        MouseReleased?.Invoke(this, e);
                    }
                }
            };
        }
    }
}
