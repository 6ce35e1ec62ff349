/*
 * Owns the table of live transports, keyed by ID, and the BackgroundTransportQuery thread that
 * fills and prunes it. Subscribers to TransportAvailable get Available and Unavailable events
 * raised under _transportsLock. NotifyException either wakes the query or drops the transport. The
 * query period and the Discovery switch share stored values, so discovery can be turned off and on
 * without losing the period. Only one instance may be constructed per process.
 */
using Pritatia.Efi.Comms.Transport;
using System;
using System.Collections.Generic;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Sdk;
using System.Threading;
using System.Diagnostics;
using System.Linq.Expressions;
using Pritatia.Efi.Comms.Transport.Can;

namespace Pritatia.Efi.Comms.Transport
{
  public class TransportManager : IDisposable
  {
    internal IPritatiaLogger Logger;
    internal IPritatiaLoggerProvider LoggerProvider;
    private BackgroundTransportQuery _queryWorker;

    internal Dictionary<string, ITransport> _transports;
    /// <summary>
    /// The constructor sets this and nothing here clears it, so a second construction throws even
    /// after the first instance is disposed.
    /// </summary>
    internal static bool _instanceCreated;

    public void NotifyException(TransportException exception)
    {
      if (exception != null)
      {
        string msg = $"Transport Exception{exception.Message}";

        if (exception.InnerException != null)
        {
          msg += $" inner:{exception.InnerException.GetType()} :{exception.InnerException.Message}";
        }

        Logger.Warning(msg);

        // A timeout keeps the transport and only wakes the query worker for an early pass. Any
        // other inner exception removes and disposes the transport, then throws
        // PritatiaUnknownException to the caller.
        if (exception.InnerException is System.TimeoutException timeoutException)
        {
          Logger.Warning("Only a time out - timeouts should/will only occur on endpoints so leave for Endpoint Management");
          _queryWorker.WakeUp();
        }
        else
        {
          Logger.Error($"Transport Exception:{exception.Message}");
          RemoveTransport(exception.Transport);
          throw new PritatiaUnknownException(exception.Message);
        }
      }
    }

    internal void RemoveTransport(ITransport transport)
    {
      if (transport != null)
      {
        lock (_transportsLock)
        {
          // Everything happens under the lock, so the query thread cannot re-add the ID meanwhile.
          // Unavailable is raised before Dispose, so handlers still see a live transport.
          _transports.Remove(transport.Id);

          // notify interested parties.
          OnTransportAvailable(new TransportAvailableEventArgs(transport, Availability.Unavailable, this));
          transport.Dispose();
        }
      }
    }

    /// <summary>
    /// Retrieves the value (if any) for the task that purges inactive transports.
    /// </summary>
    public bool Discovery
    {
      get
      {
        return -1 != QueryPeriodMs;
      }
      set
      {
        // Example: with QueryPeriodMs at 500, Discovery = false stores -1 and keeps 500 aside, and
        // Discovery = true restores 500. Setting QueryPeriodMs to -1 also turns Discovery off, and
        // turning it on then restores -1.
        _queryPeriod = value ? _lastQueryPeriod : -1;
        if (value) _queryWorker.WakeUp();
      }
    }

    const int Default = 0;
    const int DefaultQueryPeriodMs = 1000;

    int _queryPeriod;
    int _lastQueryPeriod;

    public int QueryPeriodMs
    {
      get { return _queryPeriod; }
      set
      {
        _queryPeriod = value;
        _lastQueryPeriod = value;
        _queryWorker.WakeUp();
      }
    }

    public bool IsTransportAvailable
    {
      get
      {
        return _transports.Count > 0;
      }
    }

    private event TransportAvailableHandler _internalTransportAvailable;

    public event TransportAvailableHandler TransportAvailable
    {
      add
      {
        this._internalTransportAvailable += value;
        _queryWorker.WakeUp();
      }
      remove
      {
        _internalTransportAvailable -= value;
      }
    }

    internal void OnTransportAvailable(TransportAvailableEventArgs args)
    {
      // Events are raised only while the worker runs. Handlers run while the caller holds
      // _transportsLock, and their exceptions are logged, not passed on.
      if (_queryWorker.Running)
      {
        try
        {
          _internalTransportAvailable?.Invoke(args);
        }
        catch (Exception ex)
        {
          Logger.Error($"raising {args.Availability} to client:{ex.Message}: {ex.StackTrace}");
        }
      }
    }

    internal object _transportsLock = new object();

    public TransportManager(IPritatiaLoggerProvider logProvider)
    {
      if (_instanceCreated)
      {
        throw new NotSupportedException("TransportManager intended to be singleton");
      }

      _instanceCreated = true;

      _transports = new Dictionary<string, ITransport>();

      _queryPeriod = DefaultQueryPeriodMs;
      _lastQueryPeriod = _queryPeriod;

      LoggerProvider = logProvider;

      if (LoggerProvider == null)
      {
        LoggerProvider = new DefaultLogProvider();
      }

      Logger = LoggerProvider.GetLogger("TrnsprtMgr");

      // The worker starts last because its thread reads Logger, LoggerProvider and QueryPeriodMs,
      // which must already be set.
      _queryWorker = new BackgroundTransportQuery(this, CancellationToken.None);

      _queryWorker.Start();
    }

    /// <summary>
    /// Performs the action on all currently available transports atomically.
    /// </summary>
    public void ForEach(Action<ITransport> action)
    {
      lock (_transportsLock)
      {
        foreach (var t in _transports.Values)
        {
          action(t);
        }
      }
    }

    public ITransport GetTransport(string transportId)
    {
      // Reads under _transportsLock, so it does not race with the query worker adding or removing
      // transports.
      lock (_transportsLock)
      {
        if (_transports.ContainsKey(transportId))
        {
          return _transports[transportId];
        }
      }

      return null;
    }

    public ITransport Get(Type type)
    {
      ITransport iRet = null;

      lock (_transportsLock)
      {
        foreach (var kv in _transports)
        {
          // Matches the exact runtime type, not subclasses; with several matches the last one
          // enumerated wins.
          if (kv.Value.GetType() == type)
          {
            iRet = kv.Value;
          }
        }
      }

      return iRet;
    }

    public void Dispose()
    {
      _queryWorker.Stop();

      if (!_queryWorker.Join(100))
      {
        Logger.Warning("Could not join!");
      }

      _queryWorker.Dispose();

      _queryWorker = null;

      // Transports are disposed after the worker stops, with no Unavailable events raised for
      // them.
      foreach (ITransport tx in _transports.Values)
      {
        tx.Dispose();
      }

      _transports.Clear();
    }
  }
}
