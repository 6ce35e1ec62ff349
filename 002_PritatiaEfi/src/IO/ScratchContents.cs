using System;
using System.IO;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Calibration;
using Pritatia.Efi.Hardware;
using CalibrationRevision = Pritatia.Efi.Calibration.CalibrationRevision;
using Pritatia.Efi.HTL;
using System.Linq;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// Class of utility methods to help serialize/deserialize scratch
    /// containing MasterCalibration, MPD and authored calibration
    /// </summary>
    public static class ScratchContents
    {
        /// <summary>
        /// Write MPD and calibration to the provided stream.
        /// </summary>
        /// <param name="mpd">the mpd to serialize
        /// </param>
        /// <param name="cal">The calibration object to serialize</param>
        /// <param name="master">The master calibration with any required string values</param>
        /// <param name="targetStream">The stream where serialized objects should be stored.If no WriteOut
        /// stream is provided, a new stream will be instantiated.</param>
        /// <param name="terminate">
        /// Indicates if the stream should be terminated with an empty system object header
        /// </param>
        /// <returns>The associated stream</returns>
        public static Stream Write(MasterParticipationDescriptor mpd, Objects.Calibration cal, MasterCalibration master = null, Stream targetStream = null, bool terminate = true)
        {
            
            // With no target stream a new MemoryStream is created and returned, so the caller owns
            // it and must rewind it before reading.
            if(targetStream == null)
            {
                targetStream = new MemoryStream();
            }

            // The container is written unprotected, with the default encoding, in host byte order;
            // Read uses PlatformTarget.Host as well, so the two must stay matched.
            var writer = new PritatiaObjectWriter(targetStream,
                PritatiaObjectContainerFlags.WriteAsUnprotectedContainer | 
                PritatiaObjectContainerFlags.UtilizeDefaultEncodingOnAll, PlatformTarget.Host);

            // The MPD is written first, then the master, then the calibration. Read accepts any
            // order, but each string table maps onto the object just before it.
            writer.Write(mpd);

            byte[] strCalBytes;
            if (master != null)
            {
                // The master is optional; a null master is simply left out of the stream.
                writer.WriteWithStrings(master, out strCalBytes);
            }

            writer.WriteWithStrings(cal, out strCalBytes);

            var pad = (int)writer.BaseStream.Position % 4;
            int nulls = 0;
            // The terminator is three zero ints: calibration ID, size and string count. This forms
            // an empty system object header that marks the end of the bundle.
            if (terminate)
            {
                // Write terminating nulls
                writer.Write(nulls);  // Cal ID all zeros
                writer.Write(nulls);  // Size all zeros
                writer.Write(nulls);  // String count all zeros
            }
            return targetStream;
        }

        /// <summary>
        /// This override accepts a controller calibration and will set the MPD controller property accordingly.
        /// </summary>
        public static Stream Write(MasterCalibration master, CalibrationRevision masterRev, ControllerCalibration ctrlCal, Objects.Calibration cal, Stream targetStream = null, bool terminate = true)
        {
            // The controller UUID comes from the master's controller calibration with the same
            // revision. If none matches, PritatiaUUID.Empty is used and no exception is thrown.
            var calRev = ctrlCal.CalibrationRevision;
            var mcc = master.ControllerCalibrations.FirstOrDefault(cc => cc.CalibrationRevision == calRev);
            var uuid = mcc != null ? mcc.Controller.Id : PritatiaUUID.Empty;
            var mpd = new MasterParticipationDescriptor(uuid, masterRev, calRev);
            return Write(mpd, cal, master, targetStream, terminate);
        }

        public static Stream Write(MasterCalibration master, Objects.Calibration cal, long calRev)
        {
            throw new System.NotImplementedException("Scratch write");
        }


        /// <summary>
        /// Returns the last MPD read, or null. Master and cal come back as the last object of each
        /// type. A read error is logged and swallowed, so whatever was read before the failure is
        /// still returned.
        /// </summary>
        public static MasterParticipationDescriptor Read(Stream scratchStream, out MasterCalibration master, out Objects.Calibration cal, IPritatiaLogger logger = null)
        {
            if (logger != null)
            {
                logger.Info($"Read Scratch {scratchStream.Length} bytes, Pos:{scratchStream.Position}");
            }

            MasterParticipationDescriptor mpd = null;
            master = null;
            cal = null;
            try
            {
                var reader = new PritatiaObjectReader(scratchStream, PlatformTarget.Host, logger);
                PritatiaSystemObject prev = null;
                // Objects are read one by one until ReadNext returns null.
                PritatiaSystemObject obj = reader.ReadNext(false);
                while (obj != null)
                {
                    if (logger != null)
                    {
                        logger.Info($"Handle obj: {obj} ...");
                    }
                    if (obj is MasterParticipationDescriptor)
                    {
                        mpd = (MasterParticipationDescriptor)obj;
                    }
                    else if (obj is MasterCalibration)
                    {
                        master = (MasterCalibration)obj;
                    }
                    else if (obj is Objects.Calibration)
                    {
                        cal = (Objects.Calibration)obj;
                    }
                    else if (obj is StringTable str)
                    {
                        // A string table fills in strings on the object read just before it, so
                        // this relies on each table following its owner in the stream.
                        str.MapStrings(prev);
                    }
                    else
                    {
                        if (logger != null)
                        {
                            logger.Warning($"Skipping scratch item {obj}");
                        }
                    }
                    // Every object, skipped ones included, becomes the owner for a string table
                    // that follows it.
                    prev = obj;
                    obj = reader.ReadNext(false);
                }
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.Error("Reading scratch contents:" + e.Message);
                }
            }
            return mpd;
        }
    }
}
