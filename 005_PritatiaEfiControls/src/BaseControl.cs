using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Pritatia.Efi.Controls
{
    /// <summary>
    /// Base class for all controls in this assembly.
    /// </summary>
    public class BaseControl : System.ComponentModel.INotifyPropertyChanged
    {
        #region events

        /// <summary>
        /// PropertyChanged event.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Raise PropertyChanged .
        /// </summary>
        /// <param name="propName">The name of the property that has changed.</param>
        protected void RaisePropChanged([CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Set value only if different.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <param name="storage">The data.</param>
        /// <param name="value">The new data.</param>
        /// <param name="propName">The name of the property that is being updated.</param>
        /// <param name="beforeNotify">A pre-action before setting the value.</param>
        /// <returns></returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propName = "", Action beforeNotify = null)
        {
            // Assigning an equal value returns false and raises nothing, so bindings are not
            // refreshed.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;

            // beforeNotify sees the new value already stored and runs before any PropertyChanged
            // listener.
            if (beforeNotify != null)
                beforeNotify();

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));

            return true;
        }
    }
}
