/*
 * File-backed resources addressed by the local path of their URI, with three subclasses that only
 * tag calibration, database and datalog files. There is also a permission service that allows
 * every edit. The ReadOnly flag makes Remove return false and Create throw, and makes Open use
 * read access. Availability is a plain file-existence check done on each call. TryOpen relies on
 * that check before opening.
 */
namespace Pritatia.Efi.Resources
{
    /// <summary>
    /// A resource held in one file at Location.
    /// </summary>
    internal class FileResource : PritatiaResource
    {
        internal FileResource(Uri uri, bool readOnly = false) : base(uri, readOnly)
        {
        }

        /// <summary>
        /// For a file URI this is the operating-system path that all members below act on.
        /// </summary>
        private string FilePath => Location.LocalPath;

        public override bool Available => File.Exists(FilePath);

        public override bool SupportsStreams => true;

        public override bool Remove()
        {
            // Removal reports failure with false instead of throwing, both for read-only resources
            // and for missing files.
            if (ReadOnly || !Available)
            {
                return false;
            }

            File.Delete(FilePath);
            return true;
        }

        public override Stream TryOpen()
        {
            // Gives null for a missing file, where Open would throw from FileMode.Open.
            return Available ? Open() : null;
        }

        public override Stream Open()
        {
            // FileShare.Read lets other readers in while this stream is open, but no writers.
            return new FileStream(FilePath, FileMode.Open, ReadOnly ? FileAccess.Read : FileAccess.ReadWrite, FileShare.Read);
        }

        public override Stream Create()
        {
            if (ReadOnly)
            {
                throw new PritatiaResourceException("Create() on a read-only resource:" + this);
            }

            // Creates any missing parent folders first. FileMode.Create then truncates an existing
            // file.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FilePath));
            return new FileStream(FilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
        }

        public override void CopyTo(IPritatiaResource target)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target.Location.LocalPath));
            // The last argument overwrites an existing target file.
            File.Copy(FilePath, target.Location.LocalPath, true);
        }

        public override bool IsNewer(IPritatiaResource target)
        {
            // A missing target always counts as older. Otherwise the UTC write times are compared,
            // and equal times give false.
            return !target.Available || File.GetLastWriteTimeUtc(FilePath) > File.GetLastWriteTimeUtc(target.Location.LocalPath);
        }
    }

    /// <summary>A calibration (ICF) file.</summary>
    internal class CalibrationResource : FileResource
    {
        internal CalibrationResource(Uri uri, bool readOnly = false) : base(uri, readOnly)
        {
        }
    }

    /// <summary>A database file.</summary>
    internal class DatabaseResource : FileResource
    {
        internal DatabaseResource(Uri uri, bool readOnly = false) : base(uri, readOnly)
        {
        }
    }

    /// <summary>A datalog (.hdl) file.</summary>
    internal class DatalogResource : FileResource
    {
        internal DatalogResource(Uri uri, bool readOnly = false) : base(uri, readOnly)
        {
        }
    }

    /// <summary>
    /// Allows every edit.
    /// </summary>
    public class DefaultPermissionService : IPermissionService
    {
        /// <summary>
        /// Never throws, so every object passes the edit check.
        /// </summary>
        public void TestEditable(object obj)
        {
        }

        public bool IsEditable(object obj) => true;
    }
}
