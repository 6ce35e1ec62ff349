/*
 * Implements ITranslationProvider with no lookup behind it: both methods throw, so any caller
 * asking for a translation table or its version gets an exception.
 */
using System;
using Pritatia.Efi.HTL;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Calibration
{
    internal class StubTranslationProvider : ITranslationProvider
    {
        /// <summary>
        /// Throws whatever throwExceptionIfNotFound is set to, so false still does not give a null
        /// or default table.
        /// </summary>
        public TranslationTable Locate(Products product, Version httVersion, bool throwExceptionIfNotFound = false) 
        {
            throw new PritatiaTranslationTableNotFound(product, httVersion, "No location services provided");
        }
        
        public Version ResolveTranslationTableVersion(Products product, FirmwareVersion fwVersion, ushort supposedVersion = 0) 
        {
            // Ignores supposedVersion, even at its default of zero.
            throw new PritatiaTranslationLayerException("No location services provided - resolving translation table version");
        }
    }
}
