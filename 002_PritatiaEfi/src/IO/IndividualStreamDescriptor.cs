using System;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.IO
{
    /// <summary>
    /// Access to one region stream: reads and writes go through a write-back buffer in the
    /// target's byte order and reach the provider's stream on Commit.
    /// </summary>
    public class IndividualStreamDescriptor : IDisposable
    {
        internal WriteBackStream _baseStream;

        public IndividualStreamDescriptor(ParameterGroups group, ICalibrationStreamProvider provider, PlatformTarget target)
        {
            Group = group;
            _baseStream = new WriteBackStream(provider.GetStream(group));
            Reader = new EndianessReader(_baseStream, target);
            Writer = new EndianessWriter(_baseStream, target);
        }

        public ParameterGroups Group { get; }
        public EndianessReader Reader { get; }
        public EndianessWriter Writer { get; }

        /// <summary>
        /// Held around every positioned read or write, since reader and writer share one stream.
        /// </summary>
        public object Lock { get; } = new object();

        public void Commit()
        {
            lock (Lock)
            {
                if (_baseStream.CommitRequired)
                {
                    _baseStream.Commit();
                }
            }
        }

        public void Dispose()
        {
            _baseStream.Dispose();
        }
    }
}
