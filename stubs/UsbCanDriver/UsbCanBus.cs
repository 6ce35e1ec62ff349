// Stand-in for the CAN bus behind the USB-CAN adapter: an in-memory bus. Frames the driver writes
// are handed to FrameWritten, so a test or run can play the other nodes; frames put in with Queue
// are what the driver reads back, in order.
using System;
using System.Collections.Generic;

namespace Pritatia.Efi.UsbCan
{
    public static class UsbCanBus
    {
        public class Frame
        {
            public uint Id;
            public bool Extended;
            public bool RemoteRequest;
            public byte[] Data;
        }

        private static readonly object _lock = new();
        private static readonly Queue<Frame> _rx = new();

        /// <summary>Raised on the writer's thread for every frame the driver sends.</summary>
        public static event Action<Frame> FrameWritten;

        public static void Queue(uint id, byte[] data, bool extended = true)
        {
            lock (_lock)
            {
                _rx.Enqueue(new Frame { Id = id, Extended = extended, Data = (byte[])data.Clone() });
            }
        }

        internal static bool TryTake(out Frame frame)
        {
            lock (_lock)
            {
                return _rx.TryDequeue(out frame);
            }
        }

        internal static void Send(Frame frame) => FrameWritten?.Invoke(frame);
    }
}
