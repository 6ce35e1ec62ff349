/*
 * Contract for an updater that checks for a newer version, downloads it, optionally applies it at
 * once, and reports progress through the inherited event.
 */
using System;
using System.Threading.Tasks;

namespace Pritatia.Efi.App
{
    public interface IApplicationInstaller : INotifyUpdateProgress
    {
        bool Start();
        bool IsUpdateable { get; }
        Version CurrentVersion { get; }
        Version NextVersion { get; }
        Task<Version> CheckForUpdates();
        Task<bool> DownloadUpdate(Version targetVersion, bool applyUpdate = false);
        Task<bool> ApplyUpdate(Version targetVersion);
    }
}
