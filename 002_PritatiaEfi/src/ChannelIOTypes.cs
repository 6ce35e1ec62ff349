/*
 * Channel direction: 0 for input and 1 for output.
 */
namespace Pritatia.Efi;

public enum ChannelIOTypes : int
{
    Input = 0,
    Output = 1
}
