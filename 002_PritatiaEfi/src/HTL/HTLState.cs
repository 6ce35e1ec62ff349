/*
 * Byte-sized state; Connected aliases Running and Disconnected aliases NotReady.
 */
namespace Pritatia.Efi.HTL;

public enum HTLState : byte
{
  Invalid,
  NotReady,
  Running,
  Error,
  Connected = Running,
  Disconnected = NotReady,
}
