/*
 * Base for subscribers, which expose the core type of their samples.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Channels;

public interface ISubscriber
{
  CoreTypes SampleType { get; }
}
