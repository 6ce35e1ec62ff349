/*
 * Turns raw ushort values from a log into MarkerTypes and RecordIds, falling back to Invalid for
 * values the enums don't accept.
 */
using System;
using static Pritatia.Efi.Datalog.RecordIds;

namespace Pritatia.Efi.Datalog
{
    public static class DatalogBitConverter
    {
        /// <summary>
        /// Any value that IsDefined rejects gives MarkerTypes.Invalid.
        /// </summary>
        public static MarkerTypes ToMarkerType(ushort mt)
        {
            MarkerTypes retVal = MarkerTypes.Invalid;
            if(Enum.TryParse(mt.ToString(), out MarkerTypes converted))
            {
                if(Enum.IsDefined(typeof(MarkerTypes), converted))
                {
                    retVal = converted;
                }
            }
            return retVal;
        }

        /// <summary>
        /// A numeric string parses for values in the enum's range, so IsDefined does the filtering.
        /// An undefined value below 32768 is still cast to RecordIds, while one of 32768 or more
        /// gives Invalid.
        /// </summary>
        public static RecordIds ToRecordId(ushort rec)
        {
            RecordIds retVal = RecordIds.Invalid;
            if(Enum.TryParse(rec.ToString(), out RecordIds id))
            {
                if(Enum.IsDefined(typeof(RecordIds), id))
                {
                    retVal = id;
                }
                else if(rec < 32768)
                {
                    retVal = (RecordIds)rec;
                }
            }
            return retVal;
        }
    }
}
