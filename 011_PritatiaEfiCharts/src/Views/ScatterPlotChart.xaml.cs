/*
 * Shows a scatter plot of one scalar channel against another, with each point coloured by a third
 * channel, using a LightningChart control built in the constructor with hidden axes. On load, the
 * three dropdowns default to the first three channels. Any selection change, or any data context
 * change after loading, rebuilds the single point series, its colour palette, the axis ranges and
 * the axis titles. Nothing is drawn until all three channels are selected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using Pritatia.Efi.Datalog.Charts.Channels;

namespace Pritatia.Efi.Charts.Views
{
	public partial class ScatterPlotChartView : UserControl
	{
		private LightningChartUltimate _scatterPlotChart;

		public ScatterPlotChartView()
		{
			InitializeComponent();
			CreateScatterPlotChart();
		}

		private void CreateScatterPlotChart()
		{
			_scatterPlotChart = new LightningChartUltimate();

			// BeginUpdate and EndUpdate batch the property changes, so the chart renders once.
			_scatterPlotChart.BeginUpdate();

			// Remove title
			_scatterPlotChart.Title.Visible = false;
			_scatterPlotChart.Title.MoveByMouse = false;

			// Disable most interactions
			_scatterPlotChart.ViewXY.XAxes[0].MouseInteraction = false;
			// RangeRevertEnabled, together with the ClearOut right-to-left zoom action, lets a
			// reverse drag restore the axes to RangeRevertMinimum and RangeRevertMaximum, which
			// UpdateScatterPlotChart sets to the data bounds.
			_scatterPlotChart.ViewXY.XAxes[0].RangeRevertEnabled = true;
			_scatterPlotChart.ViewXY.XAxes[0].Visible = false;
			_scatterPlotChart.ViewXY.XAxes[0].Title.MoveByMouse = false;
			_scatterPlotChart.ViewXY.YAxes[0].MouseInteraction = false;
			_scatterPlotChart.ViewXY.YAxes[0].RangeRevertEnabled = true;
			_scatterPlotChart.ViewXY.YAxes[0].Visible = false;
			_scatterPlotChart.ViewXY.YAxes[0].Title.MoveByMouse = false;

			// Only clear out action is possible
			_scatterPlotChart.ViewXY.ZoomPanOptions.RightToLeftZoomAction = RightToLeftZoomActionXY.ClearOut;

			// Disable Legendbox
			_scatterPlotChart.ViewXY.LegendBoxes.Clear();

			_scatterPlotChart.EndUpdate();

			// Append chart to the panel
			_scatterPlotPanel.Children.Add(_scatterPlotChart);
		}

		private void UpdateScatterPlotChart()
		{
			// May be empty initially
			ScalarChannel xAxisSeries = _xAxisChannelDropdown.SelectedValue as ScalarChannel;
			ScalarChannel yAxisSeries = _yAxisChannelDropdown.SelectedValue as ScalarChannel;
			ScalarChannel colorSeries = _colorChannelDropdown.SelectedValue as ScalarChannel;

			// If any channel is missing, the chart is left as it was.
			if (xAxisSeries != null && yAxisSeries != null && colorSeries != null)
			{
				_scatterPlotChart.BeginUpdate();

				// A new series is built on every update and replaces the old one at the Clear
				// below, so the chart holds one freeform series.
				var pointSeries = new FreeformPointLineSeries(_scatterPlotChart.ViewXY, _scatterPlotChart.ViewXY.XAxes[0], _scatterPlotChart.ViewXY.YAxes[0]);
				pointSeries.PointsVisible = true;
				pointSeries.LineVisible = false;
				pointSeries.IndividualPointColoring = PointColoringTarget.Y;
				pointSeries.PointStyle.Shape = Shape.Pill;
				pointSeries.PointStyle.Height = pointSeries.PointStyle.Width = 10f;
				pointSeries.PointStyle.GradientFill = GradientFillPoint.Flat;
				pointSeries.MouseInteraction = false;

				// The series' existing palette is disposed before the rainbow palette replaces it.
				pointSeries.ValueRangePalette.Dispose();
				pointSeries.ValueRangePalette = CreateRainbowPalette(pointSeries);

				// Calculate the data for the color channel
				double max = colorSeries.Samples.Max();
				double min = colorSeries.Samples.Min();

				// Update the color gradient display
				_colorChannelPalette.Visibility = Visibility.Visible;
				_colorChannelMinValue.Text = min.ToString("0.000");
				_colorChannelMaxValue.Text = max.ToString("0.000");

				// Create the value series
				int n = Math.Max(xAxisSeries.Samples.Count, yAxisSeries.Samples.Count);
				var points = new SeriesPoint[n];
				Color z = default(Color);
				for (int i = 0; i < n; i++)
				{
					points[i] = new SeriesPoint();
					// The product i * Count is computed in long arithmetic so it does not
					// overflow for long channels.
					points[i].X = xAxisSeries.Samples[(int)((long)i * xAxisSeries.Samples.Count / n)];
					points[i].Y = yAxisSeries.Samples[(int)((long)i * yAxisSeries.Samples.Count / n)];

					// Maps the colour sample linearly onto 0 to 100, the palette's step range. For
					// example, with min 10 and max 30, a sample of 20 gives 50, which is
					// SpringGreen. When all samples are equal, v is 0, which is red.
					var v = (max != min ? ((colorSeries.Samples[(int)((long)i * colorSeries.Samples.Count / n)] - min) / (max - min) * 100) : 0);
					// GetColorByValue writes into z, and since Color is a struct, each point keeps
					// its own copy.
					pointSeries.ValueRangePalette.GetColorByValue(v, ref z);
					points[i].PointColor = z;
				}
				pointSeries.AddPoints(points, true);

				// Apply the data to the chart and update the axis titles
				_scatterPlotChart.ViewXY.FreeformPointLineSeries.Clear();
				_scatterPlotChart.ViewXY.FreeformPointLineSeries.Add(pointSeries);

				// The axis ranges and revert bounds come from the added series' extreme values, so
				// the view fits the data exactly.
				var xMin = _scatterPlotChart.ViewXY.FreeformPointLineSeries[0].GetXValues().Min();
				var xMax = _scatterPlotChart.ViewXY.FreeformPointLineSeries[0].GetXValues().Max();
				var yMin = _scatterPlotChart.ViewXY.FreeformPointLineSeries[0].GetYValues().Min();
				var yMax = _scatterPlotChart.ViewXY.FreeformPointLineSeries[0].GetYValues().Max();

				_scatterPlotChart.ViewXY.XAxes[0].SetRange(xMin, xMax);
				_scatterPlotChart.ViewXY.XAxes[0].RangeRevertMaximum = xMax;
				_scatterPlotChart.ViewXY.XAxes[0].RangeRevertMinimum = xMin;

				_scatterPlotChart.ViewXY.YAxes[0].SetRange(yMin, yMax);
				_scatterPlotChart.ViewXY.YAxes[0].RangeRevertMaximum = yMax;
				_scatterPlotChart.ViewXY.YAxes[0].RangeRevertMinimum = yMin;

				_scatterPlotChart.ViewXY.XAxes[0].Title.Text = xAxisSeries.Label;
				_scatterPlotChart.ViewXY.XAxes[0].Visible = true;

				_scatterPlotChart.ViewXY.YAxes[0].Title.Text = yAxisSeries.Label;
				_scatterPlotChart.ViewXY.YAxes[0].Visible = true;

				_scatterPlotChart.EndUpdate();
			}
		}

		/// <summary>
		/// Five evenly spaced steps from 0 to 100 match the range that v is scaled to, and the
		/// Gradient type blends colours between neighbouring steps.
		/// </summary>
		private ValueRangePalette CreateRainbowPalette(PointLineSeriesBase ownerSeries)
		{
			ValueRangePalette palette = new ValueRangePalette(ownerSeries);

			// You may omit default minimum step from the palette steps. Otherwise, the first step must be the minimum step.
			palette.Steps.Clear();
			palette.Steps.Add(new PaletteStep(palette, Colors.Red,
				0));
			palette.Steps.Add(new PaletteStep(palette, Colors.Yellow,
				25));
			palette.Steps.Add(new PaletteStep(palette, Colors.SpringGreen,
				50));
			palette.Steps.Add(new PaletteStep(palette, Colors.DodgerBlue,
				75));
			palette.Steps.Add(new PaletteStep(palette, Colors.DarkViolet,
				100));
			palette.MinValue = 0;

			palette.Type = PaletteType.Gradient;

			return palette;
		}

		private void Dropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateScatterPlotChart();
		}

		/// <summary>
		/// Only redraws with the current selections; nothing here resets them.
		/// </summary>
		private void ScatterPlotChartView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Update content only after the control has loaded.
			if (this.IsLoaded)
			{
				UpdateScatterPlotChart();
			}
		}

		private void _xAxisChannelDropdown_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Update content only after the control has loaded.
			if (this.IsLoaded)
			{
				UpdateScatterPlotChart();
			}
		}

		private void _yAxisChannelDropdown_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Update content only after the control has loaded.
			if (this.IsLoaded)
			{
				UpdateScatterPlotChart();
			}
		}

		private void _colorChannelDropdown_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Update content only after the control has loaded.
			if (this.IsLoaded)
			{
				UpdateScatterPlotChart();
			}
		}

		/// <summary>
		/// The defaults give each role a distinct channel. A dropdown with too few items, or one
		/// that already has a selection, is left as it is, so the chart stays empty until the user
		/// picks the missing channels.
		/// </summary>
		private void ScatterPlotChartView_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Select first channel in the list
			if (_xAxisChannelDropdown.HasItems &&
			    _xAxisChannelDropdown.SelectedItem == null &&
			    _xAxisChannelDropdown.Items.Count >= 1)
			{
				_xAxisChannelDropdown.SelectedIndex = 0;
			}

			// Select second channel in the list
			if (_yAxisChannelDropdown.HasItems &&
			    _yAxisChannelDropdown.SelectedItem == null &&
			    _yAxisChannelDropdown.Items.Count >= 2)
			{
				_yAxisChannelDropdown.SelectedIndex = 1;
			}

			// Select third channel in the list
			if (_colorChannelDropdown.HasItems &&
			    _colorChannelDropdown.SelectedItem == null &&
			    _colorChannelDropdown.Items.Count >= 3)
			{
				_colorChannelDropdown.SelectedIndex = 2;
			}

		}
	}
}
