/*
 * Models change notifications for parameters. The abstract base keeps the translation record and
 * view key, and gives each instance its own empty RelatedChanges list that callers can fill with
 * linked changes. ParameterChangedArguments adds the new and old values. ArrayCellChangedArguments
 * adds a cell's row and column, plus a table name and axis values that are set after construction.
 * Hash codes start from the record's hash, and the derived class mixes the value pair into it.
 */
using System.Collections.Generic;

namespace Pritatia.Efi
{
    public abstract class BaseParameterChangedArguments
    {
        public HTL.TranslationRecord Record { get; }
        public string ViewKey{ get; }
        
        public BaseParameterChangedArguments( HTL.TranslationRecord record, string viewKey )
        {
            Record = record;
            ViewKey = viewKey;

            RelatedChanges = new List<BaseParameterChangedArguments>();
        }

        public override string ToString()
        {
            return $"ChgArgs:{Record?.Parameter}";
        }

        /// <summary>
        /// Record must be non-null here, unlike in ToString, which guards it with ?.
        /// </summary>
        public override int GetHashCode()
        {
            return Record.GetHashCode();
        }

        public List<BaseParameterChangedArguments> RelatedChanges { get; }
    }

    public class ParameterChangedArguments : BaseParameterChangedArguments
    {
        public ParameterChangedArguments( HTL.TranslationRecord record, object newValue, object oldValue,  string viewKey )
        : base( record, viewKey)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public object NewValue { get; }
        public object OldValue { get; }

        public override int GetHashCode()
        {
            // A null new value hashes as 1 and a null old value as 0, so null to null gives
            // Record's hash ^ 1. Because XOR is symmetric, a change from A to B hashes the same as
            // one from B to A.
            int n = NewValue?.GetHashCode() ?? 1;
            int o = OldValue?.GetHashCode() ?? 0;

            return base.GetHashCode() ^ n ^ o;
        }
    }

    public class ArrayCellChangedArguments : ParameterChangedArguments
    {
        public ArrayCellChangedArguments( HTL.TranslationRecord record, object newValue, object oldValue, string viewKey, int row, int col )
            : base( record, newValue, oldValue,  viewKey)
        {
            Row = row;
            Column = col;
        }

        public int Row { get; }
        public int Column { get; }
        public string ParentTableFullName { get; set; }
        public object XAxisValue { get; set; }
        public object YAxisValue { get; set; }
        public override string ToString()
        {
            return $"Cell{base.ToString()}[{Row}][{Column}]";
        }
    }
}
