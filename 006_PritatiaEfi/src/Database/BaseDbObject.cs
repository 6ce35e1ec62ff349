/*
 * Base for database row objects that keep the flags Dirty, Exists and IsDefault and raise
 * PropertyChanged for bindings. DuplicateForUser resets those flags so a copied object counts as a
 * new, unsaved row.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pritatia.Efi.Database
{
    /// <summary>
    /// Row object with change tracking: Dirty, Exists and IsDefault (read from the product db).
    /// </summary>
    public abstract class BaseDbObject : IDbObject, IPritatiaDbOrigin, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool Dirty { get; set; }
        public bool Exists { get; set; }
        public bool IsDefault { get; set; }

        protected BaseDbObject()
        {
        }

        /// <summary>
        /// The copy takes Exists and IsDefault but leaves Dirty false. A null copy gives a fresh
        /// object with all flags false.
        /// </summary>
        protected BaseDbObject(BaseDbObject copy)
        {
            if (copy != null)
            {
                Exists = copy.Exists;
                IsDefault = copy.IsDefault;
            }
        }

        /// <summary>
        /// Setting an equal value does nothing. A different value is stored, marks the object Dirty
        /// and raises PropertyChanged, whereas SetProperty below notifies without touching Dirty.
        /// </summary>
        protected void SetDbProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            Dirty = true;
            RaisePropertyChanged(propertyName);
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class BaseDbObjectExtensions
    {
        /// <summary>
        /// Turns a copy into a new, unsaved user row: not default, not stored, dirty, no row id.
        /// </summary>
        public static T DuplicateForUser<T>(this T obj) where T : BaseDbObject
        {
            obj.IsDefault = false;
            obj.Exists = false;
            obj.Dirty = true;
            if (obj is IPritatiaAutoRowId autoRow)
            {
                // Clearing Id means the copy carries no row id from its source.
                autoRow.Id = null;
            }

            return obj;
        }
    }
}
