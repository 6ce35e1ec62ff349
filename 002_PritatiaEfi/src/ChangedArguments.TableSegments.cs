/*
 * Describes a change to a block of table cells. A TableSegment holds a start row and column with
 * the old and new cell values, and TableChangedArguments adds a set of segments to the record and
 * view key kept by its base.
 */
using System;
using System.Collections.Generic;

namespace Pritatia.Efi
{
    public class TableSegment<TCellType>
    {
        public int Row;
        public int Column;
        public IEnumerable<TCellType> PreviousValues;
        public IEnumerable<TCellType> CurrentValues;

        public override string ToString()
        {
            return $"TableSegment{base.ToString()} [{nameof( TCellType )}] Start:[{Row},{Column}]";
        }
    }

    public class GenericTableSegment : TableSegment<object>
    {
    }

    public class TableChangedArguments<TCellType> : BaseParameterChangedArguments
    {
        /// <summary>
        /// The constructor does not set ParentTable, so it stays null until a caller assigns it.
        /// </summary>
        public Sdk.Parameters ParentTable { get; set; }

        public TableChangedArguments( HTL.TranslationRecord record, IEnumerable<TableSegment<TCellType>> segments, String viewKey )
        : base( record,  viewKey )
        {
            Segments = segments;
        }

        public IEnumerable<TableSegment<TCellType>> Segments { get; }
    }
}
