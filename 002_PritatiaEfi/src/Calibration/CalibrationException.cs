/*
 * Calibration error types, each mapping to one Sdk.Errors code and carrying a message, usually the
 * file path involved; the public base constructor reports TuneUnknown.
 */
namespace Pritatia.Efi.Calibration
{
    public class CalibrationException : PritatiaSystemException
    {
        /// <summary>
        /// Protected so only subclasses can pick an error code other than TuneUnknown.
        /// </summary>
        protected CalibrationException(Sdk.Errors error, string message, Exception inner = null) : base(error, message, inner) { }
        public CalibrationException(string message, Exception inner = null) : this(Sdk.Errors.TuneUnknown, message, inner) { }
    }

    /// <summary>
    /// This, CalibrationCorruptException and UnknownBaseCalibrationException all report
    /// TuneCorrupt, so only the exception type tells them apart.
    /// </summary>
    public class UnknowLegacyCalibrationException : CalibrationException
    {
        public UnknowLegacyCalibrationException(string path) : base(Sdk.Errors.TuneCorrupt, path)
        {
        }
    }

    public class CalibrationDoesNotExistException : CalibrationException
    {
        public CalibrationDoesNotExistException(string message) : base(Sdk.Errors.TuneNotExist, message)
        {
        }
    }

    /// <summary>
    /// Reports TuneDisk with the affected path as the message.
    /// </summary>
    public class CalibrationDiskException : CalibrationException
    {
        public CalibrationDiskException(string path) : base(Sdk.Errors.TuneDisk, path)
        {
        }
    }
    public class CalibrationCorruptException : CalibrationException
    {
        public CalibrationCorruptException(string path) : base(Sdk.Errors.TuneCorrupt, path)
        {
        }
    }

    public class UnknownBaseCalibrationException : CalibrationException
    {
        public UnknownBaseCalibrationException(string path) : base(Sdk.Errors.TuneCorrupt, path)
        {
        }
    }

}
