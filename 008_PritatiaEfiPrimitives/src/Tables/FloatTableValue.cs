/*
 * Provides a float cell positioned by row and column, optionally bound to a table and to a
 * previous value. CompareTo orders cells by Value alone using the default float comparer, ignoring
 * position.
 */
using System.Collections;
using System.Collections.Generic;

namespace Pritatia.Efi.Primitives.Tables;

public class FloatTableValue : TableValue<float>
{
    public FloatTableValue()
    {
    }

    public FloatTableValue(int r, int c, float val = 0f)
        : base(r, c, val)
    {
    }

    public FloatTableValue(PritatiaTable table, int r, int c, float value) : base(table, r, c, value)
    {
    }

    public FloatTableValue(PritatiaTable table, int r, int c, float value, float previousValue) : base(table, r, c, value, previousValue)
    {
    }

    public override int CompareTo(TableValue<float> other)
    {
        return Comparer<float>.Default.Compare(Value, other.Value);
    }
}
