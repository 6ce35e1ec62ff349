/*
 * Turns a DatalogReader into chart data in two stages. The constructor first builds the tree of
 * sources and channels inside the ChartData. It then creates the consumer service and one record
 * splitter per splittable meta record, keying each splitter from the same record fields that key
 * its source. Inflate or InflateAsync then runs the inherited SplitAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Datalog.IO;
using Pritatia.Efi.Datalog.Charts.Channels.IO.Direct;

namespace Pritatia.Efi.Datalog.Charts.Loading
{
    /// <summary>
    /// Decomposes a DatalogReader into the tree of inflated results necessary to create charts
    /// </summary>
    public class ChartDataBuilder : RecordToChannelConverter
    {
        /// <summary>
        /// For each meta record with at least one channel, adds a ScalarDatalogSource, an empty
        /// time series under the same key and one ScalarDatalogChannel per channel. When a WPF
        /// Application exists, additions to Sources and Channels go through Dispatcher.Invoke,
        /// which blocks until the UI thread has run them; without one they are added directly on
        /// the calling thread.
        /// </summary>
        private void AllocateTree(ChartData chartData)
        {
            foreach (var p in _reader.MetaRecords.Values)
            {
                if (p.Channels.Length == 0) continue;
                var k = new DatalogChannelSourceIdentifier(p.Product, p.FirmwareVersion, (SerialNumber)p.Serial, p.InstanceId, (short)chartData.Index);
                var seriesSource = new ScalarDatalogSource(k, chartData);
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() => { chartData.Sources.Add(seriesSource); }));
                }
                else
                {
                    chartData.Sources.Add(seriesSource);
                }
                chartData.SourceTimeSeries.Add(k, new List<double>());
                for (int j = 0; j < p.Channels.Length; ++j)
                {
                    var series = Channels.ScalarDatalogChannel.Create(p.Channels[j], seriesSource, chartData.CollectionPreferences);
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() => { seriesSource.Channels.Add(series); }));
                    }
                    else
                    {
                        seriesSource.Channels.Add(series);
                    }
                }
            }
        }

        public ChartDataBuilder(ChartData chartData, DatalogReader reader, CancellationToken cancelTok, bool ignoreErrors) : base(ignoreErrors)
        {
            _reader = reader;
            // The tree is complete before the consumer service and the splitters are constructed
            // on the same ChartData.
            AllocateTree(chartData);
            _consumerFactory = new DirectProducerConsumerService(chartData);

            var splittables = DatalogRecordSplitter.GetSplittables(_reader);
            _recordSplitters = new List<DatalogRecordSplitter>(splittables.Count);
            _splitterTasks = new List<Task>(splittables.Count);

            foreach (var mr in splittables)
            {
                var k = new DatalogChannelSourceIdentifier(mr.Product, mr.FirmwareVersion, (SerialNumber)mr.Serial, mr.InstanceId, (short)chartData.Index);
                var d = new DatalogRecordSplitter(mr, k, _consumerFactory, cancelTok);
                _recordSplitters.Add(d);
            }
        }
        public async Task InflateAsync()
        {
            await InflateInternal();
        }
        /// <summary>
        /// Blocks the caller until splitting ends, and failures surface wrapped in an
        /// AggregateException; InflateAsync rethrows the original exception instead.
        /// </summary>
        public void Inflate()
        {
            InflateInternal().Wait();
        }
        Task InflateInternal()
        {
            return SplitAll();
        }
    }
}
