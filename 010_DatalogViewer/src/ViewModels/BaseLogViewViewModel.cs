/*
 * Abstract view model for the log shown in one chart view. Subclasses supply DataSet (one or more
 * ChartData, with Primary as the main one) and say whether it is a comparison. This class holds
 * the chart's shared cursor, pointer, selection and range state through IChartDisplayContext.
 * Choosing a view collection pushes its preferences into each data set, and Load,
 * RefreshStatistics and Dispose walk the data sets, skipping null entries. Times are in chart
 * seconds, with NaN meaning none is set.
 */
using DatalogViewer.Models;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Sdk;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace DatalogViewer.ViewModels
{
    /// <summary>
    /// The log behind one chart tab: its data sets, the chosen view collection and the chart's
    /// shared selection state.
    /// </summary>
    public abstract class BaseLogViewViewModel : BindableBase, IChartDisplayContext, IDisposable
    {
        protected IContainerExtension _container;
        private ChartViewCollection _lastCollection;
        private double _selectedTime = double.NaN;
        private double _pointerTime = double.NaN;
        private double _rangeStartTime = double.NaN;
        private double _rangeEndTime = double.NaN;
        private IChartableChannel _selectedItem;
        private ChartData _selected;
        private bool _rangeWindowEnable;

        protected BaseLogViewViewModel(IContainerExtension container)
        {
            _container = container;
            SelectedItems = new ObservableCollection<IChartableChannel>();
        }

        public ChartData Primary { get; protected set; }
        public abstract ChartData[] DataSet { get; protected set; }
        public abstract bool Comparing { get; }

        public virtual IList<IChartView> Filter
        {
            // Filter is read from and written to Primary; with no Primary, reads give null and
            // writes are dropped.
            get => Primary?.Filter;
            set { if (Primary != null) Primary.Filter = value; }
        }

        /// <summary>
        /// The chosen collection; its preferences are handed to every data set.
        /// </summary>
        public ChartViewCollection LastCollection
        {
            get => _lastCollection;
            set
            {
                // Only a changed, non-null value pushes preferences; data sets added later do not
                // receive them from here.
                if (SetProperty(ref _lastCollection, value) && value != null)
                {
                    var prefs = _container.Resolve<IPreferenceService>().GetCollectionService(value);
                    foreach (var data in DataSet ?? new ChartData[0])
                    {
                        if (data != null) data.CollectionPreferences = prefs;
                    }
                }
            }
        }

        public virtual void Load(CancellationToken cancellationToken)
        {
            foreach (var data in DataSet)
            {
                // Data sets load one after another on the calling thread, and each Load handles
                // the cancellation token itself.
                data?.Load(cancellationToken, null, true);
            }
        }

        /// <summary>
        /// Built fresh on each read from Primary's source URI, time span, source and notes, so
        /// Primary must be set.
        /// </summary>
        public RecentLogItem RecentItem => new RecentLogItem(Primary.SourceUri)
        {
            StartTimeMs = Primary.StartTimeMs,
            EndTimeMs = Primary.EndTimeMs,
            Source = Primary.Source?.ToString(),
            Notes = Primary.Notes
        };

        public Products[] GetRelavantProductList()
        {
            // Collects the distinct products across all sources of all non-null data sets. For
            // example, two logs from the same product give a one-element array, and no sources at
            // all give null.
            var products = DataSet.Where(d => d != null).SelectMany(d => d.Sources).Select(s => s.Product).Distinct().ToArray();
            return products.Length > 0 ? products : null;
        }

        /// <summary>
        /// Recomputes each channel's statistics over the selected range (chart seconds).
        /// </summary>
        public void RefreshStatistics()
        {
            foreach (var data in DataSet.Where(d => d != null))
            {
                // The shared range in chart seconds is converted separately for each data set by
                // its own FromChartTimeSeconds.
                double startMs = data.FromChartTimeSeconds(RangeStartTime);
                double endMs = data.FromChartTimeSeconds(RangeEndTime);
                foreach (var source in data.Sources)
                {
                    // Sources with no entry in SourceTimeSeries are skipped, leaving their
                    // channels' statistics as they were.
                    if (data.SourceTimeSeries.TryGetValue(source.Id, out var times))
                    {
                        foreach (var channel in source.Channels)
                        {
                            channel.Statistics.Refresh(channel.Samples, times, startMs, endMs);
                        }
                    }
                }
            }
        }

        #region IChartDisplayContext
        public double SelectedTime { get => _selectedTime; set => SetProperty(ref _selectedTime, value); }
        public double PointerTime { get => _pointerTime; set => SetProperty(ref _pointerTime, value); }
        public IChartableChannel SelectedItem { get => _selectedItem; set => SetProperty(ref _selectedItem, value); }
        public ChartData Selected { get => _selected; set => SetProperty(ref _selected, value); }
        public bool RangeWindowEnable { get => _rangeWindowEnable; set => SetProperty(ref _rangeWindowEnable, value); }
        public double RangeStartTime { get => _rangeStartTime; set => SetProperty(ref _rangeStartTime, value); }
        public double RangeEndTime { get => _rangeEndTime; set => SetProperty(ref _rangeEndTime, value); }
        public ObservableCollection<IChartableChannel> SelectedItems { get; }

        /// <summary>
        /// Sets start, then end, so a listener to RangeStartTime sees the new start alongside the
        /// old end.
        /// </summary>
        public void SetRange(double start, double end)
        {
            RangeStartTime = start;
            RangeEndTime = end;
        }
        #endregion

        /// <summary>
        /// A null DataSet is allowed here, and the selection state is left untouched.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var data in DataSet ?? new ChartData[0])
            {
                data?.Dispose();
            }
        }
    }
}
