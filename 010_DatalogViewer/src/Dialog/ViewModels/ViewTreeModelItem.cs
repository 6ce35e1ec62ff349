using System.Collections.ObjectModel;

namespace DatalogViewer.Dialog.ViewModels
{
	/// <summary>
	/// Node for a grouped tree view, where each item holds its own children to any depth.
	/// </summary>
	public class ViewTreeModelItem
	{
		public ViewTreeModelItem()
		{
			// Starts with an empty collection so bindings and callers can add children without a
			// null check.
			Items = new ObservableCollection<ViewTreeModelItem>();
		}

		/// <summary>
		/// Gets or sets the title of this item.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets additional information about this item. For extensibility.
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// Gets or sets a collection of the inner items of this item.
		/// </summary>
		public ObservableCollection<ViewTreeModelItem> Items { get; set; }
	}
}
