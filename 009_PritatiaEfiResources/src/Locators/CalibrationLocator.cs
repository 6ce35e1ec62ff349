/*
 * Maps calibration ids, parameter groups and hashes onto resources beneath one calibration root,
 * which the constructor creates along with an archive subfolder. Id lookups without a group yield
 * a calibration resource for the id's folder with readOnly false, grouped lookups yield a file
 * named after the group inside that folder, and hash lookups resolve into the archive folder.
 */
using System;
using System.IO;

using Pritatia.Efi.Sdk;

using Pritatia.Efi.Logging;

namespace Pritatia.Efi.Resources.Locators
{
    internal class CalibrationLocator : ICalibrationLocator
    {
        internal readonly string _calibrationRoot;

        internal CalibrationLocator(string calibrationRoot)
        {
            _calibrationRoot = calibrationRoot;
            // CreateDirectory returns the root's info even when it already exists, so the archive
            // subfolder is ensured on every construction.
            Directory.CreateDirectory(_calibrationRoot).
                CreateSubdirectory(LocatorProvider._singleton.CalibrationArchivePath);
        }

        internal CalibrationLocator()
            : this( System.IO.Path.Combine(LocatorProvider.Instance.PritatiaDataRootPath, "icf"))
        {
        }

        #region ICalibrationLocator implementation
        ///<inheritdoc cref="ICalibrationLocator.Locate(PritatiaUUID, ParameterGroups)">
        public IPritatiaResource Locate(PritatiaUUID calId, ParameterGroups group = ParameterGroups.Unknown)
        {
            // Unknown selects the whole folder root/calId; any other group becomes a file named by
            // the enum value inside that folder.
            if (group == ParameterGroups.Unknown)
            {
                return new CalibrationResource(new Uri(System.IO.Path.Combine(_calibrationRoot, calId.ToString())), false);
            }
            else
            {
                return new FileResource(new Uri(System.IO.Path.Combine(_calibrationRoot, calId.ToString(), group.ToString())));
            }
        }

/// <inheritdoc cref="ICalibrationLocator.Locate(byte[])">
        public IPritatiaResource Locate(byte[] hashedIcf)
        {
            return Locate(PritatiaHash.ToString(hashedIcf));
        }

/// <inheritdoc cref="ICalibrationLocator.Locate(string)">
        public IPritatiaResource Locate(string hashedIcfString)
        {
            return new FileResource(new Uri(System.IO.Path.Combine(_calibrationRoot, LocatorProvider.Instance.CalibrationArchivePath, hashedIcfString)));
        }
        #endregion
    }
}
