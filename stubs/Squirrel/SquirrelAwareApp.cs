// Stand-in for the Squirrel (Squirrel.Windows / Clowd.Squirrel) install hooks: SquirrelAwareApp, IAppTools,
// EasyModeMixin, ShortcutLocation. Written from the calls in 003 ClowdSquirrelAppUpdater.cs and SquirrelAppUpdater.cs.
// The installer starts the app with "--squirrel-install|--squirrel-updated|--squirrel-obsolete|--squirrel-uninstall <version>"
// (the app runs the hook and exits) or "--squirrel-firstrun". Shortcuts are Internet Shortcut (.url) files to the exe.
using NuGet.Versioning;

namespace Squirrel
{
    [Flags]
    public enum ShortcutLocation
    {
        StartMenu = 1,
        Desktop = 2,
        /// <summary>
        /// In this stub AppRoot is 4; Squirrel also defines Startup, and there AppRoot is 8, so the
        /// numeric values differ.
        /// </summary>
        AppRoot = 4,
    }

    public interface IAppTools
    {
        /// <summary>The root folder of the installed app.</summary>
        string AppDirectory { get; }
        void RemoveUninstallerRegistryEntry();
    }

    public static class SquirrelAwareApp
    {
        static (string flag, string version) ReadArgs()
        {
            string[] args = Environment.GetCommandLineArgs();
            return (args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null);
        }

        /// <summary>Clowd.Squirrel form: hooks get the version and the app tools; onEveryRun runs on a normal start.</summary>
        public static void HandleEvents(Action<SemanticVersion, IAppTools> onInitialInstall, Action<SemanticVersion, IAppTools> onAppUpdate,
                                        Action<SemanticVersion, IAppTools> onAppUninstall, Action<SemanticVersion, IAppTools, bool> onEveryRun)
        {
            var (flag, version) = ReadArgs();
            var tools = new UpdateManager(null);
            SemanticVersion v = version != null && NuGetVersion.TryParse(version, out var parsed) ? parsed : tools.CurrentlyInstalledVersion();
            Action<SemanticVersion, IAppTools> hook = flag switch
            {
                "--squirrel-install" => onInitialInstall,
                "--squirrel-updated" => onAppUpdate,
                "--squirrel-uninstall" => onAppUninstall,
                _ => null,
            };
            if (hook != null)
            {
                hook(v, tools);
                Environment.Exit(0);
            }
            if (flag != "--squirrel-obsolete")
                onEveryRun?.Invoke(v, tools, flag == "--squirrel-firstrun");
        }

        /// <summary>Squirrel.Windows form: hooks get the version; onFirstRun runs on the first start after install.</summary>
        public static void HandleEvents(Action<Version> onInitialInstall, Action<Version> onAppUpdate, Action<Version> onAppObsoleted,
                                        Action<Version> onAppUninstall, Action onFirstRun)
        {
            var (flag, version) = ReadArgs();
            Version v = version != null && NuGetVersion.TryParse(version, out var parsed) ? parsed.Version : null;
            Action<Version> hook = flag switch
            {
                "--squirrel-install" => onInitialInstall,
                "--squirrel-updated" => onAppUpdate,
                "--squirrel-obsolete" => onAppObsoleted,
                "--squirrel-uninstall" => onAppUninstall,
                _ => null,
            };
            if (flag != null && flag.StartsWith("--squirrel-") && flag != "--squirrel-firstrun")
            {
                hook?.Invoke(v);
                Environment.Exit(0);
            }
            if (flag == "--squirrel-firstrun")
                onFirstRun?.Invoke();
        }
    }

    /// <summary>
    /// These are plain static methods in this stub rather than extension methods as in Squirrel, so
    /// callers write EasyModeMixin.CreateShortcutForThisExe(tools, locations).
    /// </summary>
    public static class EasyModeMixin
    {
        public static void CreateShortcutForThisExe(IAppTools tools, ShortcutLocation locations) =>
            Shortcuts.Create(Environment.ProcessPath, locations, tools.AppDirectory, false);

        public static void RemoveShortcutForThisExe(IAppTools tools, ShortcutLocation locations) =>
            Shortcuts.Remove(Environment.ProcessPath, locations, tools.AppDirectory);
    }

    static class Shortcuts
    {
        static IEnumerable<string> Files(string exePath, ShortcutLocation locations, string rootDir)
        {
            string name = Path.GetFileNameWithoutExtension(exePath) + ".url";
            if (locations.HasFlag(ShortcutLocation.StartMenu))
                yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), name);
            if (locations.HasFlag(ShortcutLocation.Desktop))
                yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name);
            if (locations.HasFlag(ShortcutLocation.AppRoot))
                yield return Path.Combine(rootDir, name);
        }

        public static void Create(string exePath, ShortcutLocation locations, string rootDir, bool updateOnly)
        {
            foreach (string file in Files(exePath, locations, rootDir))
            {
                if (updateOnly && !File.Exists(file))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Squirrel creates .lnk shell links here, not the .url files this stub writes.
                File.WriteAllText(file, $"[InternetShortcut]\r\nURL={new Uri(exePath).AbsoluteUri}\r\n");
            }
        }

        public static void Remove(string exePath, ShortcutLocation locations, string rootDir)
        {
            foreach (string file in Files(exePath, locations, rootDir))
                File.Delete(file);
        }
    }
}
