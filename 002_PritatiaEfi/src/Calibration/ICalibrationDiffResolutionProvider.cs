/*
 * Callbacks that report, one translation record at a time, how a parameter differs between two
 * layouts: dropped, new, needing conversion, relocated or equivalent.
 */
using Pritatia.Efi.HTL;
using Pritatia.Efi.IO;

namespace Pritatia.Efi.Calibration;

public interface ICalibrationDiffResolutionProvider
{
  void Dropping(TranslationRecord from);

  void NewParameter(TranslationRecord to, CoreTypeWriter writer);

  /// <summary>
  /// The only callback given both a reader for the old record and a writer for the new one.
  /// </summary>
  void ConversionRequired(
    TranslationRecord from,
    CoreTypeReader reader,
    TranslationRecord to,
    CoreTypeWriter writer);

  void Relocated(TranslationRecord from, TranslationRecord to);

  void Equivalent(TranslationRecord from);
}
