/*
 * Delegates for parameter changes, logging status and RTC values, plus an interface that exposes
 * parameter-change and logging-update events.
 */
using System;
using Pritatia.Efi.HTL.Events;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL.Sessions
{
    public delegate void ParameterChangedHandler( Parameters parameterId);

    public delegate void LoggingStatusHandler(Object logstatus);

    public delegate void RtcUpdateHandler(System.Int64 rtc);

    public interface ISessionEventSource
    {
        event ParameterChangedHandler ParameterChanged;

        event LoggingStatusHandler LoggingUpdate;
    }
}
