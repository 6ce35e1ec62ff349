/*
 * Contract that resolves a translation table version for a product and firmware, then locates that
 * table. supposedVersion defaults to 0, and a failed lookup only throws when requested.
 */
using Pritatia.Efi.Sdk;
using System;

#nullable disable
namespace Pritatia.Efi.HTL;

public interface ITranslationProvider
{
  Version ResolveTranslationTableVersion(
    Products product,
    FirmwareVersion fwVersion,
    ushort supposedVersion = 0);

  TranslationTable Locate(
    Products product,
    Version httVersion,
    bool throwExceptionIfNotFound = false);
}
