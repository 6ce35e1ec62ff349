/*
 * Packs feedback into a timestamped zip in the output folder. The zip holds a feedback.txt entry
 * with the Feedback text, then each file found under SupplementalRoot at any depth, stored under
 * supplemental/ with its relative path. Progress is reported as a percentage after each file and
 * once more at 100.
 */
using Pritatia.Efi.Bug;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace DatalogViewer.Services
{
    /// <summary>
    /// Writes a feedback snapshot: a zip holding the feedback text and every file under the
    /// supplemental folder.
    /// </summary>
    public class BugReporter : IBugReporter
    {
        private readonly string _outputFolder;

        public BugReporter(string supplementalRoot, string outputFolder)
        {
            SupplementalRoot = supplementalRoot;
            _outputFolder = outputFolder;
        }

        public string Feedback { get; set; }

        public string SupplementalRoot { get; }

        public string Generate(Action<int> progress = null)
        {
            Directory.CreateDirectory(_outputFolder);
            // Names carry the time to the second; ZipFile.Open in Create mode throws if that file
            // already exists.
            var path = Path.Combine(_outputFolder, $"feedback-{DateTime.Now:yyyyMMdd-HHmmss}.zip");
            var files = Directory.Exists(SupplementalRoot)
                ? Directory.GetFiles(SupplementalRoot, "*", SearchOption.AllDirectories)
                : new string[0];
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("feedback.txt").Open()))
                {
                    writer.Write(Feedback ?? string.Empty);
                }
                for (int i = 0; i < files.Length; i++)
                {
                    var entryName = Path.Combine("supplemental", Path.GetRelativePath(SupplementalRoot, files[i]));
                    // Sharing read, write and delete lets files that other processes still hold
                    // open be copied.
                    using (var source = new FileStream(files[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (var target = zip.CreateEntry(entryName.Replace('\\', '/')).Open())
                    {
                        source.CopyTo(target);
                    }
                    // Integer percentage: with 3 files it reports 33, 66, then 100.
                    progress?.Invoke((i + 1) * 100 / files.Length);
                }
            }
            progress?.Invoke(100);
            return path;
        }
    }
}
