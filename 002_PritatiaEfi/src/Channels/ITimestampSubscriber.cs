/*
 * Subscriber whose current sample is a long instead of a float.
 */
namespace Pritatia.Efi.Channels;

public interface ITimestampSubscriber : ISubscriber
{
  long CurrentSample { get; set; }
}
