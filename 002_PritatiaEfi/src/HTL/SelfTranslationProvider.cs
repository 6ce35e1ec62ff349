/*
 * Serves one fixed translation table: the resolved version is built from the table's own version,
 * ignoring the product, firmware and supposed version, so passing it to Locate returns that same
 * table.
 */
using System;

namespace Pritatia.Efi.HTL
{
    public class SelfTranslationProvider : ITranslationProvider
    {
        private TranslationTable _htt;

        public SelfTranslationProvider(TranslationTable htt)
        {
            _htt = htt;
        }

        public virtual Version ResolveTranslationTableVersion(Sdk.Products product, FirmwareVersion fwVersion, ushort supposedVersion = 0)
        {
            return new Version(_htt.TableVersion, 0, 0, 0);
        }

        public TranslationTable Locate(Sdk.Products product, Version httVersion, bool throwExceptionIfNotFound = false)
        {
            if (product != _htt.Product || httVersion.Major != _htt.TableVersion)
            {
                throw new PritatiaTranslationTableNotFound(product, httVersion, $"Self Provider mismatch {product} {httVersion} != {_htt.Product} {_htt.TableVersion}");
            }
            return _htt;
        }
    }
}
