using Pritatia.Efi.Objects;
using System;
using System.IO;

namespace Pritatia.Efi.HTL.Sessions
{
    public enum Status : int
    {
        Unknown = 0,
        Active,
        TranslationUnavailable
    }

    /// <summary>
    /// Stream descriptors
    /// </summary>
    public static class StreamDescriptor
    {
        public const string LocalMemoryScheme = "local.mem";
        public const string AsyncPipe = "anon.pipe";

        /// <summary>
        /// Encodes a stream as a URI string that another process can turn back into a stream. Types
        /// that are not handled give an empty string.
        /// </summary>
        public static string ToDescriptor(Stream stream)
        {
            if (stream is System.IO.Pipes.AnonymousPipeServerStream)
            {
                var pipe = stream as System.IO.Pipes.AnonymousPipeServerStream;
                // Only the client handle is encoded; the other process must have inherited that
                // handle for it to open.
                return AsyncPipe + Uri.SchemeDelimiter + "localhost/" + pipe.GetClientHandleAsString();
            }
            else if (stream is MemoryStream)
            {
                var memory = (MemoryStream)stream;
                // The whole buffer content is embedded in the string as base64, so the descriptor
                // grows with the data.
                return LocalMemoryScheme + Uri.SchemeDelimiter + "localhost/" + Convert.ToBase64String(memory.ToArray());
            }

            return "";
        }

        public static Stream FromDescriptor(string descriptor)
        {
            if (!string.IsNullOrEmpty(descriptor))
            {
                // Throws UriFormatException if the descriptor is not a well-formed URI.
                var uri = new Uri(descriptor);
                if (uri.Scheme == Uri.UriSchemeNetPipe)
                {
                    return new System.IO.Pipes.NamedPipeClientStream(uri.Host, uri.AbsolutePath, System.IO.Pipes.PipeDirection.InOut);
                }
                else if (uri.Scheme == LocalMemoryScheme)
                {
                    // Substring(1) drops the leading '/' of the path to get back the raw base64 or
                    // handle text.
                    var data = Convert.FromBase64String(uri.AbsolutePath.Substring(1));
                    var tempData = new MemoryStream();
                    tempData.Write(data, 0, data.Length);
                    tempData.Position = 0;

                    // The copy is rewound to the start so that callers read from the beginning.
                    return tempData;
                } 
                else if (uri.Scheme == AsyncPipe)
                {
                    return new System.IO.Pipes.AnonymousPipeClientStream(System.IO.Pipes.PipeDirection.In, uri.AbsolutePath.Substring(1));
                }
            }

            // Empty descriptors and unknown schemes give Stream.Null rather than null.
            return Stream.Null;
        }
    }
    public class SessionInformation : PritatiaSystemObject
    {
        /// <summary>
        /// Gets the status of the session.
        /// </summary>
        public Status Status { get; internal set; }

        internal SessionInformation() : base(SystemObjectId.HTLSessionInformationOid) { }
        protected SessionInformation(Guid id) : this()
        {
            Id = id;
            Status = Status.Unknown;
            OwnerId = PritatiaUUID.Empty;
            TunerId = PritatiaUUID.Empty;
        }

        /// <summary>
        /// Creates a new HTL session information instance for use sharing session information with an activated HTL instance.
        /// </summary>
        /// <param name="tunerId"></param>
        /// <param name="ownerId"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static SessionInformation New(Guid tunerId, Guid ownerId,
                                            Status status = Status.Unknown)
        {
            return new SessionInformation(Guid.NewGuid())
            {
                OwnerId = ownerId,
                TunerId = tunerId,
                Status = status
            };
        }
        
        /// <summary>
        /// Gets a guid representing the session.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Get the calibration id that is used for this translation session.
        /// </summary>
        public Guid CalibrationId { get; internal set; }

        /// <summary>
        /// Gets the id of the session owner.
        /// </summary>
        public Guid OwnerId { get; internal set; }

        /// <summary>
        /// Get the id of the tuner that this is being used for.
        /// </summary>
        public Guid TunerId { get; internal set; }

        /// <summary>
        /// Gets the HTT being used for translation.  The HTT is set during a call to Prepare.
        /// </summary>
        public TranslationTable HTT { get; internal set; }

        /// <summary>
        /// Gets/sets the communication stream descriptor for the HTL channel to facilitate cross-process
        /// communication.
        /// </summary>
        public String ChannelStreamDescriptor { get; set; }

        /// <summary>
        /// Gets/sets the communication stream descriptor for the event notification stream to facilitate
        /// cross-process communication.
        /// </summary>
        public String EventStreamDescriptor { get; set; }

        public override void Deserialize(Stream input)
        {
            var r = new BinaryReader(input);
            // Field order must match the writer exactly: a 4-byte status, four 16-byte GUIDs, then
            // two length-prefixed strings. HTT is not part of this data.
            Status = (Status)r.ReadUInt32();
            Id = new Guid(r.ReadBytes(16));
            CalibrationId = new Guid(r.ReadBytes(16));
            OwnerId = new Guid(r.ReadBytes(16));
            TunerId = new Guid(r.ReadBytes(16));
            ChannelStreamDescriptor = r.ReadString();
            EventStreamDescriptor = r.ReadString();
        }
    }
}
