// Stand-in for the Squirrel (Squirrel.Windows / Clowd.Squirrel) UpdateManager, written from the calls in
// 003 ClowdSquirrelAppUpdater.cs and SquirrelAppUpdater.cs.
// Layout: an installed app runs from "<root>/app-<version>/"; other runs are not installed and use
// "<LocalApplicationData>/<AppId>" as root. The update source is an http(s) URL or a folder holding a
// RELEASES file and the packages it names; downloads go to "<root>/packages", apply unpacks the newest
// full package's lib/<framework>/ files into "<root>/app-<version>". Delta packages are never used.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using NuGet.Versioning;

namespace Squirrel
{
    public class AppConfig
    {
        public string AppId { get; internal set; }
    }

    public class UpdateManager : IAppTools, IDisposable
    {
        readonly string _source;
        readonly ReleaseVersion _installedVersion;

        public UpdateManager(string urlOrPath)
        {
            _source = urlOrPath;
            AppDirectory = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
            string dirName = Path.GetFileName(AppDirectory);
            if (dirName.StartsWith("app-") && NuGetVersion.TryParse(dirName.Substring(4), out var v))
            {
                _installedVersion = new ReleaseVersion(v);
                RootAppDirectory = Path.GetDirectoryName(AppDirectory);
                Config = new AppConfig { AppId = Path.GetFileName(RootAppDirectory) };
            }
            else
            {
                Config = new AppConfig { AppId = (System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name) ?? "App" };
                RootAppDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Config.AppId);
            }
        }

        public bool IsInstalledApp => _installedVersion != null;
        /// <summary>Folder of the running version.</summary>
        public string AppDirectory { get; }
        public string RootAppDirectory { get; }
        string IAppTools.AppDirectory => RootAppDirectory;
        public AppConfig Config { get; }
        public string ApplicationName => Config.AppId;
        string PackageDirectory => Path.Combine(RootAppDirectory, "packages");

        /// <summary>The version named by the running folder; null when not installed.</summary>
        public ReleaseVersion CurrentlyInstalledVersion() => _installedVersion;

        async Task<byte[]> Fetch(string name)
        {
            if (string.IsNullOrWhiteSpace(_source))
                throw new InvalidOperationException("No update source given");
            if (Uri.TryCreate(_source, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    using var http = new HttpClient();
                    return await http.GetByteArrayAsync(_source.TrimEnd('/') + "/" + Uri.EscapeDataString(name));
                }
                catch (HttpRequestException ex)
                {
                    throw new WebException(ex.Message, ex);
                }
            }
            return await File.ReadAllBytesAsync(Path.Combine(_source, name));
        }

        /// <summary>
        /// The ignoreDeltaUpdates argument is ignored in this stub, which always offers the newest
        /// full package. In Squirrel, passing true makes the check plan a full package instead of
        /// deltas.
        /// </summary>
        public async Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates, Action<int> progress = null)
        {
            progress?.Invoke(0);
            var remote = ReleaseEntry.ParseReleaseFile(System.Text.Encoding.UTF8.GetString(await Fetch("RELEASES")))
                                     .Where(r => !r.IsDelta).OrderBy(r => r.Version, VersionComparer.Default).ToList();
            string localFile = Path.Combine(PackageDirectory, "RELEASES");
            var local = File.Exists(localFile) ? ReleaseEntry.ParseReleaseFile(File.ReadAllText(localFile)) : new List<ReleaseEntry>();
            var info = new UpdateInfo
            {
                PackageDirectory = PackageDirectory,
                LatestLocalReleaseEntry = local.Where(r => _installedVersion != null && VersionComparer.Default.Equals(r.Version, _installedVersion)).FirstOrDefault()
                                          ?? local.OrderBy(r => r.Version, VersionComparer.Default).LastOrDefault(),
                FutureReleaseEntry = remote.LastOrDefault(),
            };
            if (info.FutureReleaseEntry != null && (_installedVersion == null || VersionComparer.Default.Compare(info.FutureReleaseEntry.Version, _installedVersion) > 0))
                info.ReleasesToApply.Add(info.FutureReleaseEntry);
            progress?.Invoke(100);
            return info;
        }

        public async Task DownloadReleases(IEnumerable<ReleaseEntry> releases, Action<int> progress = null)
        {
            var list = releases.ToList();
            Directory.CreateDirectory(PackageDirectory);
            for (int i = 0; i < list.Count; i++)
            {
                byte[] data = await Fetch(list[i].Filename);
                string sha1 = Convert.ToHexString(SHA1.HashData(data));
                if (data.Length != list[i].Filesize || sha1 != list[i].SHA1)
                    throw new InvalidDataException($"Package {list[i].Filename} does not match its release entry");
                await File.WriteAllBytesAsync(Path.Combine(PackageDirectory, list[i].Filename), data);
                progress?.Invoke((i + 1) * 100 / list.Count);
            }
        }

        /// <summary>Unpacks the newest downloaded release into "&lt;root&gt;/app-&lt;version&gt;" and returns that folder.</summary>
        public async Task<string> ApplyReleases(UpdateInfo updateInfo, Action<int> progress = null)
        {
            // Squirrel's ApplyReleases also runs the new version's Squirrel-aware executables with
            // --squirrel-updated. This stub starts no process; it only unpacks files and appends
            // the entry to the local RELEASES.
            progress?.Invoke(0);
            var release = updateInfo.ReleasesToApply.OrderBy(r => r.Version, VersionComparer.Default).LastOrDefault();
            if (release == null)
                return AppDirectory;
            string temp = Path.Combine(Path.GetTempPath(), "squirrel-" + Guid.NewGuid().ToString("N"));
            ZipFile.ExtractToDirectory(Path.Combine(updateInfo.PackageDirectory, release.Filename), temp);
            string lib = Directory.GetDirectories(Path.Combine(temp, "lib")).OrderBy(d => d).First();
            string target = Path.Combine(RootAppDirectory, "app-" + release.Version.ToNormalizedString());
            if (Directory.Exists(target))
                Directory.Delete(target, true);
            Directory.CreateDirectory(RootAppDirectory);
            Directory.Move(lib, target);
            Directory.Delete(temp, true);
            await File.AppendAllTextAsync(Path.Combine(updateInfo.PackageDirectory, "RELEASES"), release.EntryAsString + "\n");
            progress?.Invoke(100);
            return target;
        }

        public void CreateShortcutsForExecutable(string exeName, ShortcutLocation locations, bool updateOnly) =>
            Shortcuts.Create(Path.Combine(AppDirectory, exeName), locations, RootAppDirectory, updateOnly);

        public void RemoveShortcutsForExecutable(string exeName, ShortcutLocation locations) =>
            Shortcuts.Remove(Path.Combine(AppDirectory, exeName), locations, RootAppDirectory);

        /// <summary>Deletes HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\&lt;AppId&gt;.</summary>
        public void RemoveUninstallerRegistryEntry()
        {
            if (OperatingSystem.IsWindows())
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + Config.AppId, false);
        }

        public void Dispose() { }
    }
}
