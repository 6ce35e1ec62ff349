/*
 * A WPF control that draws one or more data logs in two linked charts. The lower detail chart
 * shows channel series against a time axis in seconds, with a time cursor, optional stacked Y-axis
 * panels separated by splitter lines, and a statistics band. The upper overview chart shows the
 * same channels with a draggable band whose range sets the detail chart's visible window.
 * Everything is driven by an IChartDisplayContext set as DataContext: LoadDatalog subscribes to
 * the context, its logs and their channels, then builds axes, theme, filtered series and the time
 * range. After that, property-changed handlers, mouse and keyboard input keep the charts and the
 * context's range, selected time and selection in step.
 */
namespace Pritatia.Efi.Charts.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Arction.Wpf.Charting;
    using Arction.Wpf.Charting.Annotations;
    using Arction.Wpf.Charting.Axes;
    using Arction.Wpf.Charting.EventMarkers;
    using Arction.Wpf.Charting.SeriesXY;
    using Arction.Wpf.Charting.Titles;
    using Arction.Wpf.Charting.Views;
    using Arction.Wpf.Charting.Views.ViewXY;

    using Pritatia.Efi.Datalog.Charts;
    using Pritatia.Efi.Datalog.Charts.Channels;
    using Pritatia.Efi.Datalog.Charts.Views;

    using Color = System.Windows.Media.Color;
    using Colors = System.Windows.Media.Colors;

    /// <summary>
    /// Interaction logic for DetailSummaryChartView.xaml
    /// </summary>
    public partial class DetailSummaryChartView : UserControl, IDisposable
    {
        /// <summary>
        /// Settings is assigned before the charts are built because CreateDetailedChart reads
        /// WheelZoomMode and CreateStatsWindow reads Theme. A null argument is replaced by a
        /// DefaultChartSettings instance, so later code can read Settings members directly.
        /// </summary>
        public DetailSummaryChartView(IChartSettings chartSettings)
        {
            if (chartSettings == null)
            {
                chartSettings = new DefaultChartSettings();
            }

            // This goes through the dependency property, so OnChartSetingsPropertyChanged runs for
            // a new value and subscribes ChartSettings_PropertyChanged to the settings object's
            // change events.
            this.Settings = chartSettings;

            // InitializeComponent has to run first: it creates _summaryPanel and _detailPanel,
            // which the two Create methods fill with the chart controls.
            this.InitializeComponent();

            // The overview chart is built first. Both charts exist before any data is loaded;
            // series, Y axes and the detail X axis are only added when a context arrives.
            this.CreateOverviewChart();
            this.CreateDetailedChart();

            this._detailChart.ChartRenderOptions.InvokeRenderingInUIThread = false;
            this._overviewChart.ChartRenderOptions.InvokeRenderingInUIThread = false;
            // The DataContext change is the only place data loading starts. Until a context with a
            // non-null Primary log is set, both charts stay empty.
            this.DataContextChanged += this.OnDataContextChanged;
        }

        /// <summary>
        /// The charts are removed from their panels before they are disposed, and the fields are
        /// set to null afterwards. Handlers such as OnBandValuesChanged and OnDetailRangeChange
        /// check these fields for null. Setting Settings to null runs the property callback, which
        /// unsubscribes ChartSettings_PropertyChanged from the old settings object.
        /// </summary>
        public void Dispose()
        {
            this._detailPanel.Content = null;
            this._summaryPanel.Content = null;
            this._detailChart?.Dispose();
            this._overviewChart?.Dispose();
            this._detailChart = null;
            this._overviewChart= null;
            this.Settings = null;
        }
        /// <summary>
        /// The overview is a navigation strip. Its X axis is kept for the band and markers but is
        /// hidden and ignores mouse zoom, pan and scaling. All Y axes are removed here and added
        /// again per channel by GetOverViewPointLineSeries. Mouse-button zoom and pan are turned
        /// off, so the band and its two markers are the only interactive parts.
        /// </summary>
        private void CreateOverviewChart()
        {
            this._overviewChart = new LightningChartUltimate();
            this._overviewChart.BeginUpdate();

            this._overviewChart.Title.Visible = false;

            this._overviewChart.ViewXY.XAxes[0].Title.Visible = false;
            this._overviewChart.ViewXY.XAxes[0].MouseInteraction = false;
            this._overviewChart.ViewXY.XAxes[0].Title.MoveByMouse = false;
            this._overviewChart.ViewXY.XAxes[0].MouseScaling = false;
            this._overviewChart.ViewXY.XAxes[0].MouseScrolling = false;
            this._overviewChart.ViewXY.XAxes[0].ZoomingEnabled = false;
            this._overviewChart.ViewXY.XAxes[0].PanningEnabled = false;
            this._overviewChart.ViewXY.XAxes[0].Visible = false;
            this._overviewChart.ViewXY.YAxes.Clear();
            this._overviewChart.ViewXY.LegendBoxes.Clear();

            // Multiple other settings to simplify the Overview chart.
            this._overviewChart.ViewXY.ZoomPanOptions.LeftMouseButtonAction = MouseButtonAction.None;
            this._overviewChart.ViewXY.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.None;

            // The band has to be created before anything else is added to Bands.
            // OnDetailRangeChange, OverviewSelectRange and KnobMovedByMouse all address it as
            // Bands[0].
            this.CreateOverviewBand();

            // Marker order matters: ChartEventMarkers[0] is the start knob and
            // ChartEventMarkers[1] is the end knob. OnBandValuesChanged, OverviewSelectRange and
            // KnobMovedByMouse rely on these two positions.
            ChartEventMarker add1 = new ChartEventMarker();
            this._overviewChart.ViewXY.ChartEventMarkers.Add(add1);
            add1.MovedByMouse += this.KnobMovedByMouse;

            ChartEventMarker add2 = new ChartEventMarker();
            this._overviewChart.ViewXY.ChartEventMarkers.Add(add2);
            add2.MovedByMouse += this.KnobMovedByMouse;

            // --Themeable properties--
            this._overviewChart.ChartBackground.GradientFill = GradientFill.Solid;
            this._overviewChart.ViewXY.GraphBackground.GradientFill = GradientFill.Solid;

            // Put chart to top grid
            this._summaryPanel.Content = this._overviewChart;

            this._overviewChart.EndUpdate();
        }

        /// <summary>
        /// The band is white with alpha 100 of 255, so the series stay visible through it. Its
        /// ValuesChanged event is what moves the detail chart's X range when the band is dragged.
        /// </summary>
        private void CreateOverviewBand()
        {
            // Create another band to getting values.
            Band tempBand2 = new Band();
            Color col1 = Colors.White;
            tempBand2.Fill.Color = Color.FromArgb(100, col1.R, col1.G, col1.B); ;
            tempBand2.Fill.GradientColor = Colors.Transparent;
            tempBand2.Fill.GradientFill = GradientFill.Solid;

            tempBand2.ValuesChanged += this.OnBandValuesChanged;

            this._overviewChart.ViewXY.Bands.Add(tempBand2);
        }

        /// <summary>
        /// The detail chart starts with no axes. UpdateDetailChart adds the single X axis and the
        /// cursor, and GetDetailPointLineSeries adds one Y axis per primary-log channel.
        /// Right-to-left rectangle drags zoom out, panning is horizontal only, and rectangle zoom
        /// affects both X and Y.
        /// </summary>
        private void CreateDetailedChart()
        {
            this._detailChart = new LightningChartUltimate();
            this._detailChart.BeginUpdate();

            this._detailChart.Title.Visible = false;
            this._detailChart.Title.MoveByMouse = false;

            this._detailChart.ViewXY.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.LeftSeriesRightLabelsTitles;
            this._detailChart.ViewXY.AxisLayout.XAxisAutoPlacement = XAxisAutoPlacement.BottomSeriesTopLabelsTitles;
            this._detailChart.ViewXY.ZoomPanOptions.RightToLeftZoomAction = RightToLeftZoomActionXY.ZoomOut;
            this._detailChart.ViewXY.ZoomPanOptions.PanDirection = PanDirection.Horizontal;
            this._detailChart.ViewXY.ZoomPanOptions.RectangleZoomDirection = RectangleZoomDirection.XAndYAxes;
            // The wheel-zoom mode is copied once here. Later changes reach the chart through the
            // WheelZoomMode branch of ChartSettings_PropertyChanged.
            this._detailChart.ViewXY.ZoomPanOptions.MouseWheelZooming = this.Settings.WheelZoomMode;

            this._detailChart.ViewXY.XAxes.Clear();
            this._detailChart.ViewXY.YAxes.Clear();

            this._detailChart.ViewXY.LegendBoxes.Clear();

            // Mouse move reports the time under the pointer to the context. Click, double click
            // and key handlers choose the selected channel and move the selected time.
            this._detailChart.MouseMove += this.OnDetailMouseMove;
            this._detailChart.MouseClick += this.OnDetailChartMouseClick;
            this._detailChart.MouseDoubleClick += this.OnDetailChartMouseDoubleClick;
            this._detailChart.KeyDown += this.DetailChartKeydown;

            // The splitter lines are stored as Y-axis values, while segment gaps are measured in
            // pixels. Load and resize change the mapping between the two, so the splitters are
            // placed again.
            this._detailChart.Loaded += this.OnDetailChartLoaded;
            this._detailChart.SizeChanged += this.OnDetailChartSizeChanged;

            // BeforeZooming can cancel very narrow zooms and records the old X range for
            // OnZoomLast. Zoomed and Panned re-place the splitters after the view changes.
            this._detailChart.ViewXY.Zoomed += this.OnDetailChartZoomed;
            this._detailChart.ViewXY.BeforeZooming += this.OnDetailChartBeforeZooming;
            this._detailChart.ViewXY.Panned += this.OnDetailPanned;


            // --Themeable properties--
            this._detailChart.ChartBackground.GradientFill = GradientFill.Solid;
            this._detailChart.ViewXY.GraphBackground.GradientFill = GradientFill.Solid;
            this._detailChart.ViewXY.Border.Color = Colors.Transparent;

            // The statistics band is the first and only band added to the detail chart, so
            // Context_PropertyChanged can address it as Bands[0].
            this.CreateStatsWindow();

            // Put chart to bottom grid
            this._detailPanel.Content = this._detailChart;

            this._detailChart.EndUpdate();
        }

        private void OnDetailChartSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateSplitterPositions();
        }

        private void OnDetailChartLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateSplitterPositions();
        }
        /// <summary>
        ///  Get the series closest to the pointer position, only for visible series.
        /// </summary>
        private IChartableChannel GetClosestVisible(Point position)
        {
            // Every visible detail series is asked for its data point nearest the pointer pixel.
            // That point is converted back to pixels using the shared X axis and the series' own Y
            // axis, and the straight-line pixel distance is compared. For example, pointer
            // (100,50) and nearest point at (103,54) give distance 5. The Tag of the closest
            // series is returned. The result is null when no visible series yields a point or the
            // Tag is not an IChartableChannel.
            int closestSeriesIndex = -1;
            double distance = double.MaxValue;
            for (int i = 0; i < this._detailChart.ViewXY.PointLineSeries.Count; i++)
            {
                PointLineSeries ptSeries = this._detailChart.ViewXY.PointLineSeries[i];
                if (!ptSeries.Visible)
                {
                    continue;
                }

                // The pointer position is truncated to whole pixels before the lookup.
                if (ptSeries.SolveNearestDataPointByCoord((int)position.X, (int)position.Y, out double valueAtPositionX, out double valueYAtPosition, out int nearestDataPointIndex))
                {
                    // convert data point to coordinates
                    double xCoordOffset = this._detailChart.ViewXY.XAxes[0].ValueToCoord(valueAtPositionX);
                    // Each series can use a different Y axis. Converting through its own axis
                    // keeps all distances in screen pixels, so series with different value scales
                    // compare fairly.
                    double yCoordOffset = this._detailChart.ViewXY.YAxes[ptSeries.AssignYAxisIndex].ValueToCoord(valueYAtPosition);

                    // calculate distance from mouse location to series data point
                    double xDist = position.X - xCoordOffset;
                    double yDist = position.Y - yCoordOffset;
                    double nearestLength = Math.Sqrt(xDist * xDist + yDist * yDist);

                    if (nearestLength < distance)
                    {
                        closestSeriesIndex = i;
                        distance = nearestLength;
                    }
                }
            }

            if (closestSeriesIndex != -1)
            {
                if (this._detailChart.ViewXY.PointLineSeries[closestSeriesIndex].Tag is IChartableChannel chartData)
                {
                    return chartData;
                }
            }

            return null;
        }

        /// <summary>
        /// The range is pushed into the context only while its range window is off. While it is on,
        /// the statistics band owns the context range through OnStatsWindowChanged, and overview or
        /// zoom moves must not overwrite it.
        /// </summary>
        private void UpdateContextRange(double start, double end)
        {
            // Handle syncing with context View(s).
            if (this.DataContext is IChartDisplayContext ctx)
            {
                if (!ctx.RangeWindowEnable)
                {
                    ctx.SetRange(start, end);
                }
            }
        }

        /// <summary>
        /// The overview band has moved, so its range becomes the detail X range. The two values
        /// arrive in knob order and may be reversed after one knob is dragged past the other. Min
        /// and Max normalise them for the axis, while each marker keeps its own raw value. Marker
        /// labels round to whole seconds, so 12.6 shows as "13". Nothing happens after Dispose,
        /// when _detailChart is null.
        /// </summary>
        private void OnBandValuesChanged(object sender, ValuesChangedEventArgs e)
        {
            // We are syncing the Band that we use for the overview with the detail view.
            double element1 = e.NewBeginValue;
            double element2 = e.NewEndValue;

            if (this._detailChart != null)
            {
                this._detailChart.BeginUpdate();
                this._overviewChart.BeginUpdate();

                // We want to prevent the task of updating the band being responsible for off shooting more RangeChanged events.
                this._detailChart.ViewXY.XAxes[0].RangeChanged -= this.OnDetailRangeChange;

                // Set the Detail chart to our percent.
                double start = Math.Min(element1, element2);
                double end = Math.Max(element1, element2);
                this._detailChart.ViewXY.XAxes[0].SetRange(start, end);

                // Handle syncing with context View(s).
                UpdateContextRange(start, end);

                // This sets the position of the two event markers at the begining and end locations.
                if (this._overviewChart.ViewXY.ChartEventMarkers.Count > 0)
                {
                    this._overviewChart.ViewXY.ChartEventMarkers[0].XValue = element1;
                    this._overviewChart.ViewXY.ChartEventMarkers[1].XValue = element2;
                    this._overviewChart.ViewXY.ChartEventMarkers[0].Label.Text = element1.ToString("0");
                    this._overviewChart.ViewXY.ChartEventMarkers[1].Label.Text = element2.ToString("0");
                }

                this._detailChart.EndUpdate();
                this._overviewChart.EndUpdate();
                // The detail range handler is attached again only after both updates have ended,
                // so zoom and pan on the detail chart move the band again from here on.
                this._detailChart.ViewXY.XAxes[0].RangeChanged += this.OnDetailRangeChange;
            }
        }

        /// <summary>
        /// A zoom or pan on the detail X axis is mirrored onto the overview band and markers, and
        /// the context range is updated. Two handlers are detached for the duration. This handler
        /// is detached so its own SetRange does not re-enter it. OnBandValuesChanged is detached so
        /// moving the band does not set the detail range a second time. Both are attached again
        /// before EndUpdate.
        /// </summary>
        private void OnDetailRangeChange(object sender, RangeChangedEventArgs e)
        {
            // This is for only syncing the Band manipulation back to the detail chart.
            // It ONLY changes the band width not the data being visualized in the detail chart.
            if (this._detailChart != null && this._overviewChart != null && this._overviewChart.ViewXY.Bands.Count > 0)
            {
                this._detailChart.BeginUpdate();

                AxisX axis = this._detailChart.ViewXY.XAxes[0];
                // Cripple the Range changed event update for the Band.
                axis.RangeChanged -= this.OnDetailRangeChange;
                // The new range is applied explicitly while this handler is unsubscribed, so the
                // nested RangeChanged it may raise is not handled again.
                axis.SetRange(e.NewMin, e.NewMax);
                axis.RangeChanged += this.OnDetailRangeChange;

                // Move the events that will update the detail view.
                this._overviewChart.ViewXY.Bands[0].ValuesChanged -= this.OnBandValuesChanged;
                this.OverviewSelectRange(e.NewMin, e.NewMax);

                // Handle syncing with context View(s).
                UpdateContextRange(e.NewMin, e.NewMax);

                this._overviewChart.ViewXY.Bands[0].ValuesChanged += this.OnBandValuesChanged;

                this._detailChart.EndUpdate();
            }
        }

        /// <summary>
        /// Moves the band and both knobs to xMin..xMax without reordering; the caller passes the
        /// axis minimum and maximum, so xMin is not above xMax. Labels use the same whole-number
        /// format as OnBandValuesChanged. The guard only checks Bands; both markers come from
        /// CreateOverviewChart.
        /// </summary>
        private void OverviewSelectRange(double xMin, double xMax)
        {
            // This line changes the our band to get us ready to sync View actions.
            if (this._overviewChart != null && this._overviewChart.ViewXY.Bands.Count > 0)
            {
                this._overviewChart.BeginUpdate();
                // Using band for getting values for each axis that would be relative to % in mind.
                this._overviewChart.ViewXY.Bands[0].ValueBegin = xMin;
                this._overviewChart.ViewXY.Bands[0].ValueEnd = xMax;

                // Get the percentage range and apply it to labels.
                this._overviewChart.ViewXY.ChartEventMarkers[0].XValue = xMin;
                this._overviewChart.ViewXY.ChartEventMarkers[0].Label.Text = xMin.ToString("0");
                this._overviewChart.ViewXY.ChartEventMarkers[1].XValue = xMax;
                this._overviewChart.ViewXY.ChartEventMarkers[1].Label.Text = xMax.ToString("0");
                this._overviewChart.EndUpdate();
            }
        }

        /// <summary>
        /// The pointer's X pixel is turned into a time by GetTime. The result is NaN when the
        /// detail chart has no X axis, for example before a log is loaded.
        /// </summary>
        private void OnDetailMouseMove(object sender, MouseEventArgs e)
        {
            if (this.DataContext is IChartDisplayContext ctx)
            {
                ctx.PointerTime = this.GetTime(e.GetPosition(this._detailChart));
            }
        }

        /// <summary>
        /// Clears CurrentSampleAt on every plotted channel to -1 so no sample is shown as current.
        /// This happens only while _currTimeIndex is -1; OnDataContextChanged sets it to -1 right
        /// before the call. Each detail series' Tag is expected to be a ScalarChannel.
        /// </summary>
        private void ResetCurrentSamples()
        {
            if (this._currTimeIndex == -1)
            {
                // Clear the stored index values for indicator display
                foreach (PointLineSeries c in this._detailChart.ViewXY.PointLineSeries)
                {
                    (c.Tag as ScalarChannel).CurrentSampleAt = -1;
                }
            }
        }

        /// <summary>
        /// After a log's start time moves later, its channels hold fewer samples. Only the last
        /// Samples.Count points of each series are kept, and they are shifted left so the first
        /// kept point takes the old first X. For example, 10 points at X 0..9 with 7 samples left
        /// keep points 3..9, delta is 3, and their X becomes 0..6. Samples.Count must be at least 1
        /// and no more than the current point count.
        /// </summary>
        private void TruncateStart(LightningChartUltimate chart)
        {
            foreach (var c in chart.ViewXY.PointLineSeries)
            {
                var ch = c.Tag as ScalarChannel;
                if (ch != null)
                {
                    SeriesPoint[] newPoints = new SeriesPoint[ch.Samples.Count];
                    Array.Copy(c.Points, c.Points.Length - newPoints.Length, newPoints, 0, newPoints.Length);
                    double delta = newPoints[0].X - c.Points[0].X;
                    for (int i = 0; i < newPoints.Length; i++)
                    {
                        newPoints[i].X -= delta;
                        // Point is a value type, so the pattern variable is a copy. The shifted
                        // copy has to be written back into Tag to keep the original-value baseline
                        // used by smoothing and bump in step.
                        if (newPoints[i].Tag is Point orgPt)
                        {
                            orgPt.X -= delta;
                            newPoints[i].Tag = orgPt;
                        }
                    }

                    c.Points = newPoints;
                }
            }
        }

        /// <summary>
        /// After a log's end time moves earlier, only the first Samples.Count points of each scalar
        /// series are kept. Their X values stay unchanged. The sample count must not exceed the
        /// current point count.
        /// </summary>
        private void TruncateEnd(LightningChartUltimate chart)
        {
            foreach (var c in chart.ViewXY.PointLineSeries)
            {
                var ch = c.Tag as ScalarChannel;
                if (ch != null)
                {
                    SeriesPoint[] newPoints = new SeriesPoint[ch.Samples.Count];
                    Array.Copy(c.Points, 0, newPoints, 0, newPoints.Length);

                    c.Points = newPoints;
                }
            }
        }

        /// <summary>
        /// Applies a changed start time to both charts inside one batched update: trims their
        /// series, fits the X axes to the remaining data, and then sets the X range from the
        /// context times when the first detail series has points. Because the context range is set
        /// last, it is the range that stays. _currTimeIndex becomes 0, so a later
        /// ResetCurrentSamples will not clear sample indexes.
        /// </summary>
        private void AdjustStartPoint(double targetTime)
        {
            this._detailChart.BeginUpdate();
            this._overviewChart.BeginUpdate();

            TruncateStart(this._detailChart);
            TruncateStart(this._overviewChart);

            this.FitX(this._detailChart);
            this.FitX(this._overviewChart);

            if (this._detailChart.ViewXY.PointLineSeries.Count > 0
                && this._detailChart.ViewXY.PointLineSeries[0].PointCount > 0)
            {
                ScaleTimeAxis(this.DataContext as IChartDisplayContext);
            }

            this._currTimeIndex = 0;

            this._overviewChart.EndUpdate();
            this._detailChart.EndUpdate();
        }

        /// <summary>
        /// The same trimming as AdjustStartPoint, for the end of the log. Here the context range is
        /// applied first and FitX runs afterwards, so the fitted data range is the one left on the
        /// axes. The revert bounds from ScaleTimeAxis are kept.
        /// </summary>
        private void AdjustEndPoint(double targetTime)
        {
            this._detailChart.BeginUpdate();
            this._overviewChart.BeginUpdate();

            TruncateEnd(this._detailChart);
            TruncateEnd(this._overviewChart);


            if (this._detailChart.ViewXY.PointLineSeries.Count > 0
                && this._detailChart.ViewXY.PointLineSeries[0].PointCount > 0)
            {
                ScaleTimeAxis(this.DataContext as IChartDisplayContext);
            }

            this.FitX(this._detailChart);
            this.FitX(this._overviewChart);

            this._overviewChart.EndUpdate();
            this._detailChart.EndUpdate();
        }

        /// <summary>
        /// Restores the full view. The X range goes back to the context's time span on both charts.
        /// Y ranges are reset only for primary-log series (Index 0), because only those own a Y
        /// axis; series from compared logs draw on the same axis. The splitters are then placed
        /// again for the new scales.
        /// </summary>
        public void ResetZoom()
        {
            this._detailChart.BeginUpdate();
            this._overviewChart.BeginUpdate();

            ScaleTimeAxis(this.DataContext as IChartDisplayContext);
            foreach (var ser in this._detailChart.ViewXY.PointLineSeries)
            {
                if (ser.Tag is IChartableChannel ch && ch.Index == 0)
                {
                    this.ApplySeriesRange(ser);
                }
            }

            this.UpdateSplitterPositions();

            this._overviewChart.EndUpdate();
            this._detailChart.EndUpdate();
        }

        /// <summary>
        /// The old context is torn down first. Its change handlers are removed from the context,
        /// from each of its logs and channels, and from the filter views. Both charts and the
        /// cached point arrays are cleared. A new context is loaded only when it has a Primary log.
        /// The selection indexes are reset before LoadDatalog so no sample index from the previous
        /// data stays in use.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is IChartDisplayContext oldValue)
            {
                oldValue.PropertyChanged -= this.Context_PropertyChanged;

                // RemovePropChangEventSubsription skips null entries, so DataSet may contain empty
                // slots.
                for (int i = 0; i < oldValue.DataSet.Length; i++)
                {
                    this.RemovePropChangEventSubsription(oldValue.DataSet[i]);
                }

                this.RemoveFilterPropertyHandlers(this._previousViewCollectionFilter);
                // Clearing the remembered filter makes ApplyFiltering treat the next log's filter
                // as new, even if it is the same list object.
                this._previousViewCollectionFilter = null;

                this.ClearDetailChart();
                this.ClearOverviewChart();

                this._seriesPointArrayCollection?.Clear();
            }

            this.YieldToUI();

            if (e.NewValue is IChartDisplayContext newValue)
            {
                if (newValue.Primary != null)
                {
                    this._currTimeIndex = -1;
                    this._selectedSeriesIndex = -1;
                    this._stopWatch.Restart();
                    this.ResetCurrentSamples();
                    this._seriesPointArrayCollection?.Clear();
                    this.LoadDatalog();
                    return;
                }
            }
        }

        /// <summary>
        /// Moves the visible time window by shiftValue seconds and keeps its width; a negative
        /// value moves it left. The revert bounds move with it, so a range revert returns to the
        /// shifted window.
        /// </summary>
        private void Shift(double shiftValue)
        {
            ScaleTimeAxis(this._detailChart, this._detailChart.ViewXY.XAxes[0].Minimum + shiftValue,
                            this._detailChart.ViewXY.XAxes[0].Maximum + shiftValue);
        }

        /// <summary>
        /// This is the Excel time slider or log display that's external to the
        /// actual LightningChart control that modifies the current time to pair
        /// with the current row of data displayed on the chart's indicator.
        /// </summary>
        private void Context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only two context properties are handled here. SelectedTime moves the time cursor,
            // and pages the detail window when the new time falls outside it. RangeWindowEnable
            // shows or hides the statistics band. Both changes run inside one detail-chart update.
            if (sender is IChartDisplayContext ctx)
            {
                this._detailChart.BeginUpdate();

                if (e.PropertyName == "SelectedTime")
                {
                    // LineSeriesCursors[0] is the cursor created by UpdateDetailChart, so this
                    // path assumes a log has been loaded.
                    LineSeriesCursor c = this._detailChart.ViewXY.LineSeriesCursors[0];

                    // The direction is taken before the cursor moves, by comparing the new time
                    // with the cursor's current position.
                    var incrementingTime = ctx.SelectedTime > c.ValueAtXAxis;

                    // Set the indicator location
                    c.ValueAtXAxis = ctx.SelectedTime;

                    // The page size is PageFactor times the primary log's smallest sample
                    // interval, in seconds. For example, 100 ms gives 15 × 0.1 = 1.5 s. The shift
                    // is one page. A time further outside the window can still lie outside it
                    // after the shift.
                    if (ctx.SelectedTime > this._detailChart.ViewXY.XAxes[0].Maximum)
                    {
                        // The indicator is past the displayed section of data (by time)
                        // so we need to shift the displayed data, but only as far as is needed.
                        // Advance a page full of data
                        double shift = (incrementingTime ? 1 : -1) * PageFactor * (ctx.Primary.SmallestIntervalMs / 1000.0);
                        this.Shift(shift);
                    }
                    else if (ctx.SelectedTime < this._detailChart.ViewXY.XAxes[0].Minimum)
                    {
                        // The inidcator is before the displayed section of data (by time)
                        // Indicator moved back past the available displayed data time value

                        // Advance a page full of data
                        double shift = (incrementingTime ? 1 : -1) * PageFactor * (ctx.Primary.SmallestIntervalMs / 1000.0);
                        this.Shift(shift);
                    }
                }

                else if (e.PropertyName == "RangeWindowEnable")
                {
                    // Bands[0] of the detail chart is the statistics band from CreateStatsWindow.
                    if (this._detailChart.ViewXY.Bands.Count > 0)
                    {
                        var band = this._detailChart.ViewXY.Bands[0];
                        band.Visible = ctx.RangeWindowEnable;

                        // The first toggle of the range window seeds the band with the visible X
                        // range and clears _initialStatsView, whether the window is being turned
                        // on or off. After that, turning it off copies the visible X range into
                        // the context's range, and turning it on puts the band at the context's
                        // stored range.
                        if (ctx.RangeWindowEnable == false || this._initialStatsView)
                        {
                            if (this._initialStatsView)
                            {
                                band.SetValues(this._detailChart.ViewXY.XAxes[0].Minimum, this._detailChart.ViewXY.XAxes[0].Maximum);
                                this._initialStatsView = false;
                            }
                            else
                            {
                                ctx.RangeStartTime = this._detailChart.ViewXY.XAxes[0].Minimum;
                                ctx.RangeEndTime = this._detailChart.ViewXY.XAxes[0].Maximum;
                            }
                        }
                        else
                        {
                            band.SetValues(ctx.RangeStartTime, ctx.RangeEndTime);
                        }
                    }
                }

                this._detailChart.EndUpdate();
            }
        }

        /// <summary>
        /// Builds one point per sample. X is the sample's timestamp converted to chart seconds by
        /// ChartData.ToChartTimeSeconds using origin and timeOffset, and Y is the sample value. The
        /// same (x, y) is also stored as a Point in Tag. That Tag copy is the baseline read back by
        /// SmoothAdjacent, ResetSmooth and UpdateBump. The timeseries list needs at least as many
        /// entries as there are samples.
        /// </summary>
        private SeriesPoint[] CreateSeriesPoints(
            List<double> timeseries, ScalarChannel chDataSeries, uint timeOffset = 0, long origin = 0)
        {
            var points = new SeriesPoint[chDataSeries.Samples.Count];
            for (int index = 0; index < chDataSeries.Samples.Count; index++)
            {
                var x = ChartData.ToChartTimeSeconds(timeseries[index], origin, timeOffset);
                points[index] = new SeriesPoint(x, chDataSeries.Samples[index], new Point(x, chDataSeries.Samples[index]));
            }

            return points;
        }

        /// <summary>
        /// Finds an overview series by its Tag reference, or creates it when load is true and the
        /// point cache can load the channel. A primary-log channel (Index 0) gets its own hidden,
        /// non-scalable Y axis tagged with the channel. A channel from another log reuses the axis
        /// whose tagged channel has the same Id, so compared logs overlay the primary channel's
        /// scale. When no such axis exists yet, nothing is added and null is returned.
        /// </summary>
        private Arction.Wpf.Charting.SeriesXY.PointLineSeries GetOverViewPointLineSeries(IChartableChannel series, bool load = true)
        {
            PointLineSeries channelSeries = this._overviewChart.ViewXY.PointLineSeries.FirstOrDefault(item => item.Tag == series);
            if (channelSeries == null && load)
            {
                if (this._seriesPointArrayCollection.Load(series))
                {
                    AxisY axis;
                    if (series.Index == 0)
                    {
                        axis = new AxisY(this._overviewChart.ViewXY) { Tag = series, Visible = false, MouseScaling = false };
                        
                    }
                    else
                    {
                        axis = this._overviewChart.ViewXY.YAxes.Find(
                                    yAx =>
                                    {
                                        if (yAx.Tag is IChartableChannel c)
                                        {
                                            if (series.Id == c.Id)
                                            {
                                                return true;
                                            }
                                        }

                                        return false;
                                    });
                    }

                    // The primary channel must be loaded before its comparisons.
                    // LoadUnfilteredPointLineSeries does this by loading the Primary log before
                    // the other data sets.
                    if (axis != null)
                    {
                        if (series.Index == 0)
                        {
                            this._overviewChart.ViewXY.YAxes.Add(axis);
                        }

                        // Overview series are built with detail false, so they get no data-point
                        // markers.
                        channelSeries = this.NewPointLineSeries(series, this._overviewChart.ViewXY.XAxes[0], axis, this._seriesPointArrayCollection[series], false);
                        // Don't mouse highlight
                        channelSeries.MouseHighlight = MouseOverHighlight.None;
                        this._overviewChart.ViewXY.PointLineSeries.Add(channelSeries);
                        if (series.Index == 0)
                        {
                            // Only the primary channel sets the Y range. Comparison series draw on
                            // that axis, and GetRangeFromContext already widens the range to cover
                            // them.
                            this.ApplySeriesRange(channelSeries, axis);
                        }
                    }
                }
            }

            return channelSeries;
        }

        /// <summary>
        /// Clears the overview's Y axes, series and cursors. The X axis, band and knob markers are
        /// kept.
        /// </summary>
        private void UpdateOverviewChart(ChartData chartData)
        {
            this._overviewChart.BeginUpdate();

            this.ClearOverviewChart();

            this._overviewChart.EndUpdate();
        }

        /// <summary>
        /// Y-axis handlers are removed before the axes are cleared, so the discarded axes no longer
        /// call back into this control. The X axis and time cursor are removed too, so
        /// UpdateDetailChart must rebuild them before any series is added. Bands are not cleared,
        /// so the statistics band survives.
        /// </summary>
        private void ClearDetailChart()
        {
            this._detailChart.BeginUpdate();

            foreach (AxisY ay in this._detailChart.ViewXY.YAxes)
            {
                ay.RangeChanged -= this.YAxis_RangeChanged;
                ay.Title.MouseClick -= this.YAxis_Title_MouseClick;
            }

            this._detailChart.ViewXY.YAxes.Clear();
            this._detailChart.ViewXY.XAxes.Clear();
            this._detailChart.ViewXY.PointLineSeries.Clear();
            this._detailChart.ViewXY.LineSeriesCursors.Clear();

            this._detailChart.EndUpdate();
        }

        /// <summary>
        /// Unlike the detail chart, the overview keeps its X axis, band and markers; they are built
        /// once in CreateOverviewChart.
        /// </summary>
        private void ClearOverviewChart()
        {
            this._overviewChart.BeginUpdate();

            this._overviewChart.ViewXY.YAxes.Clear();
            this._overviewChart.ViewXY.PointLineSeries.Clear();
            this._overviewChart.ViewXY.LineSeriesCursors.Clear();

            this._overviewChart.EndUpdate();
        }

        /// <summary>
        /// Adds overview series for the channels of compareData, using point arrays that were built
        /// beforehand. Math channels with no samples are skipped. A channel is plotted only when a
        /// Y axis tagged with a channel of the same Id already exists. Each such channel must have
        /// an entry in seriesPointArrays, or the dictionary lookup throws.
        /// </summary>
        private void AddToChartOverview(ChartData compareData, Dictionary<IChartableChannel, SeriesPoint[]> seriesPointArrays)
        {
            var xAxis = this._overviewChart.ViewXY.XAxes[0];
            foreach (var item in compareData.Channels)
            {
                if (item is IChartableChannel channelData)
                {
                    if (channelData is ScalarMathChannel mathSeries)
                    {
                        if (mathSeries.Samples.Count <= 0)
                        {
                            continue;
                        }
                    }

                    AxisY axis = this._overviewChart.ViewXY.YAxes.Find(
                                    yAx =>
                                    {
                                        if (yAx.Tag is IChartableChannel series)
                                        {
                                            if (channelData.Id == series.Id)
                                            {
                                                return true;
                                            }
                                        }

                                        return false;
                                    });
                    if (axis != null)
                    {
                        PointLineSeries channelSeries = this.NewPointLineSeries(channelData, xAxis, axis, seriesPointArrays[channelData], false);
                        this._overviewChart.ViewXY.PointLineSeries.Add(channelSeries);
                    }
                }
            }
        }

        /// <summary>
        /// The detail-chart counterpart of AddToChartOverview. The same rules for the Y axis by Id
        /// and for empty math channels apply, and the series are built with detail true, so they
        /// get point markers.
        /// </summary>
        private void AddToChartDetail(ChartData compareData, Dictionary<IChartableChannel, SeriesPoint[]> seriesPointArrays)
        {
            var xAxis = this._detailChart.ViewXY.XAxes[0];
            foreach (var item in compareData.Channels)
            {
                if (item is IChartableChannel channelData)
                {
                    if (channelData is ScalarMathChannel mathSeries)
                    {
                        if (mathSeries.Samples.Count <= 0)
                        {
                            continue;
                        }
                    }

                    AxisY axis = this._detailChart.ViewXY.YAxes.Find(
                                    yAx =>
                                    {
                                        if (yAx.Tag is IChartableChannel series)
                                        {
                                            if (channelData.Id == series.Id)
                                            {
                                                return true;
                                            }
                                        }

                                        return false;
                                    });
                    if (axis != null)
                    {
                        PointLineSeries channelSeries = this.NewPointLineSeries(channelData, xAxis, axis, seriesPointArrays[channelData], true);
                        this._detailChart.ViewXY.PointLineSeries.Add(channelSeries);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an upward turquoise triangle marker at xValue, placed at the top of the series
        /// and centred horizontally, with its title hidden. The marker is only returned; the caller
        /// has to add it to the series.
        /// </summary>
        private SeriesEventMarker NewMarker(PointLineSeries series, double xValue)
        {
            SeriesMarkerPointShapeStyle style = new SeriesMarkerPointShapeStyle(
                null, SeriesMarkerPointShape.Triangle, Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Turquoise, 10, 10, 1, 0, 1,
                GradientFillPoint.Radial, Direction.Up, null);

            EventMarkerTitle markerTitle = new EventMarkerTitle(null)
            {
                Visible = false,
            };

            SeriesEventMarker marker = new SeriesEventMarker(series, style, SeriesEventMarkerVerticalPosition.Top, xValue, 0, markerTitle)
            {
                Visible = true,
                HorizontalPosition = SeriesEventMarkerHorizontalPosition.Middle,
            };

            return marker;
        }

        /// <summary>
        /// Every series starts hidden with its line off. SetVisibility turns it on later through
        /// the filter logic. The channel is stored in Tag, and every lookup in this control goes
        /// through that Tag. Weight and Color are read with .Value, so both must have values. Only
        /// detail series get 6×6 solid point markers, in the channel colour.
        /// </summary>
        private PointLineSeries NewPointLineSeries(IChartableChannel chartableChannel, AxisX xAxis, AxisY yAxis, SeriesPoint[] seriesPointArray, bool detail = true)
        {
            PointLineSeries series = new PointLineSeries(xAxis.OwnerView, xAxis, yAxis)
            {
                Tag = chartableChannel,
                CursorTrackEnabled = this.Settings.CursorTrack,
                LineVisible = false,
                Visible = false,
                ShowInLegendBox = false,
                MouseHighlight = this.Settings.MouseHighlightSeries ? MouseOverHighlight.SeriesLine : MouseOverHighlight.None,
            };

            series.LineStyle.Pattern = this.PritatiaLineStyleToArctionPattern(chartableChannel.LineStyle);
            series.LineStyle.Width = (float)(chartableChannel.Weight.Value);
            series.LineStyle.Color = chartableChannel.Color.Value;

            // The prepared point array is attached directly. Smoothing and bump work on the Points
            // array and use the original values kept in each point's Tag.
            series.Points = seriesPointArray;

            if (detail)
            {
                series.PointsVisible = this.Settings.ShowDataMarkers;
                series.PointStyle.Color1 = chartableChannel.Color.Value;
                series.PointStyle.GradientFill = GradientFillPoint.Solid;
                series.PointStyle.Height = 6;
                series.PointStyle.Width = 6;
            }

            // A null Smoothing counts as 0, and no smoothing is applied at creation in that case.
            if (chartableChannel.Smoothing.GetValueOrDefault() > 0)
            {
                this.ApplySmoothing(series);
            }

            return series;
        }

        /// <summary>
        /// Works like GetOverViewPointLineSeries, but a new primary axis here is fully styled. Its
        /// title is the label, with the units in brackets when they are not empty, for example
        /// "Boost (psi)". Title, axis line and nibs take the channel colour. Visibility follows
        /// AxisVisible, the side follows AxisOrientation, and range revert is enabled. Comparison
        /// channels reuse the primary axis that has the same channel Id.
        /// </summary>
        private PointLineSeries GetDetailPointLineSeries(IChartableChannel series, bool load = true)
        {
            PointLineSeries channelSeries = this._detailChart.ViewXY.PointLineSeries.FirstOrDefault(item => item.Tag == series);
            if (channelSeries == null && load)
            {
                this._stopWatch.Restart();
                if (this._seriesPointArrayCollection.Load(series))
                {
                    AxisY axis;
                    if (series.Index == 0)
                    {
                        axis = new AxisY(this._detailChart.ViewXY)
                        {
                            Tag = series,
                            Title =
                            {
                                Text =
                                series.Label + (!string.IsNullOrEmpty(series.Units) ? $" ({series.Units})" : string.Empty),
                            }
                        };
                        // Clicking the title moves the axis to the left or right side through
                        // YAxis_Title_MouseClick. The channel is stored in the title's Tag for
                        // that handler.
                        axis.Title.MouseClick += this.YAxis_Title_MouseClick;
                        axis.Title.Color = series.Color.Value;
                        axis.Title.MoveByMouse = false;
                        axis.Title.Shadow.Style = TextShadowStyle.Off;
                        axis.Title.Tag = series;
                        // The label colour is taken from the theme when the axis is created. Later
                        // theme switches recolour existing axes in ApplyDarkTheme or
                        // ApplyLightTheme.
                        axis.LabelsColor = this.Settings.Theme == ApperanceTheme.Dark ? Colors.White : Colors.Black;
                        axis.AxisColor = series.Color.Value;
                        axis.ScaleNibs.Color = series.Color.Value;

                        // Major grid lines for this axis
                        axis.MajorGrid.Visible = this.Settings.ShowYAxisGridLines;

                        // These are modified by the context menu items
                        axis.Visible = series.AxisVisible.GetValueOrDefault();
                        axis.ExplicitAutoPlacementSide = series.AxisOrientation.GetValueOrDefault();
                        axis.RangeRevertEnabled = true;

                        // A Y range change shifts the pixel position of that axis's values, so the
                        // splitter lines are placed again.
                        axis.RangeChanged += this.YAxis_RangeChanged;
                    }
                    else
                    {
                        axis = this._detailChart.ViewXY.YAxes.Find(
                                    yAx =>
                                    {
                                        if (yAx.Tag is IChartableChannel c)
                                        {
                                            if (series.Id == c.Id)
                                            {
                                                return true;
                                            }
                                        }

                                        return false;
                                    });
                    }

                    if (axis != null)
                    {
                        if (series.Index == 0)
                        {
                            this._detailChart.ViewXY.YAxes.Add(axis);
                        }

                        channelSeries = this.NewPointLineSeries(series, this._detailChart.ViewXY.XAxes[0], axis, this._seriesPointArrayCollection[series]);
                        this._detailChart.ViewXY.PointLineSeries.Add(channelSeries);
                        if (series.Index == 0)
                        {
                            this.ApplySeriesRange(channelSeries, axis);
                        }
                    }
                }
            }

            return channelSeries;
        }

        /// <summary>
        /// The statistics band starts hidden; the RangeWindowEnable branch of
        /// Context_PropertyChanged shows it. Its fill is the theme colour at alpha 35 of 255.
        /// Dragging it sends its begin and end values to the context through OnStatsWindowChanged.
        /// </summary>
        private void CreateStatsWindow()
        {
            // This is the band for displaying the statistics from min to max Y axis of the
            // detail chart X axis.
            Band windowBand = new Band
            {
                MouseHighlight = MouseOverHighlight.None,
                ShowInLegendBox = false,
                BorderWidth = 1,
                Visible = false,
            };

            Color themeColor = this.Settings.Theme == ApperanceTheme.Dark ? Colors.White : Colors.Black;
            windowBand.Fill.Color = Color.FromArgb(35, themeColor.R, themeColor.G, themeColor.B);
            windowBand.Title.Color = themeColor;
            windowBand.BorderColor = Colors.LightGray;
            windowBand.Fill.GradientColor = Colors.Transparent;
            windowBand.Fill.GradientFill = GradientFill.Solid;

            windowBand.ValuesChanged += this.OnStatsWindowChanged;

            // Clicks on the band are marked handled by OnStatsWindowMouseClick.
            windowBand.MouseClick += this.OnStatsWindowMouseClick;

            this._detailChart.ViewXY.Bands.Add(windowBand);
        }

        private void OnStatsWindowMouseClick(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The band's begin and end values go straight to the context without reordering.
        /// </summary>
        private void OnStatsWindowChanged(object sender, ValuesChangedEventArgs e)
        {
            if (this.DataContext is IChartDisplayContext context)
            {
                context.SetRange(e.NewBeginValue, e.NewEndValue);
            }
        }

        /// <summary>
        /// Rebuilds the detail chart's frame: a single X axis in seconds, with range revert and the
        /// theme grid setting, and the time cursor as LineSeriesCursors[0]. The cursor snaps to
        /// data points, and its position changes update each channel's CurrentSampleAt. Both must
        /// exist before series are created, because NewPointLineSeries is given XAxes[0].
        /// </summary>
        private void UpdateDetailChart(ChartData primaryChart)
        {
            this._detailChart.BeginUpdate();

            this.ClearDetailChart();

            AxisX xAxis = new AxisX(this._detailChart.ViewXY)
            {
                Title = { Text = "Time (sec)", MoveByMouse = false, Shadow = { Style = TextShadowStyle.Off } },
                MajorGrid = { Visible = this.Settings.ShowXAxisGridLines },
                ValueType = AxisValueType.Number,
                RangeRevertEnabled = true,
            };

            // The X-axis range handler is what mirrors detail zoom and pan onto the overview band.
            xAxis.RangeChanged += this.OnDetailRangeChange;

            LineSeriesCursor timeCursor = new LineSeriesCursor(this._detailChart.ViewXY, xAxis)
            {
                LineStyle = { Width = (float)this.Settings.CursorWidth },
                ThinHairCross = true,
                SnapToPoints = true,
                Style = CursorStyle.HorizontalLine,
                TrackPoint =
                {
                    Shape = Shape.RectangleRound,
                    Color1 = Colors.Transparent,
                    GradientFill = GradientFillPoint.Solid,
                    BorderColor = Colors.White,
                    BorderWidth = 1,
                    Width = 9,
                    Height = 9
                },
            };

            timeCursor.PositionChanged += this.CursorPositionChangedUx;

            this._detailChart.ViewXY.LineSeriesCursors.Add(timeCursor);

            this._detailChart.ViewXY.XAxes.Add(xAxis);

            this._detailChart.EndUpdate();
        }

        /// <summary>
        /// A left click puts the channel's axis on the left and a right click puts it on the right,
        /// through ChartData.ToggleAxisVisibility. Other buttons, and events that are not
        /// MouseButtonEventArgs, are ignored.
        /// </summary>
        private void YAxis_Title_MouseClick(object sender, MouseEventArgs e)
        {
            if (sender is AxisYTitle title)
            {
                if (title.Tag is IChartableChannel series)
                {
                    if (e is MouseButtonEventArgs args)
                    {
                        if (args.ChangedButton == MouseButton.Left)
                        {
                            ChartData.ToggleAxisVisibility(series, AxisOrientation.Left);
                        }
                        else if (args.ChangedButton == MouseButton.Right)
                        {
                            ChartData.ToggleAxisVisibility(series, AxisOrientation.Right);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a ScalarChannel with a context, the range starts from the channel's own statistics.
        /// When comparing, it is widened by the statistics of the channel with the same Id in each
        /// other log (DataSet[1] onwards), so one axis fits every compared trace. For example,
        /// primary 0..100 and a comparison of -5..80 give -5..100. The method returns false, with
        /// NaN outputs, when there is no context or the channel is not scalar.
        /// </summary>
        private bool GetRangeFromContext(IChartableChannel chartableSeries, out double min, out double max)
        {
            bool found = false;
            min = double.NaN;
            max = double.NaN;
            if (this.DataContext is IChartDisplayContext context)
            {
                if (chartableSeries is ScalarChannel c)
                {
                    found = true;
                    min = c.Statistics.Min;
                    max = c.Statistics.Max;
                    if (context.Comparing)
                    {
                        for (int index = 1; index < context.DataSet.Length; index++)
                        {
                            var log = context.DataSet[index];
                            if (log != null)
                            {
                                // A matching channel that is not a Channel<float> comes back as
                                // null and is skipped.
                                Channel<float> s = log.Channels.FirstOrDefault(
                                        (object item) =>
                                            {
                                                if (item is IChartableChannel series)
                                                {
                                                    if (series.Id == chartableSeries.Id)
                                                    {
                                                        return true;
                                                    }
                                                }

                                                return false;
                                            }) as Channel<float>;
                                if (s != null)
                                {
                                    min = Math.Min(min, s.Statistics.Min);
                                    max = Math.Max(max, s.Statistics.Max);
                                }
                            }
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// This control's maximum and minimum values for y axiis limits is stored in the channel.
        /// </summary>
        private void ApplySeriesRange(PointLineSeries lineSeries, AxisY yAxis = null)
        {
            // Without auto-scale, the channel's Min and Max are used, with 0 and 1 when unset.
            // AutoScale counts as on when null. Scalar channels then take the statistics range
            // across compared logs, and other channels take the min and max of the series' Y
            // values, which needs at least one point. A flat range is widened by 1 on each side,
            // so min = max = 5 becomes 4..6. The revert bounds are set to the same range.
            if (lineSeries.Tag is IChartableChannel chartableSeries)
            {
                double max;
                double min;
                max = chartableSeries.Max ?? 1.0;
                min = chartableSeries.Min ?? 0.0;

                if (chartableSeries.AutoScale ?? true)
                {
                    if (chartableSeries is ScalarChannel c)
                    {
                        if (!this.GetRangeFromContext(chartableSeries, out min, out max))
                        {
                            max = c.Statistics.Max;
                            min = c.Statistics.Min;
                        }
                    }
                    else
                    {
                        max = lineSeries.GetYValues().Max();
                        min = lineSeries.GetYValues().Min();
                    }
                }

                if (max - min == 0)
                {
                    min = min - 1.0;
                    max = max + 1.0;
                }

                // When no axis is passed, the series' own assigned Y axis in its owning view is
                // used.
                if (yAxis == null)
                {
                    yAxis = lineSeries.OwnerView.YAxes[lineSeries.AssignYAxisIndex];
                }

                yAxis.SetRange(min, max);
                yAxis.RangeRevertMaximum = max;
                yAxis.RangeRevertMinimum = min;
            }
        }

        /// <summary>
        /// Maps the channel line style to a chart pattern. Null, Solid and any value not listed
        /// give a solid line. SmallDot is drawn as DashDotDot.
        /// </summary>
        private LinePattern PritatiaLineStyleToArctionPattern(ChartLineStyle? chartLineStyle)
        {
            if (chartLineStyle != null)
            {
                switch (chartLineStyle)
                {
                    case ChartLineStyle.Solid:
                        break;

                    case ChartLineStyle.Dash:
                        return LinePattern.Dash;

                    case ChartLineStyle.Dot:
                        return LinePattern.Dot;

                    case ChartLineStyle.DashDot:
                        return LinePattern.DashDot;

                    case ChartLineStyle.SmallDot:
                        return LinePattern.DashDotDot;
                }
            }
            return LinePattern.Solid;
        }

        /// <summary>
        /// The number of smallest sample intervals that make up one page. It sets the size of the
        /// page shift in Context_PropertyChanged and the step of Page Up and Page Down in
        /// SelectNextPoint.
        /// </summary>
        private const int PageFactor = 15;

        /// <summary>
        /// An event that reports the range the axis already has is ignored. Otherwise the splitters
        /// are placed again, because their values are tied to this axis's scale.
        /// </summary>
        private void YAxis_RangeChanged(object sender, RangeChangedEventArgs e)
        {
            // Check to see if anything changed
            if (e.Axis.Minimum == e.NewMin && e.Axis.Maximum == e.NewMax)
            {
                return;
            }

            this.UpdateSplitterPositions();
        }

        /// <summary>
        /// This algorithm does a linear fit for each point using the specified number of adjacent points.
        /// </summary>
        private void SmoothAdjacent(PointLineSeries ptLnSeries, int m)
        {
            // For safety: in every case if (m < 3) don't do nothing...
            if (m < 3)
            {
                return;
            }

            // make sure that m is always an uneven number!
            if (m % 2 == 0)
            {
                // An even width is raised to the next odd number so the window centres on the
                // point, for example 4 becomes 5. Widths below 3 return earlier without changes.
                m++;
            }

            // end_point is the half-width of the window. With m = 5 it is 2, so point i averages
            // points i-2 through i+2. The first and last end_point points are never changed.
            int end_point = (m - 1) / 2;

            SeriesPoint[] points = ptLnSeries.Points;
            for (int i = end_point; i < points.Length - end_point; i++)
            {
                double avg_y = 0.0;

                for (int j = i - end_point; j <= i + end_point; j++)
                {
                    // Only the original Y values kept in Tag are averaged. Values already smoothed
                    // in this pass, or in earlier passes, do not feed back. For example, originals
                    // 1,2,3,4,5 with m = 3 give 1,2,3,4,5: each middle point equals its
                    // neighbours' mean.
                    if (points[j].Tag is Point oiginal)
                    {
                        avg_y += oiginal.Y;
                    }
                }

                points[i].Y = avg_y / m;
            }

            // The edited array is assigned back to the series after its elements were changed in
            // place.
            ptLnSeries.Points = points;
        }

        /// <summary>
        /// Restores every point's Y from the original kept in Tag. Points without a Point tag keep
        /// their current Y.
        /// </summary>
        private void ResetSmooth(PointLineSeries ptLnSeries)
        {
            SeriesPoint[] points = ptLnSeries.Points;
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].Tag is Point oiginal)
                {
                    points[i].Y = oiginal.Y;
                }
            }

            ptLnSeries.Points = points;
        }

        /// <summary>
        /// A smoothing strength s averages a window of 2s+1 points, so s = 2 uses 5 points. A
        /// strength of 0 restores the original values. A negative or null strength leaves the
        /// series as it is. Smoothing always starts from the originals in Tag, so lowering the
        /// strength does not stack on the earlier result.
        /// </summary>
        private void ApplySmoothing(PointLineSeries ptLnSeries)
        {
            if (ptLnSeries.Tag is IChartableChannel chartDataSeries)
            {
                if (chartDataSeries.Smoothing.HasValue)
                {
                    int _smoothingStrength = chartDataSeries.Smoothing.Value;
                    if (_smoothingStrength == 0)
                    {
                        this.ResetSmooth(ptLnSeries);
                        return;
                    }

                    if (_smoothingStrength > 0)
                    {
                        int _smoothAdjacentCount = _smoothingStrength * 2 + 1;
                        this.SmoothAdjacent(ptLnSeries, _smoothAdjacentCount);
                    }
                }
            }
        }

        /// <summary>
        /// Moves every detail series of the changed log sideways, by BumpPosition steps of the
        /// primary log's smallest interval. For example, a 50 ms interval and a bump of 3 shift X
        /// by 0.15 s from the original X kept in Tag, so repeated bumps do not add up. A series is
        /// matched through its channel's Index against the log's Index. Without a context nothing
        /// moves, and the overview series are not shifted.
        /// </summary>
        private void UpdateBump(ChartData chartData)
        {
            double interval = 1;
            if (this.DataContext is IChartDisplayContext chartContext)
            {
                interval = chartContext.Primary.SmallestIntervalMs;
            }
            else
            {
                return;
            }

            foreach (var ptLnSeries in this._detailChart.ViewXY.PointLineSeries)
            {
                if (ptLnSeries.Tag is IChartableChannel chartSeries)
                {
                    if (chartSeries.Index == chartData.Index)
                    {
                        SeriesPoint[] points = ptLnSeries.Points;
                        for (int i = 0; i < points.Length; i++)
                        {
                            double x = points[i].X;
                            // Processing stops at the first point that has no original Point in
                            // its Tag.
                            if (points[i].Tag is Point orgPt)
                            {
                                x = orgPt.X;
                            }
                            else
                            {
                                return;
                            }

                            points[i].X = x + interval * chartData.BumpPosition / 1000.0;
                        }

                        ptLnSeries.Points = points;
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in LoadDatalog for one log and all channels of its
        /// sources. A null log is skipped.
        /// </summary>
        private void RemovePropChangEventSubsription(ChartData datalog)
        {

            if (datalog != null)
            {
                datalog.PropertyChanged -= this.ChartData_PropertyChanged;
                foreach (var source in datalog.Sources)
                {
                    foreach (var series in source.Channels)
                    {
                        series.PropertyChanged -= this.ChannelSeries_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Recolours both backgrounds, the time cursor (white at alpha 200), the first X axis and
        /// the Y axes that exist now. Y axes created later only get their label colour from the
        /// theme, which GetDetailPointLineSeries sets at creation.
        /// </summary>
        private void ApplyDarkTheme()
        {
            this._detailChart.BeginUpdate();
            this._overviewChart.BeginUpdate();

            this._detailChart.ChartBackground.Color = Colors.Black;
            this._detailChart.ViewXY.GraphBackground.Color = Colors.Black;

            this._overviewChart.ChartBackground.Color = Colors.Black;
            this._overviewChart.ViewXY.GraphBackground.Color = Colors.Black;

            // Update single sereies of the indicator cursor.
            if (this._detailChart.ViewXY.LineSeriesCursors.Count > 0)
            {
                this._detailChart.ViewXY.LineSeriesCursors[0].LineStyle.Color = Color.FromArgb(200, 255, 255, 255);
            }

            if (this._detailChart.ViewXY.XAxes.Count > 0)
            {
                AxisX xAxis = this._detailChart.ViewXY.XAxes[0];
                xAxis.AxisColor = Colors.Gray;
                xAxis.ScaleNibs.Color = Colors.Gray;
                xAxis.LabelsColor = Colors.White;
                xAxis.Title.Color = Colors.Gray;
                xAxis.MajorDivTickStyle.Color = Colors.White;
                xAxis.MajorGrid.Color = Colors.Gray;
                xAxis.MinorDivTickStyle.Color = Colors.White;
            }

            foreach (AxisY yAxis in this._detailChart.ViewXY.YAxes)
            {
                yAxis.LabelsColor = Colors.White;
                yAxis.MajorDivTickStyle.Color = Colors.White;
                yAxis.MajorGrid.Color = Colors.Gray;
                yAxis.MinorDivTickStyle.Color = Colors.White;
            }

            this._detailChart.EndUpdate();
            this._overviewChart.EndUpdate();
        }

        /// <summary>
        /// Mirror of ApplyDarkTheme with white backgrounds, a black cursor at alpha 200, blue
        /// X-axis lines and title, and black labels, ticks and grids.
        /// </summary>
        private void ApplyLightTheme()
        {
            this._detailChart.BeginUpdate();
            this._overviewChart.BeginUpdate();

            this._detailChart.ChartBackground.Color = Colors.White;
            this._detailChart.ViewXY.GraphBackground.Color = Colors.White;

            this._overviewChart.ChartBackground.Color = Colors.White;
            this._overviewChart.ViewXY.GraphBackground.Color = Colors.White;

            // Update single sereies of the indicator cursor.
            if (this._detailChart.ViewXY.LineSeriesCursors.Count > 0)
            {
                this._detailChart.ViewXY.LineSeriesCursors[0].LineStyle.Color = Color.FromArgb(200, 0, 0, 0);
            }

            if (this._detailChart.ViewXY.XAxes.Count > 0)
            {
                AxisX xAxis = this._detailChart.ViewXY.XAxes[0];
                xAxis.AxisColor = Colors.Blue;
                xAxis.ScaleNibs.Color = Colors.Blue;
                xAxis.LabelsColor = Colors.Black;
                xAxis.Title.Color = Colors.Blue;
                xAxis.MajorDivTickStyle.Color = Colors.Black;
                xAxis.MajorGrid.Color = Colors.Black;
                xAxis.MinorDivTickStyle.Color = Colors.Black;
            }

            foreach (AxisY yAxis in this._detailChart.ViewXY.YAxes)
            {
                yAxis.LabelsColor = Colors.Black;
                yAxis.MajorDivTickStyle.Color = Colors.Black;
                yAxis.MajorGrid.Color = Colors.Black;
                yAxis.MinorDivTickStyle.Color = Colors.Black;
            }

            this._detailChart.EndUpdate();
            this._overviewChart.EndUpdate();
        }

        /// <summary>
        /// The number of panels is the highest Group among expanded views. Groups are numbered from
        /// 0, so highest Group g needs g+1 segments. Every Y axis is first moved back to segment 0,
        /// and the old splitters are unsubscribed and removed. With no group above 0, the layout
        /// goes back to a single normal area. Otherwise the segments get equal heights.
        /// </summary>
        private void CreateSegmentsForPanels(ChartData chartData)
        {
            // Calculate the number of panels we need, reserving the last one as the group all
            int groupCount = 0;
            foreach (var view in chartData.Filter)
            {
                if (view.Visibility == ChartView.Status_Expanded)
                {
                    if (groupCount < view.Group)
                    {
                        groupCount = view.Group;
                    }
                }
            }

            ViewXY view2 = this._detailChart.ViewXY;

            for (int i = 0; i < view2.YAxes.Count; i++)
            {
                view2.YAxes[i].SegmentIndex = 0;
            }

            view2.AxisLayout.Segments.Clear();
            foreach (ConstantLine splitterLine in view2.ConstantLines)
            {
                splitterLine.MouseUp -= this.splitter_MouseUp;
            }

            view2.ConstantLines.Clear();

            if (groupCount == 0)
            {
                view2.AxisLayout.YAxesLayout = YAxesLayout.Normal;
                return;
            }

            view2.AxisLayout.YAxesLayout = YAxesLayout.Segmented;

            // InitialBounds splits segments
            for (int i = 0; i < groupCount + 1; i++)
            {
                YAxisSegment seg1 = new YAxisSegment(view2.AxisLayout);
                // The division is done on integers before the cast, so heights are whole numbers.
                // For example, three segments get 33 each and seven get 14 each.
                seg1.Height = (double)(100 / (groupCount + 1));
                view2.AxisLayout.SegmentsGap = 10;
                view2.AxisLayout.Segments.Add(seg1);
            }
        }

        /// <summary>
        /// Adds one thick splitter line between each pair of neighbouring segments, but only where
        /// the upper-index segment i has Y axes. The line is bound to the first axis in that
        /// segment, and Tag holds i for UpdateSplitterPositions. The lines cannot be dragged. They
        /// start just below the axis minimum until UpdateSplitterPositions places them in the gap.
        /// Existing lines are not removed here, so CreateSegmentsForPanels has to run first.
        /// </summary>
        private void CreateSplittersForNewPanels()
        {
            ViewXY viewXY = this._detailChart.ViewXY;

            for (int i = 0; i < viewXY.AxisLayout.Segments.Count - 1; i++)
            {
                var yAxesInSegment = viewXY.GetYAxesInSegment(i);
                if (yAxesInSegment.Count > 0)
                {
                    var line = new ConstantLine(viewXY, this._detailChart.ViewXY.XAxes[0], yAxesInSegment[0])
                    {
                        Tag = i, // Index of the segment below the divider
                        MoveByMouse = false,
                        MouseInteraction = false,
                        IncludeInAutoFit = false,
                        ShowInLegendBox = false,
                        LineStyle =
                        {
                            Color = this.Settings.Theme == ApperanceTheme.Dark ? Colors.White : Colors.Black,
                            Width = 5
                        }
                    };

                    line.MouseUp += this.splitter_MouseUp;

                    line.Value = yAxesInSegment[0].Minimum - 1;

                    viewXY.ConstantLines.Add(line);
                }
            }
        }

        /// <summary>
        /// Each splitter is placed at the pixel midpoint between the bottom of its segment and the
        /// top of the next one. That pixel is then converted to a value on the line's own Y axis.
        /// For example, a bottom at 200 px and a next top at 210 px put the line at 205 px. Every
        /// constant line in the detail view must carry an int segment index in Tag, with a segment
        /// after it.
        /// </summary>
        private void UpdateSplitterPositions()
        {
            this._detailChart.BeginUpdate();
            ViewXY viewXY = this._detailChart.ViewXY;
            GraphSegmentInfo gsi = viewXY.GetGraphSegmentInfo();

            foreach (var splitterLine in viewXY.ConstantLines)
            {
                var segmentIndex = (int)splitterLine.Tag;
                var yAxis = viewXY.YAxes[splitterLine.AssignYAxisIndex];
                Single coord = (gsi.SegmentBottoms[segmentIndex] + gsi.SegmentTops[segmentIndex + 1]) / 2f;
                double value = 0.0;
                yAxis.CoordToValue(coord, out value);
                splitterLine.Value = value;
            }

            this._detailChart.EndUpdate();
        }

        /// <summary>
        /// After moving a splitterline, refresh the chart to get correct tracking and
        /// cursor positions
        /// </summary>
        private void splitter_MouseUp(object sender, MouseEventArgs e)
        {
            // Refresh all the cursors and tracks
            this._detailChart.BeginUpdate();
            // An empty update pair is enough to make the chart recompute cursor tracking after the
            // mouse is released over a splitter.
            this._detailChart.EndUpdate();
        }

        /// <summary>
        /// Unsubscribes View_PropertyChanged from every view in the list that raises change events.
        /// A null list does nothing.
        /// </summary>
        private void RemoveFilterPropertyHandlers(IList<IChartView> filter)
        {
            if (filter != null)
            {
                foreach (var view in filter)
                {
                    if (view is INotifyPropertyChanged v)
                    {
                        v.PropertyChanged -= this.View_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the series and its line together. In the detail chart, a primary channel (Index 0)
        /// owns its Y axis, so the axis is shown only when the series is visible and AxisVisible is
        /// set. Comparison series and overview series leave their axes as they are; overview axes
        /// stay hidden.
        /// </summary>
        private void SetVisibility(PointLineSeries series, bool visible, bool groupAxisDependency = true)
        {
            series.LineVisible = visible;
            series.Visible = visible;
            if (this._overviewChart != series.OwnerView.OwnerChart)
            {
                var chartableChannel = series.Tag as IChartableChannel;
                bool axisVisible = visible && chartableChannel.AxisVisible.GetValueOrDefault();
                if (chartableChannel.Index == 0)
                {
                    series.OwnerView.YAxes[series.AssignYAxisIndex].Visible = axisVisible;
                }
            }
        }

        /// <summary>
        /// Applies one visibility to every series in the list, in either chart.
        /// </summary>
        private void SetSeriesVisibility(List<PointLineSeries> seriesCollection, bool visible)
        {
            for (int i = 0; i < seriesCollection.Count; i++)
            {
                this.SetVisibility(seriesCollection[i], visible, false);
            }
        }

        /// <summary>
        /// Sets up the metadata for how the channels are grouped, and which signals are in which axes
        /// </summary>
        private void ApplyFilterViewToSeries(List<PointLineSeries> seriesCollection, IChartView view, bool useSegments)
        {
            // Only expanded views do anything, so channels listed only in collapsed views stay
            // hidden after ApplyFiltering hides everything. Each matching series takes its
            // channel's Visible flag, where null means visible. In the detail chart its axis is
            // moved to the view's Group segment. Without comparison there is one series per Id, so
            // the search stops at the first match. When comparing, every log's series with that Id
            // is updated.
            if (view.Visibility == ChartView.Status_Expanded)
            {
                foreach (var channel in view.Channels)
                {
                    for (int i = 0; i < seriesCollection.Count; i++)
                    {
                        if (seriesCollection[i].Tag is IChartableChannel chartSeries)
                        {
                            if (chartSeries.Id == channel.Id)
                            {
                                this.SetVisibility(seriesCollection[i], chartSeries.Visible ?? true);
                                if (useSegments)
                                {
                                    seriesCollection[i].OwnerView.YAxes[seriesCollection[i].AssignYAxisIndex].SegmentIndex = view.Group;
                                }
                                if (!this.IsComparing)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The filter is compared by reference with the one applied last, and an identical list
        /// does nothing. A new filter moves the view subscriptions to it and rebuilds the segments.
        /// All series are hidden, the series for expanded channels are loaded, each view is
        /// applied, and the splitters are rebuilt and placed. Hiding before loading matters: newly
        /// loaded series also start hidden, so only the views' rules decide what is shown. Without
        /// a filter, every loaded series is shown.
        /// </summary>
        private void ApplyFiltering(IList<IChartView> oldFilter)
        {
            if (!(this.DataContext is IChartDisplayContext context))
            {
                return;
            }

            if (context.Primary.Filter == oldFilter)
            {
                return;
            }

            this._detailChart.BeginUpdate();
            this._overviewChart.BeginUpdate();

            this.RemoveFilterPropertyHandlers(this._previousViewCollectionFilter);
            this._previousViewCollectionFilter = context.Primary.Filter;
            if (context.Primary.Filter != null)
            {
                foreach (var view in context.Primary.Filter)
                {
                    if (view is INotifyPropertyChanged v)
                    {
                        v.PropertyChanged += this.View_PropertyChanged;
                    }
                }

                this.CreateSegmentsForPanels(context.Primary);

                this.SetSeriesVisibility(this._detailChart.ViewXY.PointLineSeries, false);
                this.SetSeriesVisibility(this._overviewChart.ViewXY.PointLineSeries, false);

                this.LoadUnfilteredPointLineSeries();

                foreach (var view in context.Primary.Filter)
                {
                    this.ApplyFilterViewToSeries(this._detailChart.ViewXY.PointLineSeries, view, true);
                    this.ApplyFilterViewToSeries(this._overviewChart.ViewXY.PointLineSeries, view, false);
                }

                this.CreateSplittersForNewPanels();
                this.UpdateSplitterPositions();
            }
            else
            {
                this.SetSeriesVisibility(this._detailChart.ViewXY.PointLineSeries, true);
                this.SetSeriesVisibility(this._overviewChart.ViewXY.PointLineSeries, true);
            }

            this._detailChart.EndUpdate();
            this._overviewChart.EndUpdate();
        }

        /// <summary>
        /// For each channel of the log, detail and overview series are created when some expanded
        /// view lists the channel's Id. Series that already exist are only looked up. The loop
        /// stops at the first view that matches. The filter must not be null.
        /// </summary>
        private void LoadUnfilteredPointLineSeries(ChartData chart, IList<IChartView> filter)
        {
            for (int index = 0; index < chart.Channels.Count; index++)
            {
                var series = chart.Channels[index] as IChartableChannel;
                foreach (var view in filter)
                {
                    if (view.Visibility == ChartView.Status_Expanded)
                    {
                        bool found = false;
                        foreach (var channel in view.Channels)
                        {
                            if (series.Id == channel.Id)
                            {
                                this.GetDetailPointLineSeries(series);
                                this.GetOverViewPointLineSeries(series);
                                found = true;
                            }
                        }

                        if (found)
                        {
                            break;
                        }
                    }
                }
            }
        }

        private void LoadUnfilteredPointLineSeries()
        {
            if (!(this.DataContext is IChartDisplayContext context))
            {
                return;
            }

            // The primary log is loaded first, because comparison channels can only attach to Y
            // axes created for primary channels with the same Id.
            this.LoadUnfilteredPointLineSeries(context.Primary, context.Primary.Filter);



            if (context.Comparing)
            {
                for (int dataSetIndex = 1;
                        dataSetIndex < context.DataSet.Length;
                        dataSetIndex++)
                {
                    var dataLog = context.DataSet[dataSetIndex];
                    if (dataLog != null)
                    {
                        this.LoadUnfilteredPointLineSeries(dataLog, context.Primary.Filter);
                    }
                }
            }

            // When no view selects any channel, the primary log's first channel is loaded so the
            // detail chart has at least one series and axis.
            if (this._detailChart.ViewXY.PointLineSeries.Count == 0)
            {
                if (context.Primary.Channels.Count > 0)
                {
                    this.GetDetailPointLineSeries(context.Primary.Channels[0] as IChartableChannel);
                    this.GetOverViewPointLineSeries(context.Primary.Channels[0] as IChartableChannel);
                }
            }
        }

        /// <summary>
        /// False when no context is set. Used by the filter code to decide whether one series per
        /// channel Id, or one per log, has to be updated.
        /// </summary>
        public bool IsComparing
        {
            get
            {
                if (this.DataContext is IChartDisplayContext context)
                {
                    return context.Comparing;
                }

                return false;
            }
        }

        /// <summary>
        /// Filter, BumpPosition, ZeroTimeOffsetMs, StartTimeMs and EndTimeMs changes are acted on
        /// only for the log with Index 0. A filter change is applied only when that log is the
        /// context's Primary. For any other log, only BumpPosition is handled.
        /// </summary>
        private void ChartData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var chartData = sender as ChartData;
            if (chartData != null)
            {
                if (chartData.Index == 0)
                {
                    if (e.PropertyName == nameof(ChartData.Filter))
                    {
                        var context = this.DataContext as IChartDisplayContext;
                        if (context != null)
                        {
                            if (context.Primary == chartData)
                            {
                                this.ApplyFiltering(this._previousViewCollectionFilter);
                            }
                        }
                    }

                    if (e.PropertyName == nameof(ChartData.BumpPosition))
                    {
                        this.UpdateBump(chartData);
                    }
                    else if (e.PropertyName == nameof(ChartData.ZeroTimeOffsetMs))
                    {
                        this.AdjustZeroTime(chartData);
                    }
                    else if (e.PropertyName == nameof(ChartData.StartTimeMs))
                    {
                        this.AdjustStartPoint(chartData.StartTimeMs);
                    }
                    else if (e.PropertyName == nameof(ChartData.EndTimeMs))
                    {
                        this.AdjustEndPoint(chartData.EndTimeMs);
                    }
                }
                else
                {
                    if (e.PropertyName == nameof(ChartData.BumpPosition))
                    {
                        this.UpdateBump(chartData);
                    }
                }
            }
        }

        /// <summary>
        /// Fits the chart's first X axis to its data, passing noCache through. The out result is
        /// discarded. A chart without a view or X axis is left alone.
        /// </summary>
        private void FitX(LightningChartUltimate chart, bool noCache = true)
        {
            ViewXY viewXY = chart.ViewXY;
            if (viewXY != null)
            {
                if (viewXY.XAxes.Count > 0)
                {
                    viewXY.XAxes[0].Fit(out _, noCache);
                }
            }
        }

        /// <summary>
        /// Recomputes X for the detail series of the changed log from its source timestamps,
        /// converted by the log's ToChartTimeSeconds. The original X kept in Tag is updated too, so
        /// smoothing and bump start from the new times. The timestamp count must equal the series'
        /// point count, or an exception is thrown. Overview series keep their points; only their X
        /// axis is fitted again.
        /// </summary>
        private void AdjustZeroTime(ChartData changedChartData)
        {
            this._detailChart.BeginUpdate();

            for (int i = 0; i < this._detailChart.ViewXY.PointLineSeries.Count; i++)
            {
                SeriesPoint[] points = this._detailChart.ViewXY.PointLineSeries[i].Points;
                var scalarChannel = this._detailChart.ViewXY.PointLineSeries[i].Tag as ScalarChannel;
                // Only the series of the log whose zero time changed are moved, as in UpdateBump.
                if (scalarChannel.Index != changedChartData.Index)
                {
                    continue;
                }

                var datasetTimestamps = changedChartData.SourceTimeSeries[scalarChannel.Source.Id];

                if (datasetTimestamps.Count != points.Length)
                {
                    throw new Exception("TODO..");
                }
                for (int pointIndex = 0; pointIndex < points.Length; pointIndex++)
                {
                    var x = changedChartData.ToChartTimeSeconds(
                                                datasetTimestamps[pointIndex]);
                    points[pointIndex].X = x;

                    if (points[pointIndex].Tag is Point point)
                    {
                        point.X = x;
                        points[pointIndex].Tag = point;
                    }
                }
            }

            this.FitX(this._detailChart);

            this._detailChart.EndUpdate();

            this._overviewChart.BeginUpdate();

            this.FitX(this._overviewChart);

            this._overviewChart.EndUpdate();
        }

        /// <summary>
        /// When a view expands, its channels go back to their own Visible flag (null means
        /// visible). When it collapses, they are hidden. Without comparison, only the first series
        /// with a matching Id is updated.
        /// </summary>
        private void PropViewVisibilityChanged(List<PointLineSeries> seriesCollection, IChartView changedView)
        {
            var visible = changedView.Visibility == ChartView.Status_Expanded;
            foreach (var channel in changedView.Channels)
            {
                for (int i = 0; i < seriesCollection.Count; i++)
                {
                    if (seriesCollection[i].Tag is IChartableChannel chartSeries)
                    {
                        if (chartSeries.Id == channel.Id)
                        {
                            this.SetVisibility(seriesCollection[i], visible ? chartSeries.Visible ?? true : false, false);
                            if (!this.IsComparing)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A Group change rebuilds the segments and reassigns each listed channel's detail Y axis
        /// to its view's Group, then rebuilds the splitters. Only the first detail series per Id is
        /// used here, because comparison series share that axis. A Visibility change to expanded
        /// first loads any series that were never created, then shows or hides the view's channels
        /// in both charts.
        /// </summary>
        private void View_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var view = sender as IChartView;
            if (view != null)
            {
                var context = this.DataContext as IChartDisplayContext;
                if (context != null)
                {
                    this._detailChart.BeginUpdate();
                    this._overviewChart.BeginUpdate();

                    if (e.PropertyName == nameof(IChartView.Group))
                    {
                        this.CreateSegmentsForPanels(context.Primary);
                        foreach (var v in context.Primary.Filter)
                        {
                            if (v.Visibility == ChartView.Status_Expanded)
                            {
                                foreach (var c in v.Channels)
                                {
                                    foreach (PointLineSeries s in this._detailChart.ViewXY.PointLineSeries)
                                    {
                                        if (s.Tag is IChartableChannel series)
                                        {
                                            if (series.Id == c.Id)
                                            {
                                                this._detailChart.ViewXY.YAxes[s.AssignYAxisIndex].SegmentIndex = v.Group;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        this.CreateSplittersForNewPanels();
                    }
                    else if (e.PropertyName == nameof(IChartView.Visibility))
                    {
                        if (view.Visibility == ChartView.Status_Expanded)
                        {
                            this.LoadUnfilteredPointLineSeries();
                        }

                        this.PropViewVisibilityChanged(this._detailChart.ViewXY.PointLineSeries, view);
                        this.PropViewVisibilityChanged(this._overviewChart.ViewXY.PointLineSeries, view);
                    }

                    this._detailChart.EndUpdate();
                    this._overviewChart.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Each setting is applied to the charts as it changes. Most only touch the detail chart.
        /// The theme recolours both charts. The cursor width change expects the time cursor,
        /// LineSeriesCursors[0], to exist.
        /// </summary>
        private void ChartSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is IChartSettings settings)
            {
                this._detailChart.BeginUpdate();
                this._overviewChart.BeginUpdate();

                if (e.PropertyName == nameof(IChartSettings.Theme))
                {
                    if (settings.Theme == ApperanceTheme.Dark)
                    {
                        this.ApplyDarkTheme();
                    }
                    else
                    {
                        this.ApplyLightTheme();
                    }
                }
                else if (e.PropertyName == nameof(IChartSettings.ShowDataMarkers))
                {
                    foreach (PointLineSeries s in this._detailChart.ViewXY.PointLineSeries)
                    {
                        s.PointsVisible = settings.ShowDataMarkers;
                    }
                }
                else if (e.PropertyName == nameof(IChartSettings.ShowYAxisGridLines))
                {
                    foreach (AxisY yAxis in this._detailChart.ViewXY.YAxes)
                    {
                        yAxis.MajorGrid.Visible = settings.ShowYAxisGridLines;
                    }
                }
                else if (e.PropertyName == nameof(IChartSettings.ShowXAxisGridLines))
                {
                    if (this._detailChart.ViewXY.XAxes.Count > 0)
                    {
                        this._detailChart.ViewXY.XAxes[0].MajorGrid.Visible = settings.ShowXAxisGridLines;
                    }
                }
                else if (e.PropertyName == nameof(IChartSettings.CursorWidth))
                {
                    var cursor = this._detailChart.ViewXY.LineSeriesCursors[0];
                    if (cursor != null)
                    {
                        cursor.LineStyle.Width = (float)settings.CursorWidth;
                    }
                }
                else if (e.PropertyName == nameof(IChartSettings.CursorTrack))
                {
                    foreach (PointLineSeries s in this._detailChart.ViewXY.PointLineSeries)
                    {
                        s.CursorTrackEnabled = settings.CursorTrack;
                    }
                }

                else if (e.PropertyName == nameof(IChartSettings.MouseHighlightSeries))
                {
                    foreach (PointLineSeries s in this._detailChart.ViewXY.PointLineSeries)
                    {
                        s.MouseHighlight = settings.MouseHighlightSeries ? MouseOverHighlight.SeriesLine : MouseOverHighlight.None;
                    }
                }

                else if (e.PropertyName == nameof(IChartSettings.WheelZoomMode))
                {
                    this._detailChart.ViewXY.ZoomPanOptions.MouseWheelZooming = settings.WheelZoomMode;
                }
                this._detailChart.EndUpdate();
                this._overviewChart.EndUpdate();
            }
        }

        /// <summary>
        /// CurrentSample, CurrentSampleAt and CurrentStatus are ignored. CursorPositionChangedUx
        /// writes CurrentSampleAt on every cursor move, and these names cause no redraw here.
        /// Series are looked up without loading, so changes to channels that are not plotted are
        /// dropped. Each remaining change is applied to the detail series and then to the overview
        /// series, each in its own update.
        /// </summary>
        private void ChannelSeries_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ScalarChannel chartSeries)
            {
                if (e.PropertyName == nameof(Channel<float>.CurrentSample)
                    || e.PropertyName == nameof(Channel<float>.CurrentSampleAt)
                    || e.PropertyName == nameof(Channel<float>.CurrentStatus))
                {
                    return;
                }

                {
                    this._detailChart.BeginUpdate();
                    PointLineSeries g1 = this.GetDetailPointLineSeries(chartSeries, false);
                    if (g1 != null)
                    {
                        var yAxis = this._detailChart.ViewXY.YAxes[g1.AssignYAxisIndex];
                        if (e.PropertyName == nameof(Channel<float>.Label))
                        {
                            // The title is set to the label alone, without the units suffix added
                            // when the axis was created.
                            this._detailChart.ViewXY.YAxes[g1.AssignYAxisIndex].Title.Text = chartSeries.Label;
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Visible)
                                || e.PropertyName == nameof(Channel<float>.AxisVisible))
                        {
                            this.SetVisibility(g1, chartSeries.Visible.GetValueOrDefault());
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Weight))
                        {
                            g1.LineStyle.Width = (float)(chartSeries.Weight.Value);
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Color))
                        {
                            g1.LineStyle.Color = chartSeries.Color.Value;
                            g1.PointStyle.Color1 = chartSeries.Color.Value;
                            // Only primary channels own their axis, so only they recolour its line
                            // and title.
                            if (chartSeries.Index == 0)
                            {
                                yAxis.AxisColor = chartSeries.Color.Value;
                                yAxis.Title.Color = chartSeries.Color.Value;
                            }
                        }
                        else if (e.PropertyName == nameof(Channel<float>.AxisOrientation))
                        {
                            yAxis.ExplicitAutoPlacementSide = chartSeries.AxisOrientation.GetValueOrDefault();
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Min)
                                || e.PropertyName == nameof(Channel<float>.Max)
                                || e.PropertyName == nameof(Channel<float>.AutoScale))
                        {
                            this.ApplySeriesRange(g1);
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Samples))
                        {
                            // The point cache for the channel is loaded again, then the X axis is
                            // fitted to the new data.
                            this._seriesPointArrayCollection.Load(chartSeries, true);

                            this.FitX(this._detailChart);
                        }
                        else if (e.PropertyName == nameof(Channel<float>.LineStyle))
                        {
                            g1.LineStyle.Pattern = this.PritatiaLineStyleToArctionPattern(chartSeries.LineStyle);
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Smoothing))
                        {
                            this.ApplySmoothing(g1);
                        }
                    }

                    this._detailChart.EndUpdate();

                    this._overviewChart.BeginUpdate();
                    PointLineSeries g2 = this.GetOverViewPointLineSeries(chartSeries, false);
                    if (g2 != null)
                    {
                        if (e.PropertyName == nameof(Channel<float>.Label))
                        {
                            this._overviewChart.ViewXY.YAxes[g2.AssignYAxisIndex].Title.Text = chartSeries.Label;
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Visible))
                        {
                            this.SetVisibility(g2, chartSeries.Visible.GetValueOrDefault());
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Weight))
                        {
                            g2.LineStyle.Width = (float)(chartSeries.Weight.Value);
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Color))
                        {
                            g2.LineStyle.Color = chartSeries.Color.Value;
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Min)
                                || e.PropertyName == nameof(Channel<float>.Max)
                                || e.PropertyName == nameof(Channel<float>.AutoScale))
                        {
                            this.ApplySeriesRange(g2);
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Samples))
                        {
                            this._seriesPointArrayCollection.Load(chartSeries, true);

                            this.FitX(this._overviewChart);
                        }
                        else if (e.PropertyName == nameof(Channel<float>.LineStyle))
                        {
                            g2.LineStyle.Pattern = this.PritatiaLineStyleToArctionPattern(chartSeries.LineStyle);
                        }
                        else if (e.PropertyName == nameof(Channel<float>.Smoothing))
                        {
                            this.ApplySmoothing(g2);
                        }
                    }

                    this._overviewChart.EndUpdate();
                }
            }
        }

        /// <summary>
        /// The load order matters. Change handlers are subscribed first, then the point cache is
        /// created, because every series lookup loads through it. The overview is cleared and the
        /// detail frame with its X axis and cursor is built. The theme is applied next, then
        /// filtering creates and shows the series, and finally the time range is set. On any
        /// exception the error is logged, the detail panel switches to the
        /// "CriticalErrorTemplateKey" template if found, and both charts and the cache are cleared.
        /// EndUpdate sits after the try block, so begin and end stay paired.
        /// </summary>
        private void LoadDatalog()
        {
            this._stopWatch.Restart();
            if (!(this.DataContext is IChartDisplayContext context))
            {
                return;
            }

            try
            {
                this._detailChart.BeginUpdate();
                this._overviewChart.BeginUpdate();

                context.PropertyChanged += this.Context_PropertyChanged;
                // Get datalog file, enable the cursors

                foreach (var datalog in context.DataSet)
                {
                    if (datalog != null)
                    {
                        datalog.PropertyChanged += this.ChartData_PropertyChanged;

                        foreach (var source in datalog.Sources)
                        {
                            foreach (var series in source.Channels)
                            {
                                series.PropertyChanged += this.ChannelSeries_PropertyChanged;
                            }
                        }
                    }
                }

                // The cache is created for the context and the charting logger, and supplies the
                // point array for each channel that GetDetailPointLineSeries and
                // GetOverViewPointLineSeries load.
                this._seriesPointArrayCollection = new PointArrayCollection(context, Charting.Logger);

                this._stopWatch.Restart();
                this.UpdateOverviewChart(context.Primary);

                this._stopWatch.Restart();
                this.UpdateDetailChart(context.Primary);

                this._stopWatch.Restart();
                // Apply theme for charts
                this._stopWatch.Restart();
                if (this.Settings != null)
                {
                    if (this.Settings.Theme == ApperanceTheme.Dark)
                    {
                        this.ApplyDarkTheme();
                    }
                    else
                    {
                        this.ApplyLightTheme();
                    }
                }

                this._stopWatch.Restart();
                // This updates the segments as well as the series visibility
                this.ApplyFiltering(this._previousViewCollectionFilter);

                this._stopWatch.Restart();
                // The time range is set last, so it is not changed by series being added during
                // filtering.
                ScaleTimeAxis(context);
                this._stopWatch.Restart();
            }
            catch (Exception e)
            {
                Charting.Logger.Error("whl lding datalog:" + e.Message);

                ControlTemplate resource = this.TryFindResource("CriticalErrorTemplateKey") as ControlTemplate;
                if (resource != null)
                {
                    this._detailPanel.Template = resource;
                    this._summaryPanel.Visibility = Visibility.Collapsed;
                }
                this.ClearDetailChart();
                this.ClearOverviewChart();
                this._seriesPointArrayCollection?.Clear();
            }

            this._detailChart.EndUpdate();
            this._overviewChart.EndUpdate();
        }

        /// <summary>
        /// Sets the first X axis's range and its revert bounds together, so a later range revert
        /// returns to this window. A chart without an X axis is left unchanged.
        /// </summary>
        private void ScaleTimeAxis(LightningChartUltimate chart, double start, double end)
        {
            if (chart.ViewXY.XAxes.Count > 0)
            {
                chart.ViewXY.XAxes[0].SetRange(start, end);
                chart.ViewXY.XAxes[0].RangeRevertMaximum = end;
                chart.ViewXY.XAxes[0].RangeRevertMinimum = start;
            }
        }

        /// <summary>
        /// The time span starts from the primary log's start and end times in chart seconds. When
        /// comparing, it is widened by data sets 1 to 4 only. For example, primary 0–60 s and a
        /// comparison of 5–80 s give 0–80 s. The same range is applied to both charts.
        /// </summary>
        private void ScaleTimeAxis(IChartDisplayContext chrtDispContext)
        {
            if (chrtDispContext != null)
            {
                double start = chrtDispContext.Primary.ToChartTimeSeconds(chrtDispContext.Primary.StartTimeMs);
                double end = chrtDispContext.Primary.ToChartTimeSeconds(chrtDispContext.Primary.EndTimeMs);
                if (chrtDispContext.Comparing)
                {
                    for (int dataSetIndex = 1;
                            dataSetIndex < 5 && dataSetIndex < chrtDispContext.DataSet.Length;
                            dataSetIndex++)
                    {
                        var dataLog = chrtDispContext.DataSet[dataSetIndex];
                        if (dataLog != null)
                        {
                            double localStart = dataLog.ToChartTimeSeconds(dataLog.StartTimeMs);
                            double localEnd = dataLog.ToChartTimeSeconds(dataLog.EndTimeMs);

                            start = Math.Min(localStart, start);
                            end = Math.Max(localEnd, end);
                        }
                    }
                }

                ScaleTimeAxis(this._detailChart, start, end);
                ScaleTimeAxis(this._overviewChart, start, end);
            }
        }

        /// <summary>
        /// For each scalar detail series, including hidden ones, the Y value is solved at the
        /// cursor's new X, and the nearest data index is stored in the channel's CurrentSampleAt.
        /// When a solve fails, the channel keeps its previous index. Nothing is done without a
        /// context.
        /// </summary>
        private void CursorPositionChangedUx(object sender, PositionChangedEventArgs e)
        {
            if (!(this.DataContext is IChartDisplayContext context))
            {
                return;
            }

            double currCursorTimeSecs = e.NewValue;
            for (int i = 0; i < this._detailChart.ViewXY.PointLineSeries.Count; i++)
            {
                if (this._detailChart.ViewXY.PointLineSeries[i].Tag is ScalarChannel c)
                {
                    var solveResults = ((ProgressiveSingleLineSeriesBase)this._detailChart.ViewXY.PointLineSeries[i])
                                        .SolveYValueAtXValue(currCursorTimeSecs);
                    if (solveResults.SolveStatus == LineSeriesSolveStatus.Ok)
                    {
                        c.CurrentSampleAt = solveResults.NearestDataPointIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Dragging the start knob (marker 0) sets the band's begin, and dragging the end knob
        /// (marker 1) sets its end. The band's ValuesChanged handler, OnBandValuesChanged, then
        /// carries the new range to the detail chart.
        /// </summary>
        private void KnobMovedByMouse(object sender, MouseEventArgs e)
        {
            if (this._overviewChart != null && this._overviewChart.ViewXY.Bands.Count > 0)
            {
                this._overviewChart.BeginUpdate();

                if (sender == this._overviewChart.ViewXY.ChartEventMarkers[0])
                {
                    this._overviewChart.ViewXY.Bands[0].ValueBegin = ((Arction.Wpf.Charting.EventMarkers.ChartEventMarker)sender).XValue;
                }
                else if (sender == this._overviewChart.ViewXY.ChartEventMarkers[1])
                {
                    this._overviewChart.ViewXY.Bands[0].ValueEnd = ((Arction.Wpf.Charting.EventMarkers.ChartEventMarker)sender).XValue;
                }
                // This will relocate the dragged event marker to an axis value on the overview chart.
                ((Arction.Wpf.Charting.EventMarkers.ChartEventMarker)sender).ResetLocation();

                this._overviewChart.EndUpdate();
            }
        }

        /// <summary>
        /// Returns the detail series whose Tag is this exact channel object, or null when the
        /// channel is not plotted there.
        /// </summary>
        private PointLineSeries ArctionSeriesFromChartable(IChartableChannel chartableChannel)
        {
            for (int index = 0; index < this._detailChart.ViewXY.PointLineSeries.Count; index++)
            {
                if (this._detailChart.ViewXY.PointLineSeries[index].Tag == chartableChannel)
                {
                    return this._detailChart.ViewXY.PointLineSeries[index];
                }
            }

            return null;
        }

        /// <summary>
        /// A scalar channel leads to the log that owns its source. Any other channel type gives
        /// null.
        /// </summary>
        private ChartData ChartDataFromChartable(IChartableChannel chartableChannel)
        {
            if (chartableChannel is ScalarChannel c)
            {
                return c.Source.Log;
            }

            return null;
        }

        /// <summary>
        /// Only one channel is selected at a time. The context's SelectedItems list is cleared, and
        /// IsSelected is turned off on every channel of every log before the chosen one is marked.
        /// The owning log becomes Selected; it is null for non-scalar channels, which makes
        /// SelectNextPoint do nothing.
        /// </summary>
        private void SelectChartable(IChartableChannel chartableChannel)
        {
            if (this.DataContext is IChartDisplayContext context)
            {
                context.SelectedItems.Clear();
                foreach (var datalog in context.DataSet)
                {
                    if (datalog != null)
                    {
                        foreach (var src in datalog.Sources)
                        {
                            foreach (var chn in src.Channels)
                            {
                                // can't directly set 'SelectedItem' for the flex dash problem of this chart control
                                // has the other central indicator of which series should be highlighted on the detail chart
                                chn.IsSelected = false;
                            }
                        }
                    }
                }


                chartableChannel.IsSelected = true;
                context.SelectedItem = chartableChannel;
                context.Selected = this.ChartDataFromChartable(chartableChannel);
            }
        }

        /// <summary>
        /// Converts a pixel X on the detail chart to a time on its first X axis. The result is NaN
        /// when there is no X axis.
        /// </summary>
        private double GetTime(Point position)
        {
            double time = double.NaN;
            if (this._detailChart.ViewXY.XAxes.Count > 0)
            {
                this._detailChart.ViewXY.XAxes[0].CoordToValue((int)position.X, out time, true, true);
            }

            return time;
        }

        /// <summary>
        /// With nothing selected yet, the click selects the nearest visible series. With a
        /// selection, it selects the series under the mouse highlight, if any. Highlighting depends
        /// on the MouseHighlightSeries setting, and without a highlighted series the selection
        /// stays. The clicked time always becomes the selected time, which Context_PropertyChanged
        /// turns into a cursor move. Nothing happens when no series or no context exists.
        /// </summary>
        private void OnDetailChartMouseClick(object sender, MouseEventArgs e)
        {
            if (this._detailChart.ViewXY.PointLineSeries.Count < 1)
            {
                return;
            }

            if (!(this.DataContext is IChartDisplayContext context))
            {
                return;
            }

            Point pt = e.GetPosition(this._detailChart);

            double timeAtCoord = this.GetTime(pt);

            if (context.SelectedItem == null)
            {
                IChartableChannel selectedChartSeries = this.GetClosestVisible(pt);
                if (selectedChartSeries != null)
                {
                    this.SelectChartable(selectedChartSeries);
                }
            }
            else
            {
                foreach (PointLineSeries series in this._detailChart.ViewXY.PointLineSeries)
                {
                    if (series.IsHighlighted())
                    {
                        if (series.Tag is IChartableChannel s)
                        {
                            this.SelectChartable(s);
                            break;
                        }
                    }
                }
            }

            context.SelectedTime = timeAtCoord;
        }

        /// <summary>
        /// Unlike a single click, a double click always selects the nearest visible series, whether
        /// or not something is already selected, and then moves the selected time to the pointer.
        /// </summary>
        private void OnDetailChartMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this._detailChart.ViewXY.PointLineSeries.Count < 1)
            {
                return;
            }

            Point pt = e.GetPosition(this._detailChart);
            IChartableChannel closestChannel = this.GetClosestVisible(pt);
            if (closestChannel != null)
            {
                this.SelectChartable(closestChannel);
            }
            if (this.DataContext is IChartDisplayContext ctx)
            {
                ctx.SelectedTime = this.GetTime(e.GetPosition(this._detailChart));
            }
        }

        /// <summary>
        /// The numeric values are used directly as the sign of the step in SelectNextPoint.
        /// </summary>
        private enum SeriesNavigateIncrement
        {
            Previous = -1, Next = 1
        };

        /// <summary>
        /// Needs a context with a non-NaN SelectedTime, a Selected log and a SelectedItem plotted
        /// in the detail chart. The target is the cursor time plus dir × factor smallest intervals.
        /// It snaps to the nearest data point of the selected series. When paging, or when the snap
        /// lands back on the current time, the step is made by point index and clamped to the
        /// array. For example, cursor 10.0 s, interval 100 ms, Next gives 10.1; if 10.0 is nearest,
        /// the next index is used instead.
        /// </summary>
        private bool SelectNextPoint(SeriesNavigateIncrement dir, int factor = 1)
        {
            bool handled = false;

            if (this.DataContext is IChartDisplayContext ctx && !double.IsNaN(ctx.SelectedTime))
            {
                var dataLog = ctx.Selected;
                if (dataLog != null)
                {
                    var chartSeries = ctx.SelectedItem;
                    if (chartSeries != null)
                    {
                        PointLineSeries ser = null;

                        ser = this.ArctionSeriesFromChartable(chartSeries);

                        if (ser != null)
                        {
                            double cursorTime0 = this._detailChart.ViewXY.LineSeriesCursors[0].ValueAtXAxis;
                            double newcurosrTime = cursorTime0 + ((int)dir * factor * (dataLog.SmallestIntervalMs / 1000.0));
                            var solveResults = ser.SolveYValueAtXValue((float)newcurosrTime);
                            if (solveResults.SolveStatus == LineSeriesSolveStatus.Ok)
                            {
                                newcurosrTime = ser.Points[solveResults.NearestDataPointIndex].X;
                                if (factor > 1 || newcurosrTime == cursorTime0)
                                {
                                    int nextPoint = solveResults.NearestDataPointIndex + ((int)dir * factor);
                                    if (nextPoint >= ser.Points.Length)
                                    {
                                        nextPoint = ser.Points.Length - 1;
                                    }
                                    else if (nextPoint < 0)
                                    {
                                        nextPoint = 0;
                                    }

                                    newcurosrTime = ser.Points[nextPoint].X;
                                }
                            }
                            // If the solve fails, the unsnapped target time is used. Either way
                            // the context's SelectedTime is updated, and Context_PropertyChanged
                            // moves the cursor from there.
                            ctx.SelectedTime = newcurosrTime;
                            handled = true;
                        }
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// Left and Right step one point. Key.Next and Key.Prior are Page Down and Page Up, which
        /// step PageFactor points. The key is marked handled only when SelectNextPoint actually
        /// moved the time.
        /// </summary>
        private void DetailChartKeydown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                e.Handled = this.SelectNextPoint(SeriesNavigateIncrement.Next, 1);
            }
            else if (e.Key == Key.Next)
            {
                e.Handled = this.SelectNextPoint(SeriesNavigateIncrement.Next, PageFactor);
            }
            else if (e.Key == Key.Left)
            {
                e.Handled = this.SelectNextPoint(SeriesNavigateIncrement.Previous, 1);
            }
            else if (e.Key == Key.Prior)
            {
                e.Handled = this.SelectNextPoint(SeriesNavigateIncrement.Previous, PageFactor);
            }
        }
        /// <summary>
        /// A dependency property, so it can be bound. Changes move the settings subscription
        /// through OnChartSetingsPropertyChanged.
        /// </summary>
        public IChartSettings Settings
        {
            get { return (IChartSettings)this.GetValue(SettingsProperty); }
            set { this.SetValue(SettingsProperty, value); }
        }

        /// <summary>
        /// The metadata default is a single instance shared by every control that has not set its
        /// own value. The constructor always sets one, so each control uses the settings it was
        /// given.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register(
                nameof(Settings),
                typeof(IChartSettings),
                typeof(DetailSummaryChartView),
                new FrameworkPropertyMetadata(new DefaultChartSettings(), OnChartSetingsPropertyChanged));

        /// <summary>
        /// Moves the ChartSettings_PropertyChanged subscription from the old settings object to the
        /// new one. Values of the new object are not pushed to the charts here; only its later
        /// change events are.
        /// </summary>
        public static void OnChartSetingsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (DetailSummaryChartView)d;
            if (e.OldValue is INotifyPropertyChanged dependencyObject)
            {
                dependencyObject.PropertyChanged -= chart.ChartSettings_PropertyChanged;
            }
            if (e.NewValue is INotifyPropertyChanged newValue)
            {
                newValue.PropertyChanged += chart.ChartSettings_PropertyChanged;
            }
        }
        /// <summary>
        /// Cancels any zoom that would make an X range narrower than 0.001 s. For example, 5.0000
        /// to 5.0005 is refused. Otherwise the first X axis's old range is pushed so OnZoomLast can
        /// restore it.
        /// </summary>
        private void OnDetailChartBeforeZooming(object sender, BeforeZoomingXYEventArgs e)
        {
            foreach (RangeChangeInfo x in e.XRanges)
            {
                var check = x.NewMax - x.NewMin < 0.001;
                if (check)
                {
                    e.Cancel = true;
                    return;
                }
            }

            if (e.XRanges.Count > 0)
            {
                this._previousZoomStack.Push(new Tuple<double, double>(e.XRanges[0].OldMin, e.XRanges[0].OldMax));
            }
        }

        private void OnDetailChartZoomed(object sender, ZoomedXYEventArgs e)
        {
            this.UpdateSplitterPositions();
        }

        /// <summary>
        /// Zooms around the time cursor. The new width is the old width times factor. For example,
        /// a 20 s window with the cursor at 50 s becomes 45..55 with 0.5, or 35..65 with 1.5. The
        /// old range is pushed for OnZoomLast. The detail range change reaches OnDetailRangeChange,
        /// which moves the overview band. Nothing changes when there is no cursor.
        /// </summary>
        private void DoZoom(double factor)
        {
            this._detailChart.BeginUpdate();
            this._overviewChart.BeginUpdate();

            // Get the relevant values and calculate the width we want to visualize.
            if (this._detailChart.ViewXY.LineSeriesCursors.Count > 0)
            {
                LineSeriesCursor c = this._detailChart.ViewXY.LineSeriesCursors[0];
                double start, end;
                double currMin = this._detailChart.ViewXY.XAxes[0].Minimum;
                double currMax = this._detailChart.ViewXY.XAxes[0].Maximum;
                double percentToZoom = 0.0;

                percentToZoom = (currMax - currMin) * factor / 2.0;

                start = c.ValueAtXAxis - percentToZoom;
                end = c.ValueAtXAxis + percentToZoom;

                this._previousZoomStack.Push(new Tuple<double, double>(currMin, currMax));

                ScaleTimeAxis(this._detailChart, start, end);
            }

            this._detailChart.EndUpdate();
            this._overviewChart.EndUpdate();
        }

        private void OnZoomIn(object sender, RoutedEventArgs e)
        {
            this.DoZoom(ZoomInFactor);
        }

        private void OnZoomOut(object sender, RoutedEventArgs e)
        {
            this.DoZoom(ZoomOutFactor);
        }

        private void OnZoomAll(object sender, RoutedEventArgs e)
        {
            this.ResetZoom();
        }

        /// <summary>
        /// Restores the most recently saved X range. Ranges are saved by button zooms and by mouse
        /// zooms in OnDetailChartBeforeZooming. An empty stack, or a chart without an X axis,
        /// leaves the view unchanged.
        /// </summary>
        private void OnZoomLast(object sender, RoutedEventArgs e)
        {
            if (this._detailChart.ViewXY.XAxes.Count > 0 && this._previousZoomStack.Count > 0)
            {
                Tuple<double, double> previous = this._previousZoomStack.Pop();
                this._detailChart.ViewXY.XAxes[0].SetRange(previous.Item1, previous.Item2);
            }
        }


        private void OnDetailPanned(object sender, PannedXYEventArgs e)
        {
            this.UpdateSplitterPositions();
        }

        /// <summary>
        /// A factor of 0.5 halves the visible time width around the cursor, and 1.5 widens it by
        /// half.
        /// </summary>
        private const double ZoomInFactor = 0.5;
        private const double ZoomOutFactor = 1.5;

        private void YieldToUI()
        {
            Thread.Yield();
            Dispatcher.Yield(DispatcherPriority.Background);
        }

        /// <summary>
        /// Both chart fields are null after Dispose. Handlers that can fire late check them before
        /// use.
        /// </summary>
        private LightningChartUltimate _overviewChart;
        private LightningChartUltimate _detailChart;
        /// <summary>
        /// -1 means no current time index. OnDataContextChanged sets it to -1 so
        /// ResetCurrentSamples clears the channels, and AdjustStartPoint sets it to 0.
        /// </summary>
        private int _currTimeIndex = -1;
        /// <summary>
        /// True until the first RangeWindowEnable change, which seeds the statistics band with the
        /// visible X range instead of the context's range.
        /// </summary>
        private bool _initialStatsView = true;
        private Stopwatch _stopWatch = new Stopwatch();
        private int _selectedSeriesIndex = -1;
        /// <summary>
        /// The argument is the initial capacity, not a limit, so the number of saved zoom ranges is
        /// not capped.
        /// </summary>
        private Stack<Tuple<double, double>> _previousZoomStack = new Stack<Tuple<double, double>>(5);
        /// <summary>
        /// The filter list object that was applied last. ApplyFiltering compares it by reference,
        /// and it is used to unsubscribe View_PropertyChanged when the filter or the context
        /// changes.
        /// </summary>
        private IList<IChartView> _previousViewCollectionFilter;

        /// <summary>
        /// Created for each loaded context in LoadDatalog, and cleared when the context changes or
        /// loading fails. Series lookups load channel point arrays through it.
        /// </summary>
        private PointArrayCollection _seriesPointArrayCollection;
    }
}
