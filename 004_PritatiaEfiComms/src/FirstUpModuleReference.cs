using System;
using System.Threading;
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Comms.Modules;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Comms
{
  /// <summary>
  /// Object to assist clients in targeting a specific product, when multiple similar devices could be connected at
  /// the same time. Providing the desired <see cref="Product"/> as target will cause this object to find the first available 
  /// endpoint with that product, or block.
  /// </summary>
  public class FirstUpModuleReference : IDisposable
  {
    /// <summary>
    /// Delegate speciying the callback method when the target device (or any device if none is the target)
    /// </summary>
    public delegate void ModuleUpHandler(bool up);
    private AutoResetEvent _moduleFoundSystemEvent;
    private object _moduleLock = new object();
    private object _eventLock = new object();
    private IPritatiaLogger _logger;
    private EndpointProvider _endpointProvider;
    private bool _addedHandler;

    /// <summary>
    /// The descriptor of the first endpoint that opened, or null.
    /// </summary>
    public ModuleDescriptor Module { get; private set; }

    /// <summary>
    /// If non-null, the product that must match to break the wait. Remains null if no specific product is desired.
    /// </summary>
    public Products? TargetProduct { get; private set; }

    /// <summary>
    /// Queries the provider for a device based on the (possibly invalidated due to loss of device) module.
    /// </summary>
    /// <typeparam name="I">The interface type</typeparam>
    /// <returns>A null value if there is no device available</returns>
    /// <exception cref="Comms.ResourcesException">When there is a lack of resources, i.e. a system problem</exception>
    public I QueryInterface<I>()
    {
      if (Module == null)
      {
        return default(I);
      }

      return _endpointProvider.GetEfiInterface<I>(Module);
    }

    public void Invalidate()
    {
      Module = null;
    }

    public FirstUpModuleReference(EndpointProvider endpointProvider, IPritatiaLogger logger = null)
    {
      _endpointProvider = endpointProvider;
      _logger = DebugLogger.SafeLogger(logger);
      _moduleFoundSystemEvent = new AutoResetEvent(false);
    }

    /// <summary>
    /// Creates a first-up module reference with just a target product.
    /// <see cref="Product"/> as target will cause this object to find the first available 
    /// endpoint with that product, or block.
    /// </summary>
    /// <param name="logger">(optional)</param>
    public FirstUpModuleReference(EndpointProvider endpointProvider, Products targetProduct, IPritatiaLogger logger = null) : this(endpointProvider, logger)
    {
      TargetProduct = targetProduct;
    }

    /// <summary>
    /// Runs on the provider's event thread, so Module is only written under _moduleLock to stay
    /// consistent with Wait.
    /// </summary>
    private void OnModuleAvailable(ModuleAvailableEventArgs args)
    {
      _logger.Info($"1stUpModRef:{args.Availability} [{args.Descriptor}] {Thread.CurrentThread.ManagedThreadId}");

      lock (_moduleLock)
      {
        if (args.Availability == Availability.Available)
        {
          if (TargetProduct != null)
          {
            // With a target product, the endpoint has to be resolved to read its product; if no
            // interface comes back, the announcement is ignored and no waiter is released.
            var efi = _endpointProvider.GetEfiInterface<IEfiEndpoint>(args.Descriptor);

            if (efi != null && efi.Module.Product == TargetProduct.Value)
            {
              Module = args.Descriptor;
              // The null check covers announcements that arrive after Dispose has cleared the
              // event.
              _moduleFoundSystemEvent?.Set();
            }
          }
          else
          {
            Module = args.Descriptor;
            _moduleFoundSystemEvent?.Set();
          }
        }
        else if (Equals(Module, args.Descriptor))
        {
          // A non-Available announcement drops the current module only when it came from the
          // device that is held.
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Invokes a wait for a suitable endpoint, if one isn't already found.
    /// </summary>
    /// <param name="msTimeout">Timeout for the wait, in milliseconds (optional)</param>
    public void Wait(int msTimeout = Timeout.Infinite)
    {
      try
      {
        var wait = true;

        // Subscribing lazily on the first Wait means announcements raised before that call are
        // never seen by this object.
        if (!_addedHandler)
        {
          _endpointProvider.ModuleAvailable += OnModuleAvailable;
          _addedHandler = true;
        }

        lock (_moduleLock)
        {
          if (Module != null)
          {
            var efi = QueryInterface<IEfiEndpoint>();

            // A stored descriptor with no interface behind it is stale, so it is cleared and the
            // call waits for a fresh announcement.
            if (efi == null)
            {
              Invalidate();
            }
            else if (efi.Available)
            {
              wait = false;
            }
          }
        }

        if (wait)
        {
          // AutoResetEvent releases one waiter per Set, and the return value is ignored, so a
          // timeout and a find look the same to the caller; check Module afterwards.
          _moduleFoundSystemEvent.WaitOne(msTimeout);
        }
      }
      catch
      {

      }
    }

    public void Dispose()
    {
      lock (_moduleLock)
      {
        if (_addedHandler)
        {
          _endpointProvider.ModuleAvailable -= OnModuleAvailable;
        }

        if (_moduleFoundSystemEvent != null)
        {
          // Setting the event before closing it releases any thread still blocked in Wait.
          _moduleFoundSystemEvent.Set();
          _moduleFoundSystemEvent.Close();
          _moduleFoundSystemEvent.Dispose();
        }

        _moduleFoundSystemEvent = null;
      }
    }
  }
}
