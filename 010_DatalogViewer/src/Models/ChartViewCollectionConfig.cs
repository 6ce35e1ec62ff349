/*
 * Wraps a chart view collection with an editability flag and an optional reference to the
 * collection it was duplicated from. A collection created from just a name is always editable and
 * is never a duplicate. One built from an existing collection asks DefaultPermissionService
 * whether it is editable, and counts as a duplicate only when a base collection is passed.
 */
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Datalog.Charts.Views;
using Pritatia.Efi.Resources;
using System.Collections.ObjectModel;

namespace DatalogViewer.Models
{
    public class ChartViewCollectionConfig : ChartViewCollection
    {
        public bool IsEditable { get; }

        public ChartViewCollectionConfig(string name) : base(name)
        {
            IsEditable = true;
            this.DuplicateBase = null;
        }

        public bool IsDuplicate
        {
            get
            {
                // True exactly when a base collection was given to the copying constructor.
                return this.DuplicateBase != null;
            }
        }

        public ChartViewCollection DuplicateBase
        {
            get;
        }

        public ChartViewCollectionConfig(ChartViewCollection collection, ChartViewCollection basedOn = null)
            : base(collection) {
            IPermissionService perms = new DefaultPermissionService();

            this.IsEditable = perms.IsEditable(this);
            this.DuplicateBase = basedOn;
        }

        public ObservableCollection<ChartViewConfig> ChartViews { get; set; }
    }
}
