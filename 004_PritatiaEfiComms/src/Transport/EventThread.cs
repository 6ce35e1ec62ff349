/*
 * Queues endpoint announcements and delivers them to EndpointAnnounce subscribers on its own
 * thread. Add enqueues under _qlock and wakes the thread. Run pauses, then drains the queue, drops
 * invalid CAN announcements and invokes subscribers. After the first delivery in each drain pass
 * it collapses repeats still queued. Dispose clears the queue and unsubscribes everyone before the
 * base class shuts down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Comms.Transport.Can;
using Pritatia.Efi.Logging;

namespace Pritatia.Efi.Comms.Transport
{
  /// <summary>
  /// Manages a thread for routing events to clients from a transport.
  /// </summary>
  internal class EventThread : PritatiaThread
  {
    private EndpointAvailableHandler _internalEndpointAnnounceEvent;
    /// <summary>
    /// Two announcements match when EndpointAvailableArgs.Equals holds and, for CAN descriptors,
    /// their extended announcement buffers hold the same bytes.
    /// </summary>
    private class RapidAnnouncementFilter : IEqualityComparer<EndpointAvailableArgs>
    {
      public bool Equals(EndpointAvailableArgs x, EndpointAvailableArgs y)
      {
        if (x?.Equals(y) == true)
        {
          var canX = x.EndpointDescriptor as CanEndpointDescriptor;
          if (canX != null)
          {
            var canY = y.EndpointDescriptor as CanEndpointDescriptor;

            if (canY != null)
            {
              if (Utility.IsXNull(canX.ExtendedAnnoucementBuffer, canY.ExtendedAnnoucementBuffer))
              {
                return false;
              }

              if (canX.ExtendedAnnoucementBuffer != null)
              {
                return canX.ExtendedAnnoucementBuffer.SequenceEqual(canY.ExtendedAnnoucementBuffer);
              }
            }
          }

          return true;
        }

        return false;
      }

      /// <summary>
      /// This must agree with Equals for Distinct and Except to collapse items. Example: a base
      /// hash of 5 and buffer {1, 2} give 5*31+1 = 156, then 156*31+2 = 4838; unchecked lets the
      /// arithmetic wrap instead of throwing.
      /// </summary>
      public int GetHashCode([DisallowNull] EndpointAvailableArgs obj)
      {
        var h = obj.GetHashCode();

        var cCAN = obj.EndpointDescriptor as CanEndpointDescriptor;
        if (cCAN != null)
        {
          if (cCAN.ExtendedAnnoucementBuffer?.Length > 0)
          {
            // The buffer contents are hashed, so byte-equal buffers in different arrays
            // hash alike and Distinct can collapse them.
            h = cCAN.ExtendedAnnoucementBuffer.Aggregate(h, (acc, b) => unchecked(acc * 31 + b));
          }
        }

        return h;
      }
    }

    internal event EndpointAvailableHandler EndpointAnnounce
    {
      add
      {
        lock (_eventLock)
        {
          _internalEndpointAnnounceEvent += value;
        }

        // Waking the thread lets a Run waiting for a first subscriber go on delivering.
        WakeUp();
      }
      remove
      {
        lock (_eventLock)
        {
          _internalEndpointAnnounceEvent -= value;
        }
      }
    }

    /// <summary>
    /// Removes each delegate and leaves the event null, so later announcements find no subscriber.
    /// </summary>
    internal void PurgeHandlers()
    {
      lock (_q)
      {
        lock (_eventLock)
        {
          if (_internalEndpointAnnounceEvent != null)
          {
            foreach (Delegate d in _internalEndpointAnnounceEvent.GetInvocationList())
            {
              _internalEndpointAnnounceEvent -= (EndpointAvailableHandler)d;
            }
          }
          _internalEndpointAnnounceEvent = null;
        }
      }
    }

    object _eventLock = new object();
    object _qlock = new object();

    public EventThread(ITransport transport, IPritatiaLogger logger) : base(CancellationToken.None, logger, true)
    {
      _transport = transport;
      _q = new Queue<EndpointAvailableArgs>();
      _rapidAnnFilter = new RapidAnnouncementFilter();
    }

    internal void Add(EndpointAvailableArgs e)
    {
      lock (_qlock)
      {
        _q.Enqueue(e);
      }

      WakeUp();
    }

    protected override void Dispose(bool disposing)
    {
      lock (_qlock)
      {
        _q.Clear();
      }

      PurgeHandlers();

      base.Dispose(disposing);
    }

    const int AnnouncementFrequencyMs = 14321;

    private Queue<EndpointAvailableArgs> _q;
    private ITransport _transport;
    private long _lastEventTick;
    private RapidAnnouncementFilter _rapidAnnFilter;

    /// <summary>
    /// Under heavy transport announce, some receivers want to process all events
    /// and some want to just operate on the latest info. In those cases, we
    /// don't want to open the same device 100 times. In testing, 92% of 50k events in a very
    /// short time with the same content. To accommodate, there is a 10 second latency in the
    /// event loop so that we can skip rapid announcements of the same device.
    /// </summary>
    private void MergeAnnouncements(EndpointAvailableArgs lastEvent)
    {
      var preclean = _q.Count;
      try
      {
        lock (_qlock)
        {
          // Example: for queue [A, A2, B] where A2 matches A and lastEvent is A, Distinct gives
          // [A, B] and Except removes A, leaving [B], so 2 events are logged as purged.
          var distinct = _q.Distinct(_rapidAnnFilter).Except(new EndpointAvailableArgs[] { lastEvent }, _rapidAnnFilter);
          _q = new Queue<EndpointAvailableArgs>(distinct);
        }
      }
      catch (Exception ex)
      {
        Logger.Error($"Removing duplicate envents {ex.Message}");
      }

      var posclean = _q.Count;

      if (preclean != posclean)
      {
        Logger.Info($"Purged {preclean-posclean} events for {lastEvent}");
      }
    }

    protected override void Run()
    {
      while (Running)
      {
        // Each outer pass starts with this pause so that rapid announcements pile up and can be
        // merged below.
        Pause(10000);

        EndpointAvailableArgs e = null;

        bool eventDataMerged = false; // the condition that caused the rapid loop.

        while (Running && _q.Count > 0)
        {
          Logger.Info($"TrspEvtAvl+:{_q.Count}");

          lock (_qlock)
          {
            e = _q.Dequeue();
          }

          // An invalid CAN announcement is dropped without delivery and does not trigger the
          // merge.
          if (e.EndpointDescriptor is CanEndpointDescriptor canEvent && !CAN.IsValidAnnouncement(canEvent))
          {
            Logger.Warning($"Invalid CAN announcement:{canEvent}");
            continue;
          }

          // With no subscriber the thread waits about 2 s once, then goes on; if there is still
          // none, the event is consumed without delivery.
          if (_internalEndpointAnnounceEvent == null)
          {
            Logger.Info("Trsp: no clnt");
            Pause(2000);
            Logger.Info("Trsp: new clnt or done waiting:" + _internalEndpointAnnounceEvent);
            if (!Running)
            {
              break;
            }
          }

          if (Running)
          {
            Logger.Info($"TrspEvnt invoke {e}");
            
            try
            {
              // Subscriber exceptions are logged and swallowed so that one failing client does not
              // stop the loop.
              _internalEndpointAnnounceEvent?.Invoke(e);
            }
            catch(Exception ex)
            {
              Logger.Info("cxt ex:" + ex.Message);
            }
          }

          // The merge runs once per drain pass, after the first delivered event; announcements
          // queued later in the pass wait for the next pass.
          if (Running && !eventDataMerged)
          {
            MergeAnnouncements(e);
            eventDataMerged = true;
          }

          Logger.Info($"TrspEvtAvl-:{_q.Count},{Running},{_internalEndpointAnnounceEvent?.GetInvocationList().Length}");
        }
      }
    }
  }
}
