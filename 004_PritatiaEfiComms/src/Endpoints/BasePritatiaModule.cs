/*
 * Compares an ArraySegment byte by byte against an array, and declares an empty module base class.
 */
using Pritatia.Efi.IO;
using Pritatia.Efi.Logging;
using System;
using System.Linq;

namespace Pritatia.Efi.Comms.Endpoints
{
    public static class ArraySegmentExtensions
    {
        public static bool IsEqual(this ArraySegment<Byte> segment, Byte[] compareTo)
        {

            bool success = true;
            // The comparison runs in the increment clause and stops at the first mismatch. An
            // empty segment returns true, compareTo must hold at least segment.Count bytes, and
            // any extra bytes are ignored.
            for (int i=0;(i<segment.Count) && success; success = segment.Array[segment.Offset + i] == compareTo[i], i++)
            {

            }


            return success; 
        }
    }

     class BasePritatiaModule 
    {



        public BasePritatiaModule() 
        {
        }



    }
}
