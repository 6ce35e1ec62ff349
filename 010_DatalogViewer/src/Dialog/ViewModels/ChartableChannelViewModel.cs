using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi;
using Prism.Mvvm;
using System;

namespace DatalogViewer.Dialog.ViewModels
{
	/// <summary>
	/// Wraps a chartable channel with the device it came from, and tracks whether it has been
	/// placed on a chart.
	/// </summary>
	public class ChartableChannelViewModel : BindableBase
	{
		private IChartableChannel _channelInstance;

		/// <summary>
		/// Gets or sets the wrapped metadata object for this view model.
		/// </summary>
		public IChartableChannel ChannelInstance
		{
			get => _channelInstance;
			set
			{
				_channelInstance = value;
				RaisePropertyChanged(nameof(ChannelInstance));
			}
		}

		/// <summary>
		/// Gets the source information about this channel;
		/// </summary>
		public PritatiaProductIdentifier Source { get; }

		private bool _assigned;
		/// <summary>
		/// Gets or sets whether this instance has been assigned to a child in the view model
		/// </summary>
		public bool AssignedToView
		{
			get => _assigned;
			set
			{
				_assigned = value;
				RaisePropertyChanged(nameof(AssignedToView));
			}
		}

		public ChartableChannelViewModel(IChartableChannel wrappedInstance, PritatiaProductIdentifier src)
		{
			// Only the constructor rejects null, so the ChannelInstance setter can still be given
			// null later.
			if (wrappedInstance == null)
			{
				throw new ArgumentNullException(nameof(wrappedInstance));
			}

			ChannelInstance = wrappedInstance;
			// Source is fixed at construction and is not checked for null.
			Source = src;
		}
	}
}
