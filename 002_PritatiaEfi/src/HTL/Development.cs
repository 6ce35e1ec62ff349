using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using Pritatia.Efi;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.Calibration;
using Pritatia.Efi.Hardware;
using Pritatia.Efi.IO;
using Pritatia.Efi.Objects;
using System.Linq;

namespace Pritatia.Efi.HTL
{
    /// <summary>
    /// Supports calibrations whose HTT version is the Development value by keeping a hash of a
    /// locally stashed translation table on the last line of the calibration notes.
    /// StashDevelopmentTranslation serializes a table, hashes it and saves it under the user
    /// profile, keyed by product and hash. GetUpdatedNotes appends or replaces the hash line.
    /// IsDevelopment reads the hash back, and TryFindTranslation opens the stashed file for that
    /// hash.
    /// </summary>
    public static class Development
    {

        /// <summary>
        /// Marks the notes line that carries the hash; it is always written as the last line.
        /// </summary>
        private const string HTTHashCookiePrefix = "HTTHash:";

        /// <summary>
        /// Returns true only when HttVersion equals Development and the last notes line parses as a
        /// hash; any other version leaves hash null.
        /// </summary>
        public static bool IsDevelopment(Objects.Calibration cal, out PritatiaHash hash){
            hash = null;
            if (cal.HttVersion == (ushort)HTTVersion.Development) { 
                List<string> lines = new List<string>();
                StringReader sr = new StringReader(cal.Notes ?? string.Empty);
                string line;
                while((line = sr.ReadLine()) != null)
                {
                    lines.Add(line);
                }

                hash = GetHash(lines.LastOrDefault());
            }

            return hash != null;
        }

        /// <summary>
        /// The prefix length is cut off after trimming, but the prefix text itself is not checked.
        /// Any exception is swallowed and null is returned, so a line shorter than 8 characters
        /// also gives null.
        /// </summary>
        private static PritatiaHash GetHash(string hashLine)
        {
            PritatiaHash res = null;
            try
            {
                if(!string.IsNullOrEmpty(hashLine))
                {
                    // For example, "  HTTHash:abc " trims to "HTTHash:abc", and skipping 8
                    // characters leaves "abc".
                    res = new PritatiaHash(hashLine.Trim().Substring(HTTHashCookiePrefix.Length).TrimEnd());
                }
            }
            catch { }

            return res;
        }

        /// <summary>
        /// An existing hash line is dropped and replaced. Otherwise the whole notes are kept,
        /// followed by a newline, so empty notes produce a newline before the hash line. The hash
        /// line itself has no trailing newline.
        /// </summary>
        public static string GetUpdatedNotes(Objects.Calibration cal, PritatiaHash httHash)
        {
            List<string> lines = new List<string>();
            string notes = cal.Notes ?? string.Empty;
            StringReader sr = new StringReader(notes);
            TextWriter sw = new StringWriter();
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                lines.Add(line);
            }
            var maybeHash = GetHash(lines.LastOrDefault());
            if (maybeHash != null)
            {
                for (int lineIdx = 0; lineIdx < lines.Count - 1; lineIdx++)
                {
                    sw.WriteLine(lines[lineIdx]);
                }
            }
            else
            {
                sw.WriteLine(notes);
            }

            sw.Write($"{HTTHashCookiePrefix}{httHash}");

            return sw.ToString();
        }

        /// <summary>
        /// Returns null when no stashed file exists; otherwise it returns the first object in the
        /// file cast to TranslationTable.
        /// </summary>
        public static TranslationTable TryFindTranslation(Products product, PritatiaHash hash){
            var httPath = GetHTTPath(product, hash);
            TranslationTable htt = null;
            if (File.Exists(httPath))
            {
                using (Stream str = new FileStream(httPath, FileMode.Open, FileAccess.Read)) {
                    var reader = new Pritatia.Efi.IO.PritatiaObjectReader(str, PlatformTarget.Host);
                    htt = (reader.ReadNext()as TranslationTable)!;                    
                }
            }

            return htt;
        }

        /// <summary>
        /// The path is the user profile, then .pritatia-modules, the normalized product, htl, and
        /// the hash as the file name.
        /// </summary>
        private static string GetHTTPath(Products product, PritatiaHash hash){
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
              Path.Combine(".pritatia-modules", $"{Utility.NormalizeProduct(product)}", "htl", $"{hash.ToString()}")
            );

        }

        /// <summary>
        /// The hash is built from the value returned by writer.Write for this table. The same
        /// buffered bytes are then copied to the file.
        /// </summary>
        public static void StashDevelopmentTranslation(TranslationTable htt)
        {
            
            MemoryStream ms = new MemoryStream();
            var writer = new Pritatia.Efi.IO.PritatiaObjectWriter(ms,
                PritatiaObjectContainerFlags.WriteAsUnprotectedContainer |
                PritatiaObjectContainerFlags.UtilizeDefaultEncodingOnAll, PlatformTarget.Host);
            var httHash = new PritatiaHash(writer.Write(htt));

            var httPath = GetHTTPath(htt.Product, httHash);
            // If a file with this hash name already exists, it is left untouched and nothing is
            // written.
            if (!File.Exists(httPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(httPath)!);
                using (var httStr = new FileStream(httPath, System.IO.FileMode.Create, FileAccess.ReadWrite) )
                {
                    // Writing leaves the memory stream at its end, so it must be rewound or the
                    // copy would write nothing.
                    ms.Position = 0;
                    ms.CopyTo(httStr);
                }
            }
        }
    }
}
