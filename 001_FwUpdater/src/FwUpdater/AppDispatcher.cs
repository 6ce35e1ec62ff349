using Pritatia.Efi.App;
using System;
using System.Windows.Threading;

namespace FwUpdater
{
    /// <summary>
    /// Runs actions on the window's dispatcher without waiting for them (BeginInvoke): the comms
    /// threads that raise module and update events hold locks the UI thread may need.
    /// </summary>
    internal class AppDispatcher(Dispatcher dispatcher) : IDispatcher
    {
        public void Invoke(Action action) => dispatcher.BeginInvoke(action);
    }
}
