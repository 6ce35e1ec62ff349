/*
 * Loads one datalog file into memory and keeps it in step with the file on disk. ChartData reads
 * the log through a DatalogReader and fills a dictionary of per-source timestamp lists. Every
 * channel's samples line up with these lists by index. Loading then adds a derived math source,
 * computes per-channel statistics and publishes each channel into one flat bindable collection.
 * Collection changes go through the WPF dispatcher when an application is running. Trimming the
 * start or end cuts the same count from each timestamp list and its channels, then writes the new
 * start, end and zero-time offset back to the file, while the other types here list log folders
 * and compute series statistics.
 */
using System;
using System.Collections.Generic;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Database;
using System.Linq.Expressions;
using System.Threading;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Datalog.IO;
using System.IO;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Collections;
using NCalc;
using System.Windows.Threading;
using Pritatia.Efi.Datalog.Charts.Loading;

namespace Pritatia.Efi.Datalog.Charts {
    public class ChartData : BaseChartItem, IDisposable, ILoadingStatus {

        /// <summary>
        /// Both stay NaN until Load fills them from the reader. Load assigns the backing fields
        /// directly and skips the setters, so loading never writes the times back to the file.
        /// </summary>
        private double _startTimeMs = Double.NaN, _endTimeMs = Double.NaN;
        private ICollectionPreferences _colPreferences;
        private IList<IChartView> _filter;

        private string _title;
        public int Index { get; protected set; }
        public string SourceDescription { get; internal set; }
        public Uri SourceUri { get; internal set; }
        public LogSourceIdentifier Source { get; protected set; }
        public bool TruncationDetected { get; protected set; }

        private int _loadedProgress;
        private bool _loaded;
        private bool _cancelled;
        /// <summary>
        /// Milliseconds added on top of the start time to place chart time zero; see
        /// ToChartTimeSeconds.
        /// </summary>
        private uint _zeroTimeOffsetMs;
        private int _bumpPosition;

        // Indexed by channel - key = the index,
        // value = what to do with this channel.
        internal ChannelStatusCollection StatusCollection {
            get;
            set;
        }

        private string _notes;

        /// <summary>
        /// Upper bound on how many leading timestamp gaps are used to estimate the sample interval.
        /// </summary>
        private const int IntervalAvgSamples = 15;

        public const double DefaultSmallestIntervalMs = 1.0D;
        /// <summary>
        /// NaN means the interval has not been computed yet; the first read of SmallestIntervalMs
        /// caches its result here.
        /// </summary>
        private double _smallestIntervalMs = Double.NaN;

        /// <summary>
        /// The other constructors chain here, so the collections exist before anything is loaded.
        /// </summary>
        internal ChartData() {
            this.SourceTimeSeries = new Dictionary<DatalogChannelSourceIdentifier, List<double>>();
            this.Sources = new ObservableCollection<ScalarChannelSource>();
            this.Channels = new ObservableCollection<object>();
            this._startTimeMs = Double.NaN;
            this._endTimeMs = Double.NaN;
        }

        public ChartData(PritatiaUUID id, int index) : this() {
        }

        public ChartData(Uri datalogLocation, int index, ICollectionPreferences preferences) : this() {
            this.Index = index;
            this.SourceUri = datalogLocation;
            FileInfo fi = new FileInfo(datalogLocation.LocalPath);
            // Drops the last four characters of the file name, so "session.dat" becomes "session".
            // A name shorter than four characters makes Remove throw.
            this.SourceDescription = fi.Name.Remove(fi.Name.Length - 4);
            this._colPreferences = preferences;
        }

        #region Primary Data Store
        /// <summary>
        /// This represents all the per-sample data in the system. Any scalar log channels
        /// must add an additional source here to the collection to align their data to the
        /// original time series. These are reference types - when we time-filter or otherwise
        /// screen out samples, we must apply the changes uniformly to all lists here to keep them in-sync
        /// </summary>
        public Dictionary<DatalogChannelSourceIdentifier, List<double>> SourceTimeSeries { get; private set; }
        #endregion

        #region Derived Data Representations
        /// <summary>
        /// A collection of bound/translated channel sources.
        /// </summary>
        public ObservableCollection<ScalarChannelSource> Sources { get; }
        public MarkerChannelSource Markers { get; private set; }
        /// <summary>
        /// This provides a useful flattened collection of all the available channel series in this
        /// instance, regardless of source. Works well for binding elsewhere. From this collection
        /// we can determine which channel sources are available as well, which is useful programmatically.
        /// </summary>
        public ObservableCollection<Object> Channels { get; internal set; }

        #endregion

        public double StartTimeMs {
            get => this._startTimeMs;
            set {
                if(this._startTimeMs != value) {
                    // The file is updated first. If the write fails, a DatalogException is thrown
                    // and the cached value and listeners stay unchanged. The cast to ulong drops
                    // any fraction of a millisecond in the file, while the cached double keeps it.
                    if(!Datalog.SetStartTime(SourceUri.LocalPath, (ulong)value)) {
                        throw new DatalogException(Sdk.Errors.EINVAL, "Failed to set start time");
                    }
                    this._startTimeMs = value;
                    RaisePropChanged(nameof(StartTimeMs));
                }
            }
        }

        public double EndTimeMs {
            get => this._endTimeMs;
            set {
                if(this._endTimeMs != value) {
                    // Same write-first rule as StartTimeMs: a failed file update throws before the
                    // field changes.
                    if(!Datalog.SetEndTime(SourceUri.LocalPath, (ulong)value)) {
                        throw new DatalogException(Sdk.Errors.EINVAL, "Failed to set end time");
                    }
                    this._endTimeMs = value;
                    RaisePropChanged(nameof(EndTimeMs));
                }
            }
        }

        #region Presentation Logic
        public ICollectionPreferences CollectionPreferences {
            get => _colPreferences;
            set {
                if(!Object.ReferenceEquals(this._colPreferences, value)) {
                    _colPreferences = value;
                    // Reapplies per-channel preferences to the loaded channels before listeners
                    // hear of the change.
                    this.SwapPreferences();
                    RaisePropChanged(nameof(CollectionPreferences));
                }
            }
        }
        #endregion

        /// <summary>
        /// Short text for logging a filter: "fltr[null]", or the item count such as "fltr[3]".
        /// </summary>
        private String PrintObservable(IList<IChartView> filter) {
            if(filter == null) {
                return "fltr[null]";
            }
            return "fltr[" + filter.Count + "]";
        }
        public IList<IChartView> Filter {
            get => _filter;
            set {
                if(!Object.ReferenceEquals(this._filter, value)) {
                    _filter = value;
                    RaisePropChanged(nameof(Filter));
                }
            }
        }

        public string Title {
            get => _title;
            set {
                if(_title != value) {
                    _title = value;
                    RaisePropChanged(nameof(Title));
                }
            }
        }

        public int PercentLoaded {
            get => _loadedProgress;
            set {
                if(_loadedProgress != value) {
                    _loadedProgress = value;
                    RaisePropChanged(nameof(PercentLoaded));

                    // Raised on each change of value, including the final 100 that Load sets in
                    // its finally block, whatever the outcome.
                    LoadCompletedUpdate?.Invoke(_loadedProgress);
                }
            }
        }

        public bool Loaded {
            get => _loaded;
            set {
                if(_loaded != value) {
                    _loaded = value;
                    RaisePropChanged(nameof(Loaded));
                }
            }
        }

        public bool Cancelled {
            get => _cancelled;
            set {
                if(_cancelled != value) {
                    _cancelled = value;
                    RaisePropChanged(nameof(Cancelled));
                }
            }
        }

        /// <summary>
        /// Set from the reader during Load. The time conversions below count from StartTimeMs, not
        /// from this value.
        /// </summary>
        public long Origin { get; private set; }
        public uint ZeroTimeOffsetMs {
            get => this._zeroTimeOffsetMs;
            set {
                if(this._zeroTimeOffsetMs != value) {
                    // Unlike the start and end setters, a failed file write is silent here: the
                    // old offset is kept and no change is raised.
                    if(Datalog.SetZeroTimeOffset(SourceUri.LocalPath, value)) {
                        this._zeroTimeOffsetMs = value;
                        RaisePropChanged(nameof(ZeroTimeOffsetMs));
                    }
                }
            }
        }

        public int BumpPosition {
            get => _bumpPosition;
            set {
                if(_bumpPosition != value) {
                    _bumpPosition = value;
                    RaisePropChanged(nameof(BumpPosition));
                }
            }
        }


        /// <summary>
        /// Expression examples( for boolean ) A >= yy ; A >55 and A <100
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="expr"></param>
        /// <returns></returns>
        public double When(ScalarChannel channel, string expr) {

            // expr is used as a format string, and each sample replaces {0} before NCalc evaluates
            // it. For example, "{0} > 55" with sample 60 becomes "60 > 55", which is true. The
            // method returns the timestamp at the same index in the channel source's time series
            // for the first true sample. Non-boolean results count as no match, and NaN means no
            // sample matched.
            for(int i = 0; i < channel.Samples.Count; i++) {
                var exp = new NCalc.Expression(string.Format(expr, channel.Samples[i]));
                var result = exp.Evaluate();

                if(result is bool) {
                    bool hit = (bool)result;
                    if(hit) {
                        return this.SourceTimeSeries[channel.Source.Id][i];
                    }
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Predicate example( for boolean )
        /// example (a) => a >= yy;  (a) =>a >55 and A <100
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public double When(ScalarChannel channel, Func<double, bool> predicate) {
            // Same search as the string overload, with a delegate: it returns the timestamp of the
            // first accepted sample, or NaN.
            for(int i = 0; i < channel.Samples.Count; i++) {
                bool bMatch = predicate(channel.Samples[i]);
                if(bMatch) {
                    return this.SourceTimeSeries[channel.Source.Id][i];
                }
            }
            return double.NaN;
        }

        public string Notes {
            get => _notes;
            set {
                if(_notes != value) {
                    // The notes are written to the datalog file before the cached copy and
                    // listeners are updated.
                    Datalog.SetNotes(SourceUri.LocalPath, value);
                    _notes = value;
                    RaisePropChanged(nameof(Notes));
                }
            }
        }

        public double SmallestIntervalMs {
            get {
                // Uses the timestamps of the source with the most samples. It sums up to the first
                // 15 consecutive gaps and divides by the smaller of the sample count and 15, so 20
                // samples 10 ms apart give 150 / 15 = 10 ms. An empty dictionary yields a null
                // key, which throws and is logged. The finally block then replaces a zero,
                // negative or NaN result with 1 ms, and that value is cached.
                if(Double.IsNaN(this._smallestIntervalMs)) {
                    try {
                        List<double> timestamp = this.SourceTimeSeries[HighestIntervalId];
                        double intervalSum = 0;
                        for(int i = 0; i < timestamp.Count - 1 && i < IntervalAvgSamples; i++) {
                            intervalSum += timestamp[i + 1] - timestamp[i];
                        }
                        this._smallestIntervalMs = intervalSum / Math.Min(timestamp.Count, IntervalAvgSamples);
                    }
                    catch(Exception e) {
                        Datalog.Logger.Error($"smllstint:[{e.Message}] {HighestIntervalId}");
                    }
                    finally {
                        //Relatively safe return value
                        if(this._smallestIntervalMs <= 0 || Double.IsNaN(this._smallestIntervalMs)) {
                            this._smallestIntervalMs = DefaultSmallestIntervalMs;
                        }
                    }
                }
                return this._smallestIntervalMs;
            }
        }

        /// <summary>
        /// Generally speaking, we want to do our filtering and downsampling based on whichever
        /// timeseries has the most samples. We determine this here.
        /// </summary>
        public DatalogChannelSourceIdentifier HighestIntervalId {
            get {
                // Only a strictly larger count wins, so among equal-length series the first one
                // enumerated is kept. It returns null when there are no series, and a new
                // identifier built from the winning key.
                DatalogChannelSourceIdentifier bestIntervalSourceId = null;
                List<double> bestTimestamps = null;
                foreach(var ts in this.SourceTimeSeries) {
                    if(bestTimestamps == null || ts.Value.Count > bestTimestamps.Count) {
                        bestTimestamps = ts.Value;
                        bestIntervalSourceId = new DatalogChannelSourceIdentifier(ts.Key);
                    }
                }

                return bestIntervalSourceId;
            }
        }

        public bool FindDataSource(DatalogChannelSourceIdentifier id, out ScalarChannelSource seriesSource) {
            seriesSource = null;
            // Linear search of Sources by Id equality; seriesSource is null whenever false is
            // returned.
            for(int i = 0; i < this.Sources.Count; i++) {
                if(this.Sources[i].Id.Equals(id)) {
                    seriesSource = this.Sources[i];
                    return true;
                }
            }
            return false;
        }

        private void DoInflate(CancellationToken cancellationToken, DatalogReader reader, bool ignoreErrors = true) {
            // ChartDataBuilder fills this instance from the reader and is disposed as soon as
            // Inflate returns.
            using(ChartDataBuilder builder = new ChartDataBuilder(this, reader, CancellationToken.None, ignoreErrors)) {
                builder.Inflate();
            }
        }

        public delegate void LoadStatusEvent(int percent);

        public event LoadStatusEvent LoadCompletedUpdate;
        public void Load(ICollectionPreferences newCollectionPreferences = null) {
            this.Load(CancellationToken.None, newCollectionPreferences);
        }

        public void Load(CancellationToken cancellationToken, ICollectionPreferences newCollectionPreferences = null, bool ignoreErrors = true) {
            // A chart loads once, and later calls return at once while Loaded is true. A cancelled
            // or failed load leaves Loaded false, so Load will run again.
            if(this.Loaded) {
                return;
            }

            if(newCollectionPreferences != null) {
                // Assigned through the property, so the change is raised and SwapPreferences runs
                // over whatever sources already exist.
                CollectionPreferences = newCollectionPreferences;
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();
            //This requires that all our datum are reset.
            this.StatusCollection = new ChannelStatusCollection(this, DatabaseProvider.Instance.GetDatabase<PritatiaProductDb>());
            using(DatalogReader reader = new DatalogReader(this.SourceUri.LocalPath, this)) {
                // Origin and zero offset come from the reader before inflation. The offset goes
                // straight to the field, so nothing is written back to the file.
                this.Origin = reader.OriginMs;
                this._zeroTimeOffsetMs = reader.ZeroTimeOffsetMs;
                try {
                    sw.Restart();
                    DoInflate(cancellationToken, reader);
                    sw.Restart();

                    if(!cancellationToken.IsCancellationRequested) {
                        // Math channels are derived from the inflated timestamps, so they are
                        // built only after DoInflate and skipped once cancellation is requested.
                        SetupMathChannels();
                    }

                    sw.Restart();
                    //We need the SOURCES put into the data object before we activate XAML elements like comboboxes.
                    bool bIsDesignTime = Application.Current == null;

                    for(int i = 0; i < this.Sources.Count && !cancellationToken.IsCancellationRequested; i++) {
                        ScalarChannelSource src = this.Sources[i];
                        // Statistics for each source, including the math source added above, are
                        // computed before its channels are published.
                        CalculateChannelStats(src);

                        foreach(var chSeries in src.Channels) {
                            if(!bIsDesignTime) {
                                // Invoke blocks this thread until the dispatcher adds the channel,
                                // so Channels keeps source order and is changed on the UI thread.
                                // Without an Application, as in the designer, the add happens
                                // directly.
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => {
                                    this.Channels.Add(chSeries);
                                }));
                            }
                            else {
                                this.Channels.Add(chSeries);
                            }
                        }
                    }

                    sw.Restart();

                    /* 
                     * These property assignments were originally deferred until the end of loading because
                     * we relied on the chart preferences to understand how to handle clipping - but this
                     * preference approach was deprecated and replaced with decorator handling per decorator,
                     * so there is no remaining need to defer these property changes
                     */
                    this._notes = reader.Notes;
                    this.Source = reader.Source;
                    this.TruncationDetected = reader.TruncationDetected;
                    // A truncated log takes its range from the first and last timestamps actually
                    // read, instead of the recorded start and end.
                    if(reader.TruncationDetected) {
                        this._startTimeMs = reader.FirstTimestamp;
                        this._endTimeMs = reader.LastTimetamp;
                    }
                    else {
                        this._startTimeMs = reader.StartMs;
                        this._endTimeMs = reader.EndMs;
                    }

                    // Cancellation sets Cancelled and leaves Loaded false. An exception skips both
                    // and is only logged below.
                    if(cancellationToken.IsCancellationRequested) {
                        Cancelled = true;
                    }
                    else {
                        Cancelled = false;
                        Loaded = true;
                    }
                }
                catch (Exception e) {
                    Datalog.Logger.Error($"ldng:[{ e.Message}]");
                }
                finally {
                    // Runs on success, cancellation and failure alike, so the progress reported to
                    // listeners ends at 100.
                    PercentLoaded = 100;
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// @warn - this is deprecated.
        /// It's here because we only need the source to basically preserve compatibility with legacy chart comparison.
        /// Once you have data to use it's no longer required.
        /// </summary>
        private bool IsSameIdSource(ChannelInfo channelInfo, DatalogChannelSourceIdentifier src) {
            // Matches record id, firmware major and minor narrowed to bytes, product and serial; a
            // null src never matches.
            return src != null && src.RecordId == channelInfo.Source.InstanceId
                && src.Major == (byte)channelInfo.Source.FirmwareVersion.Major
                && src.Minor == (byte)channelInfo.Source.FirmwareVersion.Minor
                && src.Product == channelInfo.Source.Product
                && src.Serial == (SerialNumber)channelInfo.Source.Serial;
        }

        /// <summary>
        /// Bit of a hack, changing preferences causes the data source institution
        /// to be multi-threaded race where changing scale causes abandoning after
        /// a couple hundred changes. This helps alleviate this by doing it all on
        /// the dispatch thread, but we should consider another approach to handling
        /// this problem.
        /// </summary>
        private void SwapPreferences() {
            // Each channel's preferences are looked up by its own source's product and serial, its
            // channel id and this chart's Index. With no collection preferences, every channel
            // gets null. ApplyPreferences runs through a blocking Invoke at Background priority,
            // so the lambda reads iChIndex before it is incremented. A non-blocking call would see
            // later values. There is no designer branch here, so Application.Current must be set.
            for(int i = 0; i < this.Sources.Count; i++) {
                int iChIndex = 0;
                ScalarChannelSource src = this.Sources[i];
                while(iChIndex < src.Channels.Count) {
                    IChartableChannel ch = src.Channels[iChIndex];

                    ChannelPreferences newChPrefs = null;
                    if(this._colPreferences != null) {
                        //Some channel cases we want to use the original source
                        //So we can't just pull the attributes in from the same
                        //source - we need the original. 
                        PritatiaProductIdentifier hProd = new PritatiaProductIdentifier(src.Channels[iChIndex].Source.Product,(ulong)src.Channels[iChIndex].Source.Id.Serial);
                        newChPrefs = this._colPreferences.GetChannelPreferences(
                            hProd, 
                            ch.Id, this.Index, null 
                        );
                    }
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => {
                        src.Channels[iChIndex].ApplyPreferences(newChPrefs);
                    }));

                    iChIndex++;
                }
            }
        }

        public void SetStartPoint(double targetStartTime) {
            // Valid only after a completed load and with a real time; otherwise a plain Exception
            // is thrown before anything changes.
            if(!this.Loaded || double.IsNaN(targetStartTime)) {
                throw new Exception("TODO: add exception handling");
            }

            uint newZeroTimeOffsetMs = 0;

            foreach(IChannelSource src in this.Sources) {
                // RemoveAll returns how many timestamps fell before the target. That same count is
                // cut from the front of each channel's samples, which relies on ascending
                // timestamps so the removed entries are the leading ones. A source's channels
                // share this list, so it is trimmed once per source.
                int removed = this.SourceTimeSeries[src.Id].RemoveAll(time => time < targetStartTime);

                if(src is ScalarChannelSource scalarChSrc) {
                    foreach(var ch in scalarChSrc.Channels) {
                        ch.Samples.RemoveRange(0, removed);
                    }
                    // Statistics are recomputed on the trimmed samples.
                    this.CalculateChannelStats(scalarChSrc);
                }
                else if(src is MarkerChannelSource mChSource) {
                    foreach(var ch in mChSource.Channels) {
                        ch.Samples.RemoveRange(0, removed);
                    }
                }
            }
            
            // Keeps the zero point at the same absolute time where possible: offset = (old start +
            // old offset) - new start, clamped to 0. For example, start 1000, offset 500 and
            // target 1200 give 300, while target 1800 would give -300 and so 0.
            long newZeroTime = (long)((this._startTimeMs + this._zeroTimeOffsetMs) - targetStartTime);
            if(newZeroTime < 0) {
                newZeroTimeOffsetMs = 0;
            }
            else {
                newZeroTimeOffsetMs = ((uint)newZeroTime);
            }

            // The offset is written before the start time. If this write fails, the samples are
            // already trimmed but neither time is changed.
            if(!Datalog.SetZeroTimeOffset(this.SourceUri.LocalPath, newZeroTimeOffsetMs)) {
                throw new DatalogException(Sdk.Errors.EINVAL, "Setting zero time");
            }

            this._zeroTimeOffsetMs = newZeroTimeOffsetMs;
            // Goes through the setter, so the new start is written to the file and raised. The
            // offset field above was set directly, so no ZeroTimeOffsetMs change is raised.
            this.StartTimeMs = targetStartTime;
        }

        public void SetEndPoint(double targetEndTime) {
            if(!this.Loaded || double.IsNaN(targetEndTime)) {
                throw new Exception("TODO: add exception class and message");
            }
            foreach(IChannelSource src in this.Sources) {
                // Mirror of SetStartPoint: the count of timestamps after the target is cut from
                // the end of each channel's samples.
                int removed = this.SourceTimeSeries[src.Id].RemoveAll(time => time > targetEndTime);

                if(src is ScalarChannelSource scalarChSrc) {
                    foreach(var ch in scalarChSrc.Channels) {
                        ch.Samples.RemoveRange(ch.Samples.Count - removed, removed);
                    }
                    this.CalculateChannelStats(scalarChSrc);
                }
                else if(src is MarkerChannelSource mChSource) {
                    foreach(var ch in mChSource.Channels) {
                        ch.Samples.RemoveRange(ch.Samples.Count - removed, removed);
                    }
                }
            }
            // Correct the origin of the time series only if this change would
            // discard data. (we leave partial-stub zero time offsets during a chart load)
            if((this._startTimeMs + this._zeroTimeOffsetMs) > targetEndTime) {
                // For example, start 1000 and offset 500 put zero at 1500. Ending at 1400 would
                // leave zero past the end, so the offset is written as 0.
                if(!Datalog.SetZeroTimeOffset(this.SourceUri.LocalPath, 0)) {
                    throw new DatalogException(Sdk.Errors.EINVAL, "Setting zero time");
                }

                this._zeroTimeOffsetMs = 0;
            }

            // Written to the file and raised through the setter.
            this.EndTimeMs = targetEndTime;
        }

        private void CalculateChannelStats(ChannelSource<float> channelSource) {
            // Refreshes each non-null channel's statistics from its samples and its source's
            // timestamp list. The source's Id must be a key in SourceTimeSeries, or the lookup
            // throws.
            for(int i = 0; i < channelSource.Channels.Count; i++) {
                var ch = channelSource.Channels[i];
                if(ch != null) {
                    ch.Statistics.Refresh(
                        ch.Samples,
                        this.SourceTimeSeries[channelSource.Id]
                    );
                }
            }
        }

        private void SetupMathChannels() {
            // With no timestamp series at all, no math source is created.
            if(SourceTimeSeries.Count > 0) {
                bool bIsDesignTime = Application.Current == null;
                // The math source gets its own copy of the densest source's timestamps, so each
                // list is trimmed once with its own samples.
                List<double> timestamp = new List<double>(SourceTimeSeries[this.HighestIntervalId]);
                // The math source is built over the copied list and registered under its own Id,
                // so SetStartPoint and SetEndPoint trim it like any other source.
                MathChannelSource mathChannelSource = new MathChannelSource(
                    (Sdk.Products)0xFFFE,
                    timestamp, this
                );
                SourceTimeSeries[mathChannelSource.Id] = timestamp;
                // The saved math channels of the user database are created in the math source.
                foreach(var mathChannel in DatabaseProvider.Instance.GetDatabase<PritatiaUserDb>().DeserializeAll<Pritatia.Efi.Database.User.MathChannel>()) {
                    mathChannelSource.Channels.Add(new ScalarMathChannel(mathChannelSource, mathChannel, this._colPreferences));
                }

                if(!bIsDesignTime) {
                    // Added through a blocking dispatcher call like the channels in Load, or
                    // directly when there is no Application.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => {
                        this.Sources.Add(mathChannelSource);
                    }));
                }
                else {
                    this.Sources.Add(mathChannelSource);
                }
                foreach(ScalarMathChannel mathChannel in mathChannelSource.Channels) {
                    // Series are calculated once the source is in Sources, from the same copied
                    // timestamps.
                    mathChannel.CalculateSeries(timestamp);
                }
            }
        }

        #region IDisposable
        private bool disposedValue;
        protected virtual void Dispose(bool disposing) {
            // disposedValue makes repeat calls do nothing. The timestamp lists are cleared in
            // place, so every holder of the same list objects sees them empty.
            if(!disposedValue) {
                if(disposing) {
                    this.Channels.Clear();
                    foreach(var ch in this.Sources) {
                        ch.Dispose();
                    }

                    foreach(var srcId in this.SourceTimeSeries.Values) {
                        srcId.Clear();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose() {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
        #endregion

        public override string ToString() {
            return this.SourceDescription;
        }


        public double ToChartTimeSeconds(double timeMs) {
            // Casts the start time to long, dropping any fraction. For example, time 5000 ms with
            // start 1000 and offset 500 gives (5000 - 1000 - 500) / 1000 = 3.5 s.
            return ToChartTimeSeconds(timeMs, (long)this._startTimeMs, this._zeroTimeOffsetMs);
        }

        public double FromChartTimeSeconds(double timeMs) {
            // Inverse of ToChartTimeSeconds, taking chart seconds: 3.5 with offset 500 and start
            // 1000 gives 5000 ms.
            return (timeMs * 1000) + this._zeroTimeOffsetMs + this._startTimeMs;
        }

        public static ChartData[] Compare(ChartData[] existingStandAloneData) {
            // Fewer than two charts returns null. The result always has five slots. The first
            // min(length, 5) hold new, unloaded ChartData for the same files, indexed by position
            // and sharing the first chart's preferences; the rest stay null.
            if(existingStandAloneData.Length < 2) {
                return null;
            }

            var colPrefs = existingStandAloneData[0]._colPreferences;

            ChartData[] result = new ChartData[5];
            var len = Math.Min(existingStandAloneData.Length, 5);
            for(int i = 0; i < len; i++) {
                result[i] = new ChartData(existingStandAloneData[i].SourceUri, i, colPrefs);
            }
            for(int i = existingStandAloneData.Length; i < 5; i++) {
                result[i] = null;
            } return result;
        }

        public static void GroupComparison(
            IChartableChannel indexedChannel,
            ChartData[] dataset, 
            IList<IChartableChannel> group,
            Func<int, IChartableChannel> indexNotFoundPlaceHolder = null
        ) {
            // Adds one entry per dataset slot in order: the indexed channel itself at its own
            // Index, otherwise the first channel with an equal Id from that slot. A slot with no
            // match gets the placeholder, or null when no factory is given. A null dataset slot
            // adds nothing, so later entries shift down one position.
            for(int i = 0; i < dataset.Length; i++) {
                if(i != indexedChannel.Index) {
                    var ds = dataset[i];
                    if(ds != null) {
                        if(ds.Channels.FirstOrDefault((c) => ChartableChannelEqual(indexedChannel, c)) is IChartableChannel c2) {
                            group.Add(c2);
                        }
                        else {
                            group.Add(indexNotFoundPlaceHolder != null ? indexNotFoundPlaceHolder(i) : null);
                        }
                    }
                }
                else {
                    group.Add(indexedChannel);
                }
            }
        }

        public static bool ChartableChannelEqual(IChartableChannel l, object r) {
            // True for the same reference, or for another IChartableChannel whose Id compares
            // equal with ==; anything else, including a null r with a non-null l, is false.
            if(Object.ReferenceEquals(l, r)) {
                return true;
            }
            if(r is IChartableChannel right) {
                return l.Id == right.Id;
            }
            return false;
        }

        public static double ToChartTimeSeconds(double timeMs, long originMs, uint zeroTimeMs) {
            return (double)(timeMs - originMs - zeroTimeMs) / 1000.0;
        }

        public static void ToggleAxisVisibility(IChartableChannel channel, AxisOrientation targetOrientation) {
            // An unset visibility counts as hidden. A visible axis moved to a different
            // orientation stays visible; otherwise visibility flips. So a visible axis with a new
            // target stays shown at the target, a visible axis with the same target is hidden, and
            // a hidden one is shown at the target.
            bool isVisibleLeft = channel.AxisVisible ?? false;
            bool assertTo = !isVisibleLeft;
            if(targetOrientation != channel.AxisOrientation && isVisibleLeft) {
                assertTo = isVisibleLeft;
            }
            channel.AxisVisible = assertTo;
            channel.AxisOrientation = targetOrientation;
        }
    }

    /// <summary>
    /// One log folder: its name and creation time come from the directory, and the log file inside
    /// is found on first use.
    /// </summary>
    public class DatalogResourceItem {
        private string _datalogPath = null;
        private string _path = null;

        public string Name { get; set; }

        public string Datalog {
            get {
                // Resolved once: if the folder holds exactly one file, that file's path is used,
                // otherwise an empty string. The result is cached, so the folder is not read
                // again. File.GetAttributes throws when the path no longer exists.
                if (this._datalogPath == null) {
                    var ft = File.GetAttributes(_path);
                    if(ft.HasFlag(FileAttributes.Directory)) {
                        var files = Directory.GetFiles(_path);
                        if(files.Length == 1) {
                            this._datalogPath = files[0];
                        }
                    }

                    if(this._datalogPath == null) {
                        this._datalogPath = string.Empty;
                    }
                }
                return this._datalogPath;
            }
        }

        public DateTime Creation { get; set; }

        internal DatalogResourceItem(DirectoryInfo root) {
            this.Name = root.Name;
            this._path = root.FullName;
            this.Creation = root.CreationTime;
        }

        public override string ToString() {
            // Items created today show "Today" in place of the date and time.
            if(Creation.Date == DateTime.Now.Date) {
                return $"Today - {Name}";
            }
            return $"{this.Creation.ToString()} - {Name}";
        }
    }

    public class OpenDatalogViewModel {
        public OpenDatalogViewModel() {
            // Lists log folders newest first: the hdl folder under the data root, then the one
            // under the module root for the BASE product. Any exception is swallowed, so a missing
            // first folder leaves the list empty and the second is never read.
            try {
                this.Logs = new ObservableCollection<DatalogResourceItem>();
                var rootDir = new DirectoryInfo(System.IO.Path.Combine(LocatorProvider.Instance.PritatiaDataRootPath, "hdl"));

                var items = rootDir.EnumerateDirectories().OrderByDescending((f) => f.CreationTime);
                foreach(var item in items) {
                    Logs.Add(new DatalogResourceItem(item));
                }

                var modRootDir = new DirectoryInfo(System.IO.Path.Combine(LocatorProvider.Instance.PritatiaModulesRootPath, Pritatia.Efi.Sdk.Products.BASE.ToString(), "hdl"));
                var modItems = modRootDir.EnumerateDirectories().OrderByDescending((f) => f.CreationTime);
                foreach(var item in modItems) {
                    Logs.Add(new DatalogResourceItem(item));
                }
            }
            catch { }
        }

        public DatalogResourceItem Result { get; private set; }

        public ObservableCollection<DatalogResourceItem> Logs { get; set; }
    }

    public class SeriesStatistics : BaseChartItem {

        internal void Refresh(List<float> samples, List<double> timestamps) {
            // Needs at least two samples and two timestamps; otherwise earlier values stay. Slope
            // is the start-to-end change per second of time span, and the deviation divides by n -
            // 1. For samples 2, 4, 6 at 0, 1000, 2000 ms: delta 4, span 2 s, slope 2; mean 4,
            // squared deviations 8, 8 / 2 = 4, deviation 2.
            if(samples.Count > 1 && timestamps.Count > 1) {
                this.Min = samples.Min();
                this.Max = samples.Max();
                this.Average = samples.Average();
                this.Start = samples.First();
                this.End = samples.Last();

                this.Delta = this.End - this.Start;
                var sampleTime = timestamps.Max() - timestamps.Min();
                sampleTime /= 1000.0;//to convert ms to sec
                this.Slope = this.Delta / sampleTime;

                double average = this.Average;
                double stdDevAdder = samples.Sum((float value) => { return Math.Pow(value - average, 2); });
                this.StandardDv = Math.Sqrt(stdDevAdder / (samples.Count - 1));
            }
        }

        public void Refresh(List<float> samples, List<double> timestamps, double startTime, double endTime) {
            if(timestamps.Count > 0) {
                // startIdx is the first timestamp at or after startTime, and endIdx the first
                // after endTime. Both ends are included, so the first sample past endTime is
                // counted when one exists. Timestamps 0, 10, 20, 30, 40 with window 10 to 25 give
                // indices 1 to 3: 10, 20, 30. Missing indices fall back to the first and last
                // entry, and a range of fewer than two entries leaves the values unchanged.
                int startIdx = timestamps.FindIndex(t => t >= startTime);
                int endIdx = timestamps.FindIndex(t => endTime < t);

                if(startIdx < 0) {
                    startIdx = 0;
                }

                if(endIdx < 0) {
                    endIdx = timestamps.Count - 1;
                }
                if(endIdx <= startIdx) {
                    return;
                }

                int count = endIdx - startIdx + 1;
                this.Refresh(samples.GetRange(startIdx, count), timestamps.GetRange(startIdx, count));
            }
        }

        private double _min;
        public double Min {
            get => _min;

            private set {
                if(_min != value) {
                    _min = value;
                    RaisePropChanged(nameof(Min));
                }
            }
        }

        private double _max;
        public double Max {
            get => _max;
            private set {
                if(_max != value) {
                    _max = value;
                    RaisePropChanged(nameof(Max));
                }
            }
        }

        private double _average;
        public double Average {
            get => _average;
            private set {
                if(_average != value) {
                    _average = value;
                    RaisePropChanged(nameof(Average));
                }
            }
        }

        private double _standardDv;
        public double StandardDv {
            get => _standardDv;
            private set {
                if(_standardDv != value) {
                    _standardDv = value;
                    RaisePropChanged(nameof(StandardDv));
                }
            }
        }

        private double _start;
        public double Start {
            get => _start;
            private set {
                if(_start != value) {
                    _start = value;
                    RaisePropChanged(nameof(Start));
                }
            }
        }

        private double _end;
        public double End {
            get => _end;
            private set {
                if(_end != value) {
                    _end = value;
                    RaisePropChanged(nameof(End));
                }
            }
        }

        private double _delta;
        public double Delta {
            get => _delta;
            private set {
                if(_delta != value) {
                    _delta = value;
                    RaisePropChanged(nameof(Delta));
                }
            }
        }

        private double _slope;
        public double Slope {
            get => _slope;
            private set {
                if(_slope != value) {
                    _slope = value;
                    RaisePropChanged(nameof(Slope));
                }
            }
        }


        public override string ToString() {
            // Delta is printed without the two-decimal format used for the other values.
            return $"({this._min:f2},{this._max:f2}, {this._delta}) avg:{this._average:f2} slp:{this._slope:f2}";
        }
    }

}
