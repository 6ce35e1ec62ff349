/*
 * BinaryReader subclass that adds no members and has only a private constructor.
 */
using System.IO;

namespace Pritatia.Efi.HTL.Protocol 
{
    public class HTLChannelReader : BinaryReader
    {
        private HTLChannelReader(Stream input) : base(input)
        {
        }
        
    }
}
