/*
 * Updater that never updates: it is never updateable, a check reports the current version, and
 * start, download and apply report success without doing anything.
 */
using Pritatia.Efi.App;
using Pritatia.Efi.Logging;

namespace Pritatia.Efi.Apps
{
    public class NullAppUpdater : BaseAppUpdater
    {
        public NullAppUpdater(string updateSource, IInstallableApplication app, IPritatiaLogger logger) :
                    base(updateSource, app, logger)
        {

        }

        public override bool IsUpdateable { get { return false; } }

        public override Task<bool> ApplyUpdate(Version? targetVersion)
        {
            return Task.FromResult(true);
        }

        public override Task<Version?> CheckForUpdates()
        {
            // CurrentVersion is the base value set from app.DefaultVersion, so a check always
            // reports that default as the latest version.
            return Task.FromResult(CurrentVersion);
        }

        public override void Dispose()
        {

        }

        public override Task<bool> DownloadUpdate(Version? targetVersion, bool applyUpdate = false)
        {
            return Task.FromResult(true);
        }

        public override bool Start()
        {
            return true;
        }
    }
}
