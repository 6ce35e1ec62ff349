using System;
using Pritatia.Efi.HTL.Sessions;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.HTL
{
    /// <summary>
    /// Raised for status events reported by the HTL server.
    /// </summary>
    public delegate void HTLEventHandler(Events.HTLEvent htlEvent);

    public interface IHTL
    {
        event HTLEventHandler HTLStatusChanged;



        /// <summary>
        /// The information pertaining to this HTL handle
        /// </summary>
        Information Info { get; }

        /// <summary>
        /// Tries to connect to the HTL server
        /// </summary>
        bool Connect(string connectionString);

        /// <summary>
        /// Begins a new session, typically called by a connected client, which may or may not be the tuning software
        /// </summary>
        /// <param name="tuner">The tuner to begin the session with</param>
        ISession BeginSession(PritatiaUUID tuner, Guid libraryCalibrationId);

        /// <summary>
        /// Opens a session on an existing calibration without naming a tuner.
        /// </summary>
        ISession BeginSession(Guid calibrationId);

        /// <summary>
        /// Begins a session to allow the examination of model with tuned parameters
        /// </summary>
        /// <param name="tuner">The tuner to begin the session with</param>
        /// <param name="targetHardware">The target hardware</param>
        ISession BeginSession(PritatiaUUID tuner, PritatiaModule targetHardware);

        /// <summary>
        /// Creates another session with the same setup as the given one.
        /// </summary>
        ISession DuplicateSession(ISession session);
        /// <summary>
        /// Gets the hardware that is available to tune.
        /// </summary>
        PritatiaModule[] GetAvailableHardware();

        /// <summary>
        /// Disconnects from the HTL if connected
        /// </summary>
        /// <returns>true if connected and disconnected otherwise false</returns>
        bool Disconnect();
    }

}
