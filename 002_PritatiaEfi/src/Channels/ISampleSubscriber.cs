/*
 * Subscriber whose current sample is a float, with status transition notifications.
 */
namespace Pritatia.Efi.Channels;

public interface ISampleSubscriber : ISubscriber
{
  float CurrentSample { get; set; }

  event StatusTransitionHandler OnStatusTransition;
}
