/*
 * Status codes carried in a response: Invalid is 0 and Success is 1.
 */
namespace Pritatia.Efi.HTL.Protocol 
{
    public enum ResponseCodes : uint
    {
        Invalid,

        Success
    }
}
