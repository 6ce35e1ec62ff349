/*
 * Wraps one calibration: its descriptor, its revision, and a ParameterAccessor built over the
 * stream provider and translation table for the Module target. Change events from the accessor are
 * raised again as CalibrationChanged, tagged with the descriptor id. The ICF helpers map parameter
 * groups to their "present" flag parameters. CopyTo packs the descriptor and every accessor stream
 * for the Host target. Dispose unhooks the event and disposes the accessor, leaving Parameters
 * null.
 */
using Pritatia.Efi.IO;
using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;

using System;
using System.IO;

namespace Pritatia.Efi.Calibration
{
    public class CalibrationInstance : INotifyCalibrationChanged, IDisposable
    {
        /// <summary>
        /// Runs the three-argument constructor first, which sets a default revision, and then
        /// replaces it with rev.
        /// </summary>
        public CalibrationInstance(Objects.Calibration descriptor, CalibrationRevision rev, HTL.TranslationTable htt, ICalibrationStreamProvider provider)
            : this(descriptor, htt, provider)
        {
            Revision = rev;
        }

        public CalibrationInstance(Objects.Calibration descriptor, HTL.TranslationTable htt, ICalibrationStreamProvider provider)
        {
            Descriptor = descriptor;
            Parameters = new ParameterAccessor(provider, htt, PlatformTarget.Module);
            // This subscription is the only route from accessor changes to CalibrationChanged, and
            // Dispose removes it.
            Parameters.ParameterChanged += OnParameterChanged;
            // The default revision carries only the descriptor id and a zero timestamp.
            Revision = new CalibrationRevision(descriptor.Id);
        }

        public event CalibrationChangedHandler CalibrationChanged;
        private void OnParameterChanged(BaseParameterChangedArguments args)
        {
            CalibrationChanged?.Invoke(Descriptor.Id, args);
        }

        public Objects.Calibration Descriptor { get; }
        public CalibrationRevision Revision { get; }

        /// <summary>
        /// The protected setter lets Dispose clear it, so code that touches Parameters after
        /// Dispose gets null.
        /// </summary>
        public ParameterAccessor Parameters { get; protected set; }

        /// <summary>
        /// Groups with no presence flag, such as Volatile or Global, return PARAM_INVALID. This
        /// mapping must stay in step with IsICFPresent.
        /// </summary>
        public static Parameters ICFPresentParameter(ParameterGroups grp)
        {
            switch (grp) {
                case ParameterGroups.Fuel:
                    return Sdk.Parameters.PARAM_GLOBAL_FUEL_PRESENT;
                case ParameterGroups.Spark:
                    return Sdk.Parameters.PARAM_GLOBAL_SPARK_PRESENT;
                case ParameterGroups.Idle:
                    return Sdk.Parameters.PARAM_GLOBAL_IDLE_PRESENT;
                case ParameterGroups.Io:
                    return Sdk.Parameters.PARAM_GLOBAL_IO_PRESENT;
                case ParameterGroups.Boost:
                    return Sdk.Parameters.PARAM_GLOBAL_BOOST_PRESENT;
                case ParameterGroups.WaterMeth:
                    return Sdk.Parameters.PARAM_GLOBAL_WM_PRESENT;
                case ParameterGroups.Nitrous:
                    return Sdk.Parameters.PARAM_GLOBAL_NITROUS_PRESENT;
                case ParameterGroups.System:
                    return Sdk.Parameters.PARAM_GLOBAL_SYSTEM_PRESENT;
                case ParameterGroups.Transmission:
                    return Sdk.Parameters.PARAM_GLOBAL_TRANSMISSION_PRESENT;
                case ParameterGroups.Sensor:
                    return Sdk.Parameters.PARAM_GLOBAL_SENSOR_PRESENT;
                case ParameterGroups.Dbw:
                    return Sdk.Parameters.PARAM_GLOBAL_DBW_PRESENT;
                case ParameterGroups.Traction:
                    return Sdk.Parameters.PARAM_GLOBAL_TRACTION_PRESENT;
                case ParameterGroups.Advanced:
                    return Sdk.Parameters.PARAM_GLOBAL_ADVANCED_PRESENT;
            }
            return Sdk.Parameters.PARAM_INVALID;
        }

        /// <summary>
        /// Reads the group's boolean flag from the calibration data. Volatile, Global,
        /// EfiConfiguration and UserScratch always count as present, and any other unlisted group
        /// returns false.
        /// </summary>
        public bool IsICFPresent(ParameterGroups grp)
        {
            switch (grp) {
                case ParameterGroups.Fuel:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_FUEL_PRESENT);
                case ParameterGroups.Spark:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_SPARK_PRESENT);
                case ParameterGroups.Idle:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_IDLE_PRESENT);
                case ParameterGroups.Io:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_IO_PRESENT);
                case ParameterGroups.Boost:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_BOOST_PRESENT);
                case ParameterGroups.WaterMeth:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_WM_PRESENT);
                case ParameterGroups.Nitrous:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_NITROUS_PRESENT);
                case ParameterGroups.System:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_SYSTEM_PRESENT);
                case ParameterGroups.Transmission:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_TRANSMISSION_PRESENT);
                case ParameterGroups.Sensor:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_SENSOR_PRESENT);
                case ParameterGroups.Dbw:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_DBW_PRESENT);
                case ParameterGroups.Traction:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_TRACTION_PRESENT);
                case ParameterGroups.Advanced:
                    return Parameters.ReadPritatiaBool(Sdk.Parameters.PARAM_GLOBAL_ADVANCED_PRESENT);
                case ParameterGroups.Volatile:
                case ParameterGroups.Global:
                case ParameterGroups.EfiConfiguration:
                case ParameterGroups.UserScratch:
                    return true;
            }
            return false;
        }

        public void CopyTo(Stream targetPackedStream, bool includeDescriptor = false, PritatiaObjectContainerFlags packingFlags = PritatiaObjectContainerFlags.None)
        {
            // The packed output uses the Host target, while Parameters reads with the Module
            // target.
            PritatiaObjectWriter hw = new PritatiaObjectWriter(targetPackedStream, packingFlags, PlatformTarget.Host);
            if (includeDescriptor) {
                hw.Write(Descriptor);
            }

            foreach (IndividualStreamDescriptor stream in Parameters._icfAccessDescriptors.Values) {
                // Rewinds each stream so it is copied from the start. This also moves the position
                // of the stream the accessor shares.
                stream._baseStream.Position = 0;

                hw.CopyIn(stream._baseStream, PlatformTarget.Host);
            }
        }

        public void Dispose()
        {
            // The null check makes a second Dispose call do nothing.
            if (Parameters != null) {
                Parameters.ParameterChanged -= OnParameterChanged;
                Parameters.Dispose();
                Parameters = null;
            }
        }
    }
}
