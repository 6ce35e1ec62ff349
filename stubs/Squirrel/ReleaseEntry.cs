// Stand-in for the Squirrel (Squirrel.Windows / Clowd.Squirrel) release types: ReleaseEntry, UpdateInfo,
// ReleaseNotesFormat. Written from the calls in 003 ClowdSquirrelAppUpdater.cs and SquirrelAppUpdater.cs.
using System.IO.Compression;
using System.Xml.Linq;
using NuGet.Versioning;

namespace Squirrel
{
    /// <summary>A release version; Clowd callers read it as NuGet.Versioning.SemanticVersion, Squirrel.Windows
    /// callers as NuGet.SemanticVersion (NuGet.Core).</summary>
    public class ReleaseVersion : SemanticVersion
    {
        public ReleaseVersion(SemanticVersion v) : base(v) { }

        public static new ReleaseVersion Parse(string text) => new ReleaseVersion(NuGetVersion.Parse(text));

        public static implicit operator NuGet.SemanticVersion(ReleaseVersion v) =>
            v == null ? null : new NuGet.SemanticVersion(new Version(v.Major, v.Minor, v.Patch, 0), v.Release);
    }

    /// <summary>One line of a RELEASES file: "&lt;sha1&gt; &lt;filename&gt; &lt;size&gt;", the file named
    /// "&lt;id&gt;-&lt;version&gt;[-full|-delta].nupkg".</summary>
    public class ReleaseEntry
    {
        public string SHA1 { get; private set; }
        public string Filename { get; private set; }
        public long Filesize { get; private set; }
        public bool IsDelta { get; private set; }
        public ReleaseVersion Version { get; private set; }
        public string EntryAsString => $"{SHA1} {Filename} {Filesize}";

        public static ReleaseEntry ParseReleaseEntry(string line)
        {
            string[] parts = line.Trim().TrimStart('\uFEFF').Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // A line with a trailing '#' comment or staging percentage throws in this stub,
            // whereas Squirrel strips the comment and reads the percentage.
            if (parts.Length != 3 || parts[0].Length != 40)
                throw new FormatException("Bad release entry: " + line);
            var e = new ReleaseEntry { SHA1 = parts[0].ToUpperInvariant(), Filename = parts[1], Filesize = long.Parse(parts[2]) };
            string name = Path.GetFileNameWithoutExtension(e.Filename);
            e.IsDelta = name.EndsWith("-delta", StringComparison.OrdinalIgnoreCase);
            if (e.IsDelta || name.EndsWith("-full", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.LastIndexOf('-'));
            int i = name.IndexOf('-');
            while (i >= 0 && (i + 1 >= name.Length || !char.IsDigit(name[i + 1])))
                i = name.IndexOf('-', i + 1);
            if (i < 0)
                throw new FormatException("No version in release file name: " + e.Filename);
            e.Version = ReleaseVersion.Parse(name.Substring(i + 1));
            return e;
        }

        public static List<ReleaseEntry> ParseReleaseFile(string text) =>
            text.Split('\n').Where(l => l.Trim().TrimStart('\uFEFF').Length > 0).Select(ParseReleaseEntry).ToList();

        public override string ToString() => Filename;
    }

    /// <summary>
    /// Only Markdown is defined in this stub, whereas Squirrel also has Html, and FetchReleaseNotes
    /// below ignores its format argument.
    /// </summary>
    public enum ReleaseNotesFormat { Markdown }

    public class UpdateInfo
    {
        public ReleaseEntry LatestLocalReleaseEntry { get; internal set; }
        /// <summary>Squirrel.Windows name of the installed release.</summary>
        public ReleaseEntry CurrentlyInstalledVersion => LatestLocalReleaseEntry;
        public ReleaseEntry FutureReleaseEntry { get; internal set; }
        public List<ReleaseEntry> ReleasesToApply { get; internal set; } = new List<ReleaseEntry>();
        public string PackageDirectory { get; internal set; }

        /// <summary>Reads the releaseNotes of each downloaded package's nuspec; throws when a package isn't downloaded.</summary>
        public Dictionary<ReleaseEntry, string> FetchReleaseNotes(ReleaseNotesFormat format = ReleaseNotesFormat.Markdown)
        {
            var notes = new Dictionary<ReleaseEntry, string>();
            foreach (var release in ReleasesToApply)
            {
                using var zip = ZipFile.OpenRead(Path.Combine(PackageDirectory, release.Filename));
                var nuspec = zip.Entries.FirstOrDefault(en => en.FullName.EndsWith(".nuspec", StringComparison.OrdinalIgnoreCase));
                string text = null;
                if (nuspec != null)
                    using (var s = nuspec.Open())
                        text = XDocument.Load(s).Descendants().FirstOrDefault(x => x.Name.LocalName == "releaseNotes")?.Value;
                notes[release] = text;
            }
            return notes;
        }
    }
}
