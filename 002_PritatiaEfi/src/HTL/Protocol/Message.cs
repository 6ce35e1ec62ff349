using System;
using System.Collections.Generic;
using System.IO;
using Pritatia.Efi.IO;
using Pritatia.Efi.Objects;

namespace Pritatia.Efi.HTL.Protocol 
{
    /// <summary>
    /// Defines the basic message passed to and from the ProtocolHandler and servers.
    /// </summary>
    public class Message : PritatiaSystemObject
    {
        private Queue<PritatiaSystemObject> _payloadObjects;

        /// <summary>
        /// Base transmission attributes
        /// </summary>
        public ProtocolFlags ProtocolFlags { get; internal set; }

        /// <summary>
        /// High-level category: HTL, Session 
        /// </summary>
        public MessageCategories Category { get; internal set; }

        /// <summary>
        /// Contextual based on category.
        /// </summary>
        public Int16 MessageType { get; internal set; }

        /// <summary>
        /// Higher-order information about the message: Is it a response, or requires sending a response
        /// </summary>
        public MessageFlags Flags { get; internal set; }

        /// <summary>
        /// Identifier to target a resource. 
        /// Empty GUID means its in response to a non-specific resource
        /// </summary>
        public Guid ResourceId { get; internal set; }

        /// <summary>
        /// The time this HTL message, or response was sent
        /// </summary>
        public DateTime TimeStamp { get; internal set; }

        /// <summary>
        /// Command identifer used for pairing commands with responses
        /// </summary>
        public UInt32 CmdId { get; internal set; }

        /// <summary>
        /// Contextal meanings: possible status code or input parameter
        /// </summary>
        public UInt32 Data { get; internal set; }


        internal Message() : base(SystemObjectId.HTLProtocolOid)
        {
            _payloadObjects = null;
        }

        /// <summary>
        /// Returns payloads in the order they were pushed, and null when none are left.
        /// </summary>
        public PritatiaSystemObject PopPayload()
        {
            if (_payloadObjects != null && _payloadObjects.Count > 0)
            {
                return _payloadObjects.Dequeue();
            }

            return null;
        }

        /// <summary>
        /// The response keeps CmdId and ResourceId so the sender can pair it with its command, and
        /// adds the Response flag.
        /// </summary>
        public Message CreateResponse(uint statusCode)
        {

            // TimeStamp is not copied; Writer stamps it when the response is sent.
            return new Message()
            {
                ProtocolFlags = ProtocolFlags,
                Category = Category,
                MessageType = MessageType,
                Flags = Flags | MessageFlags.Response,
                ResourceId = ResourceId,
                CmdId = CmdId,
                Data = statusCode
            };
        }

        public void PushPayload(PritatiaSystemObject obj)
        {
            if (_payloadObjects == null)
            {
                _payloadObjects = new Queue<PritatiaSystemObject>();
            }
            _payloadObjects.Enqueue(obj);
        }

        #region PritatiaSystemObject Implementation

        /// <summary>
        /// Fixed 40-byte header, written little-endian by BinaryWriter, followed by the payload
        /// objects. The field order must match Deserialize.
        /// </summary>
        public override void Serialize(Stream output)
        {
            var sw = new System.IO.BinaryWriter(output);

            sw.Write((byte)ProtocolFlags);
            sw.Write((byte)Category);
            sw.Write(MessageType);
            // Four bytes, matching MessageFlagsOffset and the ReadUInt32 in Deserialize.
            sw.Write((uint)Flags);
            sw.Write(TimeStamp.ToBinary());
            // Guid bytes are written in .NET's mixed-endian layout and read back with the
            // Guid(byte[]) constructor.
            sw.Write(ResourceId.ToByteArray());
            sw.Write(CmdId);
            sw.Write(Data);

            if (_payloadObjects != null)
            {
                var how = new PritatiaObjectWriter(output, PlatformTarget.Host);
                foreach (var payload in _payloadObjects)
                {
                   how.Write(payload);
                }
            }
        }

        public override void Deserialize(Stream input)
        {
            var l = input.Length;

            System.IO.BinaryReader sr = new System.IO.BinaryReader(input);
            
            ProtocolFlags = (ProtocolFlags)sr.ReadByte();
            Category = (MessageCategories)sr.ReadByte();
            MessageType = sr.ReadInt16();
            Flags = (MessageFlags)sr.ReadUInt32();
            // FromBinary keeps the sender's kind, and the kind is then forced to UTC because
            // Writer stamps UtcNow.
            TimeStamp = DateTime.SpecifyKind(DateTime.FromBinary(sr.ReadInt64()), DateTimeKind.Utc);
            ResourceId = new Guid(sr.ReadBytes(16));
            CmdId = sr.ReadUInt32();
            Data = sr.ReadUInt32();

            PritatiaObjectReader s = new PritatiaObjectReader(input, PlatformTarget.Host);
            PritatiaSystemObject obj = s.ReadNext();


            // Payloads are read until the reader returns an object of type Invalid, so one must
            // always follow.
            while (obj.Type != SystemObjectId.Invalid)
            {
                System.Console.WriteLine("Payload Obj:" + obj);
                PushPayload(obj);
                obj = s.ReadNext();
            }
        }

        public ResponseCodes ResponseCode
        {
            get { return (ResponseCodes)Data; }
        }

        public Boolean IsResponse
        {
            get { return Flags.HasFlag(MessageFlags.Response); }
        }

        /// <summary>
        /// True only for a message flagged as a response whose Data holds Success.
        /// </summary>
        public Boolean IsSuccessfulResponse
        {
            get { return IsResponse && (ResponseCode == ResponseCodes.Success); }
        }

      

        #endregion
    }
}
