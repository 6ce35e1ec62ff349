using Pritatia.Efi.Sdk;
using Pritatia.Efi.Database;
using Pritatia.Efi.Database.IO;
using Pritatia.Efi.Database.Objects;

namespace Pritatia.Efi.Datalog.Charts.Channels
{
    /// <summary>
    /// Implementation of a channel source for a channel that doesn't operate with a datalog
    /// (e.g. intended for a "live" chart)
    /// </summary>
    public class ScalarBuiltInChannel : ScalarChannel
    {
        /// <summary>
        /// Factory method
        /// </summary>
        static internal ScalarBuiltInChannel Create(Products product, Sdk.Channels channel, PritatiaProductDb productDb)
        {
            // The channel definition is read with a null fourth argument, and productDb is not
            // used in this method.
            Channel dbChannel = ChannelReader.Read(channel, CoreTypes.Scalar, product, null);
            ScalarBuiltInSource src = new ScalarBuiltInSource(product);
            return new ScalarBuiltInChannel(channel, dbChannel, src);
        }

        public ScalarBuiltInChannel(Sdk.Channels channel, Channel dbChannel, ScalarBuiltInSource parent)
            : base((uint)channel, parent, dbChannel)
        {
            // Id is set from the channel enum again after the base constructor has received the
            // same value.
            Id = (uint)channel;
        }
    }
}
