using System.Collections.ObjectModel;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL
{
	/// <summary>
	/// Represents a group of one or more parameters in the translation table
	/// </summary>
	public class EfiRegionDELETETHISMaybe
	{
		/// <summary>
		/// Creates a region for the given group
		/// </summary>
		/// <param name="grp">Group ID</param>
		public EfiRegionDELETETHISMaybe(ParameterGroups grp)
		{
			// Items always starts empty rather than null, so callers can add records without a
			// check.
			Group = grp;
			Items = new ObservableCollection<TranslationRecord>();
		}

		/// <summary>
		/// Gets the Id of the group containing the tuning paramters
		/// </summary>
		public ParameterGroups Group { get; internal set; }

		/// <summary>
		/// Gets the tuning paramters in this group
		/// </summary>
		public ObservableCollection<TranslationRecord> Items { get; internal set; }
	}
}
