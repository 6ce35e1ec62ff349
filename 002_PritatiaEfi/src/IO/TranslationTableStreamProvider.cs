/*
 * Hands out one in-memory stream per parameter group, sized from the region information in a
 * translation table. The first request for a group allocates a zero-filled fixed-size
 * MemoryStream, writes a header of the group, 10 and the region size, and caches the stream. Later
 * requests return the same stream at whatever position it was left. For the Global group, four
 * mandatory present flags are also set to 1.
 */
using System;
using System.Collections.Generic;

using System.IO;

using Pritatia.Efi.HTL;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// A ICalibrationStreamProvider that uses a HTL.TranslationTable
    /// to generated coherent stream for cal regions.
    /// </summary>
    public class TranslationTableStreamProvider : ICalibrationStreamProvider
    {
        private TranslationTable _htt;
        private Dictionary<ParameterGroups, Stream> _streams;
        public Pritatia.Efi.HTL.TranslationTable HTT { get { return _htt;  } }
        public TranslationTableStreamProvider(TranslationTable htt)
        {
            _htt = htt;
            // The region count is only an initial capacity; the dictionary fills lazily as groups
            // are requested.
            _streams = new Dictionary<ParameterGroups, Stream>(htt.Regions.Length);
        }
        public Dictionary<ParameterGroups, Stream> Streams { get { return _streams; } }
        public Stream GetStream(ParameterGroups group)
        {
            Stream groupStream = null;
            // A group missing from RegionInfo throws on every call, even one that was never
            // cached.
            if (!_htt.RegionInfo.ContainsKey(group))
            {
                throw new Exception($"{_htt} doesn't contain info for {group}");
            }

            if (!_streams.ContainsKey(group))
            {
                var regionSize = (int)_htt.RegionInfo[group];
                // Wrapping a byte array makes the stream fixed-size: for a region of 100 bytes the
                // length is the header size plus 100, and writes past that throw.
                groupStream = new MemoryStream(new byte[Objects.SystemObjectContainerHeader.SystemObjectContainerHeaderSize + regionSize]);
                // Write initializer header..
                CoreTypeWriter gw = new CoreTypeWriter(groupStream, PlatformTarget.Host);
                gw.Write((Pritatia.Efi.Sdk.ParameterGroups)group);
                gw.Write((uint)10);
                gw.Write((int)regionSize);

                _streams.Add(group, groupStream);

                if(group == ParameterGroups.Global)
                {
                    // Set mandatory ICF present
                    try
                    {
                        // Each Location is used directly as a stream position. A missing parameter
                        // or a failed write is swallowed, and the stream is still returned,
                        // positioned after the last flag written.
                        SetMandatoryICFPresent(_htt[Pritatia.Efi.Sdk.Parameters.PARAM_GLOBAL_SYSTEM_PRESENT].Location, groupStream);
                        SetMandatoryICFPresent(_htt[Pritatia.Efi.Sdk.Parameters.PARAM_GLOBAL_FUEL_PRESENT].Location, groupStream);
                        SetMandatoryICFPresent(_htt[Pritatia.Efi.Sdk.Parameters.PARAM_GLOBAL_IDLE_PRESENT].Location, groupStream);
                        SetMandatoryICFPresent(_htt[Pritatia.Efi.Sdk.Parameters.PARAM_GLOBAL_SPARK_PRESENT].Location, groupStream);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                groupStream = _streams[group];
            }
            return groupStream;
        }

        /// <summary>
        /// Writes 1 as a 4-byte uint at the given position in module byte order, leaving the
        /// position just after it.
        /// </summary>
        private void SetMandatoryICFPresent(uint isPresentLocation, Stream globalStream)
        {
            globalStream.Position = isPresentLocation;
            Pritatia.Efi.IO.EndianessWriter ew = new EndianessWriter(globalStream, PlatformTarget.Module);
            ew.Write((uint)1);
        }
    }
}
