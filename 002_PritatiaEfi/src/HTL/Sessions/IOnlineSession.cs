using System.IO;
using Pritatia.Efi.HTL.Events;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.HTL.Sessions
{
    /// <summary>
    /// Session that is connected to live hardware and streams channel data.
    /// </summary>
    public interface IOnlineSession
    {
        /// <summary>
        /// Reads channel events from the ISession 
        /// </summary>
        int ReadChannels(byte[] buffer, int offset, int count);

		/// <summary>
		/// The tuning hardware
		/// </summary>
		PritatiaModule TargetHardware { get; }

        /// <summary>
        /// The source channel data
        /// </summary>
        Stream ChannelSourceStream { get; }

        /// <summary>
        /// Whether log controls the production of channel data
        /// </summary>
        bool ChannelDataEnabled { get; set; }

        /// <summary>
        /// Whether this session is currently logging
        /// </summary>
        bool Logging { get; set; }
    }
}
