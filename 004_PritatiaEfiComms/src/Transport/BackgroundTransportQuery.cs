/*
 * Polls WMI for USB plug-and-play devices and keeps the TransportManager's transport table in step
 * with them. Each Run pass clears _recentIds and starts an asynchronous search. The ObjectReady
 * callback records matching device IDs, registers new UsbCanTransport objects and raises
 * Available, while Completed ends the wait. Run then removes each registered transport whose Id
 * was not seen and pauses for the manager's query period. Both threads touch _recentIds and the
 * dictionary only under Manager._transportsLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Management;
using System.ComponentModel.Design;
using Pritatia.Efi.Comms.Transport.Can;

namespace Pritatia.Efi.Comms.Transport
{
  /// <summary>
  /// Maintains a thread to inform an Endpoint Manager when transport connections, or more usefully
  /// disconnections, occur.
  /// </summary>
  internal class BackgroundTransportQuery : PritatiaThread
  {
    /// <summary>
    /// Device IDs of the transports seen in the latest query.
    /// </summary>
    List<string> _recentIds;
    /// <summary>
    /// Run sets this when a search starts, and Completed or a preemptive stop clears it; Run polls
    /// it to know when the search is over.
    /// </summary>
    private bool _busy;

    private TransportManager Manager { get; set; }

    internal BackgroundTransportQuery(TransportManager manager, CancellationToken tok) : base(tok, null, true)
    {
      _recentIds = new List<string>();
      Manager = manager;

      try
      {
        System.Management.EnumerationOptions enumOptions = new System.Management.EnumerationOptions()
        {
          ReturnImmediately = true,
          EnumerateDeep = false,
        };

        var query = new ObjectQuery("Select * From Win32_PnPEntity where DeviceID like \"USB%\"");

        _search = new ManagementObjectSearcher(new ManagementScope(), query, enumOptions);

        _results = new ManagementOperationObserver();
        _results.ObjectReady += _results_ObjectReady;
        _results.Completed += _results_Completed;
      }
      catch (PlatformNotSupportedException ex)
      {
        // WMI exists only on Windows; elsewhere no adapter is found and the loop just sweeps.
        Manager.Logger.Warning($"No USB device query:{ex.Message}");
      }
    }

    ManagementOperationObserver _results;
    private ManagementObjectSearcher _search;

    private void _results_ObjectReady(object sender, ObjectReadyEventArgs e)
    {
      if (!Running)
      {
        Manager.Logger.Info("preemptive query stop");
        _busy = false;
        _results.Cancel();
      }

      var devString = e.NewObject.Properties["DeviceID"].Value.ToString();

      lock (Manager._transportsLock)
      {
        var transportId = devString;
        ITransport transport = null;

        // Only device IDs containing this fixed string become transports; other devices leave
        // transport null, so nothing is raised for them.
        if (transportId.Contains("USB\\VID_2AD0&PID_1005"))
        {
          _recentIds.Add(devString);

          // An ID already in the table reuses its transport, so Available is raised again for it
          // on every pass while the device is present.
          if (!Manager._transports.ContainsKey(transportId))
          {
            transport = new UsbCanTransport(transportId, Manager.LoggerProvider);

            // A transport that is not Available at creation is not registered; the next pass tries
            // again.
            if (transport.Available)
            {
              Manager._transports.Add(transportId, transport);
            }
            else
            {
              Manager.Logger.Info("Transport Unavailable");
              transport = null;
            }
          }
          else
          {
            transport = Manager._transports[transportId];
          }
        }

        if (transport != null  && Running)
        {
          Manager.OnTransportAvailable(new TransportAvailableEventArgs(transport, Availability.Available, Manager));
        }
      }
    }

    private void _results_Completed(object sender, CompletedEventArgs e)
    {
      _busy = false;
      WakeUp();
    }

    protected override void Run()
    {
      Manager.Logger.Info("TrnsQry Started:" + Manager.QueryPeriodMs);

      while (Running)
      {
        try
        {
          lock (Manager._transportsLock)
          {
            _recentIds.Clear();
          }

          // With _search null (the constructor caught PlatformNotSupportedException), no query
          // runs and _recentIds stays empty, so the sweep below treats every registered transport
          // as missing.
          _busy = _search != null;
          _search?.Get(_results);

          var busyTries = 0;
          bool signaled = false;

          // Waits at most 20 slices of 200 ms, about 4 s, for Completed to clear _busy, and leaves
          // early if the thread is stopping.
          for (busyTries = 0; busyTries < 20 && Running && _busy; busyTries++)
          {
            signaled = ControlEvent?.WaitOne(200) == true;
          }

          // A search still running after the wait is cancelled so the next pass starts fresh; IDs
          // reported before the cancel still count.
          if (_busy)
          {
            Manager.Logger.Warning($"query busy:{busyTries}:{signaled}:{Running}");
            _results.Cancel();
          }

          // Walks backwards by index because RemoveTransport deletes the current entry; lower
          // indices still name entries not yet visited.
          lock (Manager._transportsLock)
          for (int i = Manager._transports.Count - 1; i >= 0 && Running; i--)
          {
            var key = Manager._transports.Keys.ElementAt(i);
            var transport = Manager._transports[key];

            var missing = true;
            foreach (var transportId in _recentIds)
            {
              if (transport.Id == transportId)
              {
                missing = false;
                break;
              }
            }

            if (missing && Running)
            {
              Manager.Logger.Warning("Transport gone");
              // The transport is marked unavailable before RemoveTransport raises Unavailable and
              // disposes it.
              transport.Available = false;
              Manager.RemoveTransport(transport);
            }
          }

          if (Running)
          {
            Pause(Manager.QueryPeriodMs);
          }
        }
        catch (Exception ex)
        {
          Manager.Logger.Error($"Looking for transports:{ex.Message} {this}");
          // Rethrowing ends Run, so polling stops after the error is logged.
          throw;
        }
      }

      Manager.Logger.Info("TrnsQry Complete");
    }
  }
}
