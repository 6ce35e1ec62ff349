/*
 * Server-side HTL contract: connect and disconnect, begin, duplicate and end sessions described by
 * SessionInformation, and list the available hardware. Within a session it gets and sets
 * parameters as raw bytes by numeric id, gets and sets Pritatia objects, and flushes to a platform
 * target.
 */
using System;
using Pritatia.Efi.HTL.Events;
using Pritatia.Efi.HTL.Sessions;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.HTL.Server
{
    public interface IHTLServer
    {
        Information Connect();
        SessionInformation BeginSession(PritatiaUUID tuner, Guid libraryCalibrationId);
        SessionInformation BeginSession(PritatiaUUID calibrationId);
        SessionInformation BeginSession(PritatiaUUID tuner, PritatiaModule targetHardware);
        SessionInformation DuplicateSession(SessionInformation session);
        bool EndSession(SessionInformation session);

        bool Disconnect();

        PritatiaModule[] GetAvailableHardware();

        bool SetParameter(SessionInformation info, uint id, byte[] value);

        byte[] GetParameter(SessionInformation info, uint id);

        bool SetPritatiaObject(SessionInformation info, PritatiaSystemObject systemObj);

        byte[] GetPritatiaObject(SessionInformation info, PritatiaSystemObject systemObj);
        bool FlushTo(SessionInformation info, PlatformTarget destination);
    }
}
