using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Pritatia.Efi.Configuration
{
    /// <summary>
    /// Key/value settings from an assembly's .config file (appSettings: &lt;add key="" value=""/&gt;).
    /// A missing file or key gives the caller's default.
    /// </summary>
    public class PritatiaConfiguration
    {
        private static readonly ConcurrentDictionary<string, PritatiaConfiguration> _instances = new ConcurrentDictionary<string, PritatiaConfiguration>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        private PritatiaConfiguration(string path)
        {
            if (File.Exists(path))
            {
                foreach (var add in XDocument.Load(path).Descendants("appSettings").Elements("add"))
                {
                    _values[(string)add.Attribute("key")] = (string)add.Attribute("value");
                }
            }
        }

        /// <summary>
        /// The configuration of the given file, loaded once and shared.
        /// </summary>
        public static PritatiaConfiguration Instance(string path) => _instances.GetOrAdd(path, p => new PritatiaConfiguration(p));

        /// <summary>
        /// A fresh load of the given file.
        /// </summary>
        public static PritatiaConfiguration Load(string path) => new PritatiaConfiguration(path);

        /// <summary>
        /// The .config file beside the calling assembly, e.g. Pritatia.Efi.Comms.dll.config.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMyConfigPath() => Assembly.GetCallingAssembly().Location + ".config";

        public string GetString(string key, string defaultValue) => _values.TryGetValue(key, out var value) ? value : defaultValue;

        public int GetInt(string key, int defaultValue) => int.TryParse(GetString(key, null), out var value) ? value : defaultValue;

        public short GetShort(string key, short defaultValue) => short.TryParse(GetString(key, null), out var value) ? value : defaultValue;
    }
}
