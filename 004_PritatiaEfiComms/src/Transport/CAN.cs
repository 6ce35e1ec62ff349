/*
 * Interprets CAN extended announcement buffers. One method rejects announcements that fail to
 * parse or report firmware 0.0 with HTT version 0. The other extracts product, firmware and HTT
 * version, falling back to a fixed entry when there is no buffer.
 */
using System;
using Pritatia.Efi.Comms.Endpoints;
using Pritatia.Efi.Comms.Transport.Can;
using Pritatia.Efi.Comms.Transport.Can.Announcement;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Comms.Transport
{
  public static class CAN
  {
    internal static bool IsValidAnnouncement(CanEndpointDescriptor canDescriptor, IPritatiaLogger logger = null)
    {
      var iBoi = true;
      try
      {
        // Only an InterfaceInformation with firmware 0.0 and HTT 0 is rejected; other parsed
        // response types count as valid.
        if ((ExtendedAnnouncementResponse.Parse(canDescriptor.ExtendedAnnoucementBuffer) as InterfaceInformation) is InterfaceInformation InterfaceAnn && InterfaceAnn.FirmwareVersion.Major == 0 && InterfaceAnn.FirmwareVersion.Minor == 0 && InterfaceAnn.HttVersion == 0)
        {
          iBoi = false;
        }
      }
      catch (Exception ex)
      {
        // A parse exception also rejects the announcement; the log shows the buffer length, or -1
        // when the buffer is null.
        iBoi = false;

        var myLogger = DebugLogger.SafeLogger(logger);

        myLogger.Error($"Parsing announcement:{canDescriptor.ExtendedAnnoucementBuffer?.Length ?? -1}|{ex.Message}");
      }

      return iBoi;
    }

    /// <summary>
    /// Examines the announcement buffer and fills in details, if available.
    /// </summary>
    internal static bool TryGetInterface(EndpointDescriptor descriptor, out Products product, out Version fw, out ushort htt, IPritatiaLogger logger = null)
      {
      logger = DebugLogger.SafeLogger(logger);
      // The defaults define every out value on a false return, but product may still hold
      // TryToProduct's result. Example: an empty buffer returns false with that product and
      // firmware 0.0.
      product = Products.Unknown;
      fw = new Version(0, 0);
      htt = 0;

      var aCANpoint = descriptor as CanEndpointDescriptor;

      if (aCANpoint is not null)
      {
        product = CanEndpointDescriptor.TryToProduct(aCANpoint);
          var buffer = aCANpoint.ExtendedAnnoucementBuffer;

        if (buffer != null)
        {
          logger.Info($"CAN Extended Announcement ({buffer.Length} bytes):");

          if (buffer.Length > 0)
          {
            // The first byte is only logged; parsing is left to
            // ExtendedAnnouncementResponse.Parse.
            var disposition = (AnnouncementDisposition)buffer[0];

            logger.Info($"Disposition:{disposition}");

            if ((ExtendedAnnouncementResponse.Parse(buffer) as InterfaceInformation) is InterfaceInformation InterfaceAnn)
            {
              product   = InterfaceAnn.Product;
              fw        = InterfaceAnn.FirmwareVersion;
              htt       = InterfaceAnn.HttVersion;
              return true;
            }
          }
        }
        else
        {
          // No announcement available. Temporarily(?), we hard code a few tools.
          if (TestRougeCANDevices(aCANpoint, out product, out fw, out htt))
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Some devices don't have announcement messages. Short term we sniff out specific nodes.
    /// </summary>
    private static bool TestRougeCANDevices(CanEndpointDescriptor canEndpoint, out Products product, out Version fw, out ushort htt)
    {
      bool success = false;
      product = CanEndpointDescriptor.TryToProduct(canEndpoint);

      if (product == Products.CAN_DiagnosticTool)
      {
        fw = new Version(2, 0, 0);
        htt = 0;
        success = true;
      }
      else
      {
        fw = new Version(0, 0);
        htt = 0;
      }
      return success;
    }
  }
}
