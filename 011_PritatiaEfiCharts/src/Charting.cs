/*
 * Reads a base64 text from the application's configuration, decodes it, reads one object from it
 * with PritatiaObjectReader, and passes that object's bytes, as ASCII, to LightningChartUltimate
 * as the deployment key. Errors and the outcome are written to a lazily created shared logger.
 */
using Arction.Wpf.Charting;
using Pritatia.Efi.Configuration;
using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Objects;
using System;
using System.IO;
using System.Text;

namespace Pritatia.Efi.Charts
{
    public class Charting
    {
        static Charting()
        {
        }

        private static IPritatiaLogger _logger;

        public static IPritatiaLogger Logger
        {
            get
            {
                // The logger is created on first read, not in the static constructor.
                if (_logger is null)
                {
                    _logger = PritatiaLogger.GetLogger("Chrt");
                }
                return _logger;
            }

            private set
            {
                _logger = value;
            }
        }

        /// <summary>
        /// Never reset to false, so after one success a later failed call still returns true.
        /// </summary>
        private static bool initialized = false;

        public static bool Initialize()
        {
            _ = string.Empty;
            try
            {
                // When the setting is absent, the "ConfigNotFound" default is not valid base64, so
                // FromBase64String throws and the catch logs the message.
                string watermarksource = PritatiaConfiguration.Load(PritatiaConfiguration.GetMyConfigPath()).GetString("ChartingWaterMark", "ConfigNotFound");
                byte[] watermarkbytes = System.Convert.FromBase64String(watermarksource);
                MemoryStream ms = new MemoryStream(watermarkbytes);
                object item = new PritatiaObjectReader(ms).ReadNext();
                // A result that is not a ByteStream leaves initialized unchanged, with no error
                // logged.
                ByteStream wmode = item as ByteStream;
                if (wmode is object)
                {
                    string watermark = Encoding.ASCII.GetString(wmode.Bytes);
                    LightningChartUltimate.SetDeploymentKey(watermark);
                    initialized = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Initlzng: " + ex.Message);
            }
            Logger.Info("init:" + initialized);
            return initialized;
        }
    }
}
