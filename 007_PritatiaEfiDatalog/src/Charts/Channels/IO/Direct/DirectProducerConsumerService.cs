/*
 * Hands out consumers that feed raw channel data into ScalarChannels already present in a
 * ChartData tree. FindConsumer resolves a channel number within a source. A padding channel or one
 * that cannot be resolved gets one shared NullConsumer, so the result is never null. A resolved
 * channel gets a DirectToChannelConsumer whose TimeSource is shared by every channel of the same
 * source. Complete and Cancel do nothing.
 */
using Pritatia.Efi.Datalog.Charts.Channels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO.Direct
{
    public class DirectProducerConsumerService : IChannelProducerConsumer
    {
        public ChartData LogTree { get; set; }
        /// <summary>
        /// Time-source consumers keyed by source id, created on first request in GetTimeSource and
        /// kept for the life of the service.
        /// </summary>
        Dictionary<DatalogChannelSourceIdentifier, IChannelTimeSourceConsumer> _timeSeriesCollection = new Dictionary<DatalogChannelSourceIdentifier, IChannelTimeSourceConsumer>();
        private NullConsumer _nullConsumer;

        public DirectProducerConsumerService(ChartData chartData)
        {
            LogTree = chartData;
            _nullConsumer = new NullConsumer();
        }

        public Task Complete()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null when the source is not in LogTree, the channel is not in that source, or
        /// the found channel is not a ScalarChannel.
        /// </summary>
        private ScalarChannel GetScalar(uint ch, DatalogChannelSourceIdentifier chSrcId)
        {
            Channel<float> founded = null;
            if (LogTree.FindDataSource(chSrcId, out ScalarChannelSource scalarSource))
            {             
                scalarSource.TryFind(ch, out founded); 
            }    
            return founded as ScalarChannel;
        }

        /// <summary>
        /// Find a consumer for the target channel.
        /// </summary>
        public IRawChannelConsumer FindConsumer(uint ch, DatalogChannelSourceIdentifier chSrcId, IRawChannelProvider provider)
        {
            if (ChannelBitConverter.IsPadding(ch))
            { 
                return _nullConsumer;
            }
            IRawChannelConsumer consumer;
            IChannelTimeSourceConsumer time;
            ScalarChannel target = GetScalar(ch, chSrcId);
            if (target != null)
            {
                consumer = new DirectToChannelConsumer(target, provider);
                time = GetTimeSource(target);
                consumer.TimeSource = time;
            }
            else
            {
               return _nullConsumer;
            }
            return consumer;
        }

        /// <summary>
        /// The first channel of a source creates a DirectToSourceConsumer over that source's entry
        /// in the log's SourceTimeSeries, and later channels of that source get the cached
        /// instance.
        /// </summary>
        private IChannelTimeSourceConsumer GetTimeSource(ScalarChannel scalar)
        {
            DatalogChannelSourceIdentifier id = scalar.Source.Id;
            if (_timeSeriesCollection.ContainsKey(id))
            {
                return _timeSeriesCollection[id];
            }
            var time = new DirectToSourceConsumer(scalar.Source.Log.SourceTimeSeries[id]);
            _timeSeriesCollection.Add(id, time);
            return time;
        }

        public void Cancel()
        {
            
        }
    }
}
