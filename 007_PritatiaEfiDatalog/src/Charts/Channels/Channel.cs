/*
 * Defines the generic chart channel: a list of samples of one type owned by a channel source, plus
 * display settings (color, label, line and point style, scale, axis) that raise a change
 * notification only when they actually change. The constructor sets fixed defaults, copies label,
 * tooltip and color from an optional database record, and falls back to a color derived from the
 * id. Moving CurrentSampleAt picks the current sample and, through the source's time series, the
 * last status transition at or before that sample's time. ApplyPreferences resets or merges
 * settings against the baseline held in _prePreferenceSettings.
 */
using System;
using System.Collections.Generic;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Datalog.Charts.Preferences;
using System.Windows.Media;
using Pritatia.Efi.Datalog.Charts.Channels.Samples;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Database;

namespace Pritatia.Efi.Datalog.Charts.Channels {
    public class BooleanSeries {
        public BooleanSeries() { }
    }

    public abstract class Channel<TSampleData> : BaseChartItem,
        IChartableChannel, IDisposable {
        /// <summary>
        /// Status changes appended as they occur. StatusIndexForSample scans this list as if it
        /// were ordered by ascending Time, and LEDRequired reads its count.
        /// </summary>
        public List<ChannelStatus> StatusTransitions;

        /// <summary>
        /// Baseline preferences that ApplyPreferences passes to ChannelPreferences, either alone or
        /// together with the new preferences.
        /// </summary>
        protected ChannelPreferences _prePreferenceSettings;

        #region pref data

        /// <summary>
        /// These are nullable so an unset value can be told apart from a set one. ScalarChannel
        /// uses ?? to fill the scale-related fields only while they are still null.
        /// </summary>
        protected Color? _color;
        protected string _label;
        protected string _tooltip;
        protected bool? _visible;
        private ChartLineStyle? _lineStyle;
        private DataPointStyle? _pointStyle;
        private int? _weight;
        protected double? _min;
        protected double? _max;
        protected string _units;
        protected string _format;
        protected int? _smoothing;
        protected bool? _autoScale;
        protected bool? _axisVisible;
        protected AxisOrientation? _axisOrientation;
        private bool _selected;
        /// <summary>
        /// -1 means there is no current sample. CurrentSampleAt keeps this value either at -1 or at
        /// a valid index into Samples.
        /// </summary>
        private int _currSampleIndex = -1;

        #endregion

        private bool _disposedValue;

        public uint Id { get; protected set; }

        public int Index { get; protected set; }

        /// <summary>
        /// Computed from the bits of Id on every read, so it follows any later change to Id.
        /// </summary>
        public ChannelClasses Class {
            get {
                return ChannelBitConverter.ToChannelClass(Id);
            }
        }

        public bool Override { get; protected set; }

        public List<TSampleData> Samples { get; private set; }

        public SeriesStatistics Statistics { get; private set; }

        public ChannelSource<TSampleData> Source { get; set; }

        /// <summary>
        /// A null argument reapplies the baseline alone. Otherwise the new preferences are merged
        /// with the baseline.
        /// </summary>
        public void ApplyPreferences(IChartableChannel newChannelPreferences) {
            if (newChannelPreferences == null) {
                ChannelPreferences.SetPreferences(this, _prePreferenceSettings);
            } else {
                ChannelPreferences.MergePreferences(this, _prePreferenceSettings, newChannelPreferences);
            }
        }

        /// <summary>
        /// parent must be non-null because Index is read from its Id. Id is assigned after the
        /// database fields are copied, and the id-based color is applied last, so a color from the
        /// database takes precedence.
        /// </summary>
        public Channel(uint id, ChannelSource<TSampleData> parent, Channel dbChannelInfo = null) {
            this.Source = parent;
            this.Index = this.Source.Id.Index;
            this.Samples = new List<TSampleData>();
            this.StatusTransitions = new List<ChannelStatus>();
            this.Statistics = new SeriesStatistics();
            _currentSample = default(TSampleData);

            //this is where we set defaults
            _prePreferenceSettings = new ChannelPreferences();
            _lineStyle = ChartLineStyle.Solid;
            _pointStyle = DataPointStyle.Circle;
            _weight = 1;
            _axisVisible = false;
            _axisOrientation = Pritatia.Efi.Datalog.Charts.AxisOrientation.Left;
            _visible = true;
            this.Override = false;

            if (dbChannelInfo != null) {
                _label = dbChannelInfo.Label;
                _tooltip = dbChannelInfo.Tooltip;
                // Converts the database's System.Drawing color to a WPF color one channel at a
                // time. A record without a color leaves _color null, so the id-based default below
                // is used.
                _color = dbChannelInfo.Color is System.Drawing.Color c ? System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B) : null;
            }
            this.Id = id;
            this._color = _color ?? ChannelPreferences.MakeDefaultColor(this.Id);
        }

        /// <summary>
        /// Each setter from here on compares before assigning, so assigning the current value
        /// raises no notification.
        /// </summary>
        public Color? Color {
            get {
                return _color;
            }
            set {
                if (_color != value) {
                    _color = value;
                    RaisePropChanged(nameof(Color));
                }
            }
        }

        public string Label {
            get {
                return _label;
            }
            set {
                if (_label != value) {
                    _label = value;
                    RaisePropChanged(nameof(Label));
                }
            }
        }

        public string Tooltip {
            get {
                return _tooltip;
            }
            set {
                if (_tooltip != value) {
                    _tooltip = value;
                    RaisePropChanged(nameof(Tooltip));
                }
            }
        }

        public bool? Visible {
            get { return _visible; }
            set {
                if (_visible != value) {
                    _visible = value;
                    RaisePropChanged(nameof(Visible));
                }
            }
        }
        public ChartLineStyle? LineStyle {
            get { return _lineStyle; }
            set {
                if (_lineStyle != value) {
                    _lineStyle = value;
                    RaisePropChanged(nameof(LineStyle));
                }
            }
        }
        public DataPointStyle? PointStyle {
            get {
                return _pointStyle;
            }
            set {
                if (_pointStyle != value) {
                    _pointStyle = value;
                    RaisePropChanged(nameof(PointStyle));
                }
            }
        }
        public int? Weight { get { return _weight; } set {
                if (_weight != value) {
                    _weight = value;
                    RaisePropChanged(nameof(Weight));
                }
            }
        }
        public double? Min { get { return _min; }
            set {
                if (_min != value) {
                    _min = value;
                    RaisePropChanged(nameof(Min));
                }
            }
        }
        public double? Max { get { return _max; }
            set {
                if (_max != value) {
                    _max = value;
                    RaisePropChanged(nameof(Max));
                }
            }
        }
        public string Units {
            get { return _units; }
            set {
                if (_units != value) {
                    _units = value;
                    RaisePropChanged(nameof(Units));
                }
            }
        }
        public string Format {
            get { return _format; }
            set {
                if (_format != value) {
                    _format = value;
                    RaisePropChanged(nameof(Format));
                }
            }
        }
        public int? Smoothing {
            get { return _smoothing; }
            set {
                if (_smoothing != value) {
                    _smoothing = value;
                    RaisePropChanged(nameof(Smoothing));
                }
            }
        }
        public bool? AutoScale {
            get { return _autoScale; }
            set {
                if (_autoScale != value) {
                    _autoScale = value;
                    RaisePropChanged(nameof(AutoScale));
                }
            }
        }
        public bool? AxisVisible { get { return _axisVisible; }
            set {
                if (_axisVisible != value) {
                    _axisVisible = value;
                    RaisePropChanged(nameof(AxisVisible));
                }
            }
        }
        public AxisOrientation? AxisOrientation {
            get { return _axisOrientation; }
            set {
                if (_axisOrientation != value) {
                    _axisOrientation = value;
                    RaisePropChanged(nameof(AxisOrientation));
                }
            }
        }

        public bool IsSelected {
            get { return _selected; }
            set {
                if (_selected != value) {
                    _selected = value;
                    RaisePropChanged(nameof(IsSelected));
                }
            }
        }

        private TSampleData _currentSample;
        public TSampleData CurrentSample {
            get { return _currentSample; } 
        }

        /// <summary>
        /// Any out-of-range value, such as 10 with 10 samples or -5, stores -1 and resets
        /// CurrentSample to default. The notification is raised for CurrentSample, not for this
        /// property. When the index is -1 or there are no transitions, CurrentStatus keeps its
        /// previous value.
        /// </summary>
        public int CurrentSampleAt {
            get { return _currSampleIndex; }
            set {
                if (_currSampleIndex != value) {
                    if (value >= Samples.Count || value < 0) { _currSampleIndex = -1; } else { _currSampleIndex = value; }
                    if (_currSampleIndex == -1) {
                        _currentSample = default(TSampleData);
                    } else { _currentSample = Samples[_currSampleIndex]; }
                   
                    RaisePropChanged(nameof(CurrentSample));
                    var trInd = StatusIndexForSample(_currSampleIndex);
                    if (trInd >= 0) { CurrentStatus = StatusTransitions[trInd]; }
                }
            }
        }

        /// <summary>
        /// Reads the sample's timestamp from the log's time series for this source. It returns the
        /// index of the last transition whose Time is not after that timestamp, and falls back to 0
        /// even if transition 0 is later. Example: transitions at 0, 100 and 250 with a sample at
        /// 180 give 1. A negative index or an empty list gives -1.
        /// </summary>
        int StatusIndexForSample(int sampleIndex) {
            if (sampleIndex >= 0 && StatusTransitions.Count > 0) {
                long sampleTimeStamp = (long)Source.Log.SourceTimeSeries[Source.Id][sampleIndex];
                int chosenTransitionIndex = 0;
                for (int i = 1; i < StatusTransitions.Count; i++) {
                    if (StatusTransitions[i].Time > sampleTimeStamp) { break; }
                    chosenTransitionIndex = i;
                }

                return chosenTransitionIndex;
            } else { return -1; }
        }
        private ChannelStatus _currentStatus;
        /// <summary>
        /// The getter lazily creates a status with time 0, value 0 and the default resource, so
        /// readers never see null. The setter compares by reference, not by value.
        /// </summary>
        public ChannelStatus CurrentStatus {
            get {
                if (_currentStatus == null) {
                    _currentStatus = new ChannelStatus(0, 0, StatusResource.Default);
                }
                return _currentStatus;
            }
            protected set {
                if (!ReferenceEquals(_currentStatus, value)) {
                    _currentStatus = value;
                    RaisePropChanged(nameof(CurrentStatus));
                }
            }
        }

        /// <summary>
        /// True when there is more than one transition, or exactly one with a non-zero value. With
        /// no transitions it is false.
        /// </summary>
        public bool LEDRequired {
            get {
                int transitionCount = StatusTransitions.Count;
                if (transitionCount == 1) {
                    return (StatusTransitions[0].Value != 0);
                }

                return ((transitionCount) > 1);
            }
        }

        /// <summary>
        /// Override channels print their raw id instead of the converter's name. The visibility
        /// flag is appended after 'v'.
        /// </summary>
        public override string ToString() {
            string chanString;
            if (this.Override) { chanString = $"Unknown[{Id}]"; } else {
                chanString = ChannelBitConverter.ToString(Id);
            }

            return $"{chanString}[{Index}]v{Utility.BoolToString(_visible)}";
        }

        /// <summary>
        /// Only the first call does any work. A disposing call drops the source reference and
        /// empties both lists.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!_disposedValue) {
                if (disposing) {
                    this.Source = null;
                    this.Samples.Clear();
                    this.StatusTransitions.Clear();
                }

                _disposedValue = true;
            }
        }

        public void Dispose() {
            Dispose(true);
        }
    }

    /// <summary>
    /// Marker channels always pass id 0, so Class and the default color are both derived from 0.
    /// </summary>
    public abstract class MarkerChannel : Channel<MarkerSample> {
        public MarkerChannel(ChannelSource<MarkerSample> parent) : base(0, parent) {

        }

        public override string ToString() {
            return "MarkerCh:";
        }
    }

    public class EnumerationChannel
    {
        public EnumerationChannel() { }
    }
}
