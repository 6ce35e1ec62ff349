/*
 * Decodes one raw sample per Write call from a provider's byte buffer into a float and appends it
 * to a scalar channel's Samples. For native-platform providers, the sample's bytes are reversed in
 * place before decoding, so the caller's buffer is changed. For Rate32Bit samples, the float is
 * read at a 4-byte offset whose position depends on whether the bytes were reversed.
 */
using System;
using Pritatia.Efi.Datalog.Charts.Channels;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog.Charts.Channels.IO {
    public class DirectToChannelConsumer : IRawChannelConsumer {

        public Channel<float> Channel { get; }

        public IRawChannelProvider Provider { get; }

        public IChannelTimeSourceConsumer TimeSource {
            get; set;
        }

        public DirectToChannelConsumer(ScalarChannel ch, IRawChannelProvider provider) {
            this.Channel = ch;
            this.Provider = provider;
        }

        /// <summary>
        /// length is taken as exactly one sample. For Rate32Bit, the float is read at offset+4, or
        /// at offset+0 after the native reversal has moved those bytes to the front.
        /// </summary>
        public void Write(byte[] buffer, int offset, int length) {

            float sampleVal = 0;
            switch (Provider.CoreType) {
                case CoreTypes.Rate32Bit:
                    //little endin regardless of what we think!
                    int reverseOffset = 4;
                    int forwardOffset = 0;
                    if (Provider.PlatformSource == PlatformTarget.Native) {
                        Array.Reverse(buffer, offset, length);
                        reverseOffset = 0;
                        forwardOffset = 4;
                    }

                    var tempUint = BitConverter.ToUInt32(buffer, offset + reverseOffset);
                    sampleVal = Convert.ToSingle(PritatiaBitConverter.ToCTS(buffer, CoreTypes.IEEEFloat32Bit, offset + forwardOffset));
                    break;
                default:
                    if (Provider.PlatformSource == PlatformTarget.Native) {
                        Array.Reverse(buffer, offset, length);
                    }
                sampleVal = Convert.ToSingle(PritatiaBitConverter.ToCTS(buffer, Provider.CoreType, offset));
                break;
            }
            Channel.Samples.Add(sampleVal);
        }
    }
}
