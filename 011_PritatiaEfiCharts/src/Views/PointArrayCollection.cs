/*
 * Turns channel samples into chart SeriesPoint arrays and caches them per channel. Load builds one
 * scalar channel from the data set at the channel's Index. PreLoad builds every channel of every
 * data set from index 1 on. Each point pairs a sample with its time from the source's time series,
 * converted by ChartData.ToChartTimeSeconds. When building a channel fails, a single (0,0)
 * placeholder point is stored instead, and the indexer reads whatever is cached.
 */
using Arction.Wpf.Charting;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Logging;
using System.Collections.Generic;

namespace Pritatia.Efi.Charts.Views
{
	/// <summary>
	/// Chart's SeriesPoints created
	/// from ChartData source timeseries
	/// and series channels
	/// </summary>
	internal class PointArrayCollection
	{
		// Chart's SeriesPoints
		private Dictionary<IChartableChannel, SeriesPoint[]> _seriesPointArrays;

		// (same) Logger + ChartDisplayContext instance
		// from chart view (parent).
		private IPritatiaLogger _logger;

		private IChartDisplayContext _chartDisplayContext;

		internal PointArrayCollection(IChartDisplayContext chartDisplayContext,
			IPritatiaLogger logger)
		{
			_chartDisplayContext = chartDisplayContext;
			_logger = logger;
			_seriesPointArrays = new Dictionary<IChartableChannel, SeriesPoint[]>();
		}

		/// <summary>
		/// Returns true when points for the channel are held after the call. It returns false,
		/// caching nothing, when the data set at the channel's Index is null or the channel is not
		/// a ScalarChannel.
		/// </summary>
		public bool Load(IChartableChannel series, bool reload = false)
		{
			// A reload drops the points held for the channel so they are built again.
			if (reload)
			{
				_seriesPointArrays.Remove(series);
			}
			bool cond = _seriesPointArrays.ContainsKey(series);
			if (!cond)
			{
				var chartData = _chartDisplayContext.DataSet[series.Index];
				if (chartData != null)
				{
					SeriesPoint[] points0 = null;
					var sseries = series as ScalarChannel;
					if (sseries != null)
					{
						try
						{
							points0 = CreateSeriesPoints(
								chartData.SourceTimeSeries[sseries.Source.Id],
								sseries, chartData.ZeroTimeOffsetMs, (long)chartData.StartTimeMs);
						}
						catch (System.OutOfMemoryException)
						{
							_logger.Error($"out of mem!{series}");
						}
						catch (System.Exception e)
						{
							_logger.Error($"err gen pnts:{series} fr:+ {sseries.Source}:{e.GetType()}");
						}
						finally
						{
							// Any failure here, out of memory included, leaves the one-point
							// placeholder, so the channel counts as loaded and is not rebuilt
							// until a reload.
							if (points0 == null)
							{
								points0 = new SeriesPoint[1];
								// Add null point
								points0[0] = new SeriesPoint(0, 0, 0);
							}
						}

						_seriesPointArrays.Add(series, points0);
						cond = true;
					}
				}
			}

			return cond;
		}
		/// <summary>
		/// accessor for series befoe
		/// showing chart datacontext.
		/// </summary>
		/// <param name="ch"></param>
		/// <returns></returns>
		public SeriesPoint[] this[IChartableChannel ch]
		{
			get
			{
				return _seriesPointArrays[ch];
			}
		}

		/// <summary>
		/// Preloads points source timeseries and 
		/// series data into chart format. 
		/// Skips the first data set.
		/// </summary>
		public void PreLoad()
		{
			// Starts at 1, so DataSet[0] is not built here, though Load can still build its
			// channels on demand. Dictionary.Add throws for a channel already cached, so these
			// channels must not be held yet.
			for(int ds = 1; ds < _chartDisplayContext.DataSet.Length; ds++)
			{
				var chartData = _chartDisplayContext.DataSet[ds];
				if (chartData != null)
				{
					CreateSeriesPointArrays(chartData, _seriesPointArrays);
				}
			}
		}

		private Dictionary<IChartableChannel, SeriesPoint[]> CreateSeriesPointArrays(
			ChartData chartData, 
			Dictionary<IChartableChannel, SeriesPoint[]> seriesPointArrays)
		{
			// Only an out-of-memory error sets failed. It stops both loops, and the whole cache,
			// including points from earlier data sets, is cleared before the exception is thrown.
			bool failed = false;
			for (int i=0;!failed && i < chartData.Sources.Count;i++)
			{
				var sourceChannels = chartData.Sources[i];
				for (int c=0;!failed && c < sourceChannels.Channels.Count;c++)
				{
					var dataSeries = sourceChannels.Channels[c];
					if (dataSeries != null)
					{
						SeriesPoint[] points0 = null;
						try
						{
							points0 = CreateSeriesPoints(chartData.SourceTimeSeries[sourceChannels.Id], dataSeries as ScalarChannel,
								chartData.ZeroTimeOffsetMs, (long)chartData.StartTimeMs);
						}
						catch (System.OutOfMemoryException)
						{
							_logger.Error($"out of mem!{i}:{c}");
							failed = true;
						}
						catch (System.Exception e)
						{
							_logger.Error($"err gen pnts:{dataSeries} fr:+ {sourceChannels}:{e.GetType()}");
						}
						finally
						{
							// Other errors store the placeholder point, and the loop goes on with
							// the next channel.
							if (points0 == null && !failed)
							{
								points0 = new SeriesPoint[1];
								// Add null point
								points0[0] = new SeriesPoint(0, 0, 0);
							}
						}
						if (!failed)
						{
							seriesPointArrays.Add(dataSeries as IChartableChannel, points0);
						}
					}
				}
			}

			if (failed)
			{
				seriesPointArrays.Clear();
				throw new System.Exception("crit err blding chart series");
			}

			return seriesPointArrays;
		}

		/// <summary>
		/// Sample p is paired with timeseries[p], so the time series needs at least as many entries
		/// as the channel has samples; a shorter one throws, and the callers turn that into the
		/// placeholder. X is the chart time in seconds and Y is the sample value.
		/// </summary>
		private SeriesPoint[] CreateSeriesPoints(List<double> timeseries, ScalarChannel chDataSeries, uint timeOffset=0, long origin=0)
		{
			// Declare SeriesPoint array
			var seriesPoints = new SeriesPoint[chDataSeries.Samples.Count];

			// Iterate...
			for (int p = 0; p < chDataSeries.Samples.Count; p++)
			// update seriesPoints item
			{
				var chartNumTime = ChartData.ToChartTimeSeconds(timeseries[p], origin, timeOffset);

				seriesPoints[p] = new SeriesPoint(
					chartNumTime,
					chDataSeries.Samples[p],
					new System.Windows.Point(chartNumTime, chDataSeries.Samples[p])
					);
			}

			return seriesPoints;
		}

		public void Clear()
		{
			_seriesPointArrays.Clear();
		}
	}
}
