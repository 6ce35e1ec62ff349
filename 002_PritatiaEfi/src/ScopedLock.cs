using System;
using System.Threading;

namespace Pritatia.Efi
{
    /// <summary>
    /// Holds the monitor of lockObject from construction until Dispose, so use it in a using block.
    /// Monitor.Exit must run on the thread that entered.
    /// </summary>
    public class ScopedLock : IDisposable
    {
        private object _lockObject;

        public ScopedLock(object lockObject)
        {
            _lockObject = lockObject;
            // A null lockObject throws here, before any lock is held.
            Monitor.Enter(_lockObject);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Set first, so repeated Dispose calls release the lock only once.
                disposedValue = true;

                if (disposing && _lockObject != null)
                {
                    Monitor.Exit(_lockObject);
                    _lockObject = null;
                }
            }
        }

        ~ScopedLock()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        void IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
