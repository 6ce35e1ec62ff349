using Pritatia.Efi.Objects;
using Pritatia.Efi.Sdk;
using System;
using System.Collections.Generic;
using System.IO;
namespace Pritatia.Efi.IO
{
    public class ActivationRecordReader : PritatiaObjectReader
    {
        public ActivationRecordReader(Stream s) : base(s,PlatformTarget.Host,null) { }
        public Objects.ActivationRecords ReadActivationRecord()
        {
            Objects.ActivationRecords inst = new Objects.ActivationRecords();
            return inst;
        }
    }
    /// <summary>
    /// This type provides a stream per group, built from the individual configuration files of a next gen icf stream
    /// </summary>
    public class ContiguousStreamICFStreamProvider : ICalibrationStreamProvider
    {
        /// <summary>
        /// Cached stream of each group
        /// </summary>
        private Dictionary<Sdk.ParameterGroups, Stream> _cachedStreams;

        /// <summary>
        /// 
        /// </summary>
        public ContiguousStreamICFStreamProvider()
        {
            _cachedStreams = new Dictionary<Sdk.ParameterGroups, Stream>();
        }

        /// <summary>
        /// Contiguous single-memory loader
        /// Takes a stream of groups and builds into a streamable collection
        /// </summary>
        /// <param name="icfStream">Next gen icf stream input source</param>
        /// <param name="endianess">Requested byte order (headers are written in host order)</param>
        public ContiguousStreamICFStreamProvider(Stream icfStream, PlatformTarget endianess = PlatformTarget.Host) : this()
        {
            // The endianess argument is ignored; headers are always read and written in host
            // order.
            PritatiaObjectReader reader = new PritatiaObjectReader(icfStream, PlatformTarget.Host,null);
            IndividualConfigurationFile ngIcf;
            // Reading stops at the first object that is not an IndividualConfigurationFile, so
            // later files in the stream are never cached.
            while ((ngIcf = (reader.ReadNext(false) as IndividualConfigurationFile)) != null
            )
            {
                var stm = new MemoryStream();
                var ewrtr = new EndianessWriter(stm, PlatformTarget.Host);
                PritatiaObjectWriter.WriteHeader(
                    ngIcf.Type,
                    PritatiaObjectContainerFlags.None,
                    (uint)ngIcf.Memory.Length,
                    stm,
                    PlatformTarget.Host
                    );
                // The stream is left positioned at its end; a reader must rewind it before use.
                stm.Write(ngIcf.Memory);
                // A group that appears twice throws from Dictionary.Add.
                _cachedStreams.Add(ngIcf.Group, stm);
            }

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public Stream GetStream(Sdk.ParameterGroups group)
        {
            // Every call returns the same cached stream instance, so its position is shared
            // between callers.
            if (_cachedStreams.ContainsKey(group))
            {
                return (_cachedStreams[group]);
            }
            else
            {
                throw new NotImplementedException("ICF Not initialized");
            }
        }
    }

    /// <summary>
    /// Hands out one memory stream per group, created on first request
    /// </summary>
    public class ContiguousBufferStreamICFStreamProvider : ICalibrationStreamProvider
    {
        public Dictionary<Sdk.ParameterGroups, Stream> Streams { get; }
        public ContiguousBufferStreamICFStreamProvider()
        {
            Streams = new Dictionary<Sdk.ParameterGroups, Stream>();
        }
        public Stream GetStream(Sdk.ParameterGroups group)
        {
            if (Streams.ContainsKey(group) == false)
            {
                // Repeated requests for a group return the same stream, created empty the first
                // time.
                Streams.Add(group, new MemoryStream());
            }
            return Streams[group];
        }
    }
}
