/*
 * Handles each kind of difference found when a calibration is converted from one translation
 * layout to another. Unchanged, moved and dropped parameters are only logged through the injected
 * logger, while a new parameter also gets its storage zero-filled in the output stream. Every
 * handler is virtual, so a subclass can replace any single case and keep the rest.
 */
using Pritatia.Efi.HTL;
using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;

namespace Pritatia.Efi.Calibration
{
    public class DefaultCalDiffResolutionProvider : ICalibrationDiffResolutionProvider
    {
        private IPritatiaLogger _logger;
        public DefaultCalDiffResolutionProvider(IPritatiaLogger logger)
        {
            _logger = logger;
        }
        public virtual void ConversionRequired(TranslationRecord from, CoreTypeReader reader, TranslationRecord to, CoreTypeWriter writer)
        {
            _logger.Info($"Convert {from} -> {to}");
            reader.BaseStream.Position = from.Location;
            writer.BaseStream.Position = to.Location;
            throw new NotImplementedException($"Convert {from.Type} -> {to.Type}");

        }

        public virtual void Dropping(TranslationRecord from)
        {
            _logger.Info($"Dropping {from.Parameter} from converted calibration");
        }

        public virtual void Equivalent(TranslationRecord from)
        {
            _logger.Info($"{from.Parameter} @ same location ({from.Location})");
        }

        public virtual void NewParameter(TranslationRecord to, CoreTypeWriter writer)
        {
            _logger.Info($"New parameter:{to.Parameter}");
            // Seeks to the new parameter's location and writes StorageSize zero bytes, e.g. four
            // zeros for a size of 4.
            writer.BaseStream.Position = to.Location;
            writer.Write(new byte[to.StorageSize]);
        }

        public virtual void Relocated(TranslationRecord from, TranslationRecord to)
        {
            _logger.Info($"Relocate({from.Parameter}):{from.Group}[{from.Location}] -> {to.Group}[{to.Location}]");
        }
    }
}
