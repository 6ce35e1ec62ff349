/*
 * Provides a one-dimensional table whose cells GetValues reads as one list: down column 0 for
 * Vertical1D, otherwise along row 0. After edits, the Interpolate override checks each modified
 * cell against its neighbours. Where the sequence would stop increasing, DoInterpolate re-spreads
 * the values around the cell by linear interpolation between bounds it finds or forces to LimitMin
 * and LimitMax.
 */
using Pritatia.Efi.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pritatia.Efi.Primitives.Tables;

public class Pritatia1DTable : PritatiaTable
{
    public Pritatia1DTable(int r, int c, Sdk.Parameters param) : base(r, c, param)
    {
    }

    public Pritatia1DTable(int r, int c, Sdk.Parameters param, float limitMin, float limitMax) : base(r, c, param, limitMin, limitMax)
    {
    }

    public void Interpolate(int from, int to)
    {
        var values = GetValues();

        LinearInterpolation(values, from, to);
    }

    /// <summary>
    /// Indices are found before any change is made. The first cell triggers when its successor is
    /// lower, the last when its predecessor is higher, and a middle cell when either neighbour is
    /// not strictly on the correct side. For example, in 1,2,5,4, editing the 5 triggers because 4
    /// ≤ 5.
    /// </summary>
    protected override void Interpolate(IEnumerable<FloatTableValue> modifiedCells)
    {
        if (modifiedCells.Count() == 0)
        {
            return;
        }

        var tableValues = GetValues();

        List<int> modifiedCellIndices = new List<int>();
        foreach (FloatTableValue mc in modifiedCells)
        {
            modifiedCellIndices.Add(tableValues.IndexOf(mc));
        }

        foreach (var index in modifiedCellIndices)
        {
            var modifiedCell = tableValues[index];
            
            if (index == 0)
            {
                if (tableValues[index + 1].Value < modifiedCell.Value)
                {
                    DoInterpolate(tableValues, modifiedCell);
                }
            }
            else if (index == tableValues.Count - 1)
            {
                if (tableValues[index - 1].Value > modifiedCell.Value)
                {
                    DoInterpolate(tableValues, modifiedCell);
                }
            }
            else
            {
                // middle index
                if (tableValues[index - 1].Value >= modifiedCell.Value || tableValues[index + 1].Value <= modifiedCell.Value)
                {
                    DoInterpolate(tableValues, modifiedCell);
                }
            }
        }
    }

    /// <summary>
    /// Clamps the value into the limits, then walks backward to the first lower value and forward
    /// to the first higher value. Both spans are then re-interpolated. For example, in [1,3,2,4]
    /// with index 1 modified, the bounds are 0 and 3, so index 2 is re-spread between 3 and 4.
    /// </summary>
    protected void DoInterpolate(List<FloatTableValue> tableValues, FloatTableValue modifiedCell)
    {
        float origValueClamped = Math.Clamp(modifiedCell.Value, LimitMin, LimitMax);
        float newValueClamped = Math.Clamp(modifiedCell.Value, LimitMin, LimitMax);
        modifiedCell.Value = origValueClamped;

        int modIndex = tableValues.IndexOf(modifiedCell);

        int ascendIndex = tableValues.IndexOf(modifiedCell);
        int descendIndex = tableValues.IndexOf(modifiedCell);

        do
        {
            --descendIndex;
        }
        while (descendIndex >= 0 && tableValues[descendIndex].Value >= origValueClamped);

        // Walking past the start clamps the bound to index 0; the check below then forces that
        // cell to LimitMin when it is not the modified cell.
        if (descendIndex < 0)
        {
            descendIndex = 0;
        }

        // clamping assignment if the first occurance is not less than the value and is not the previous value
        if (tableValues[descendIndex].Value >= origValueClamped && descendIndex != modIndex)
        {
            tableValues[descendIndex].Value = LimitMin;
        }

        do
        {
            ++ascendIndex;
        }
        while (ascendIndex < tableValues.Count && tableValues[ascendIndex].Value <= newValueClamped);

        if (ascendIndex >= tableValues.Count)
        {
            ascendIndex = tableValues.Count - 1;
        }

        // clamping assignment if the first occurance is less than the value and is not the previous value
        if (tableValues[ascendIndex].Value <= newValueClamped && ascendIndex != modIndex)
        {
            tableValues[ascendIndex].Value = LimitMax;
        }

        LinearInterpolation(tableValues, descendIndex, modIndex);
        LinearInterpolation(tableValues, modIndex, ascendIndex);

    }

    public List<FloatTableValue> GetValues()
    {
        List<FloatTableValue> tableValues;
        // A vertical table is read from row 0, the lowest breakpoint, as it is loaded and looked up.
        if (Orientation == PritatiaTableOrientation.Vertical1D)
        {
            tableValues = new List<FloatTableValue>();
            for (int i = 0; i < Rows.Count; ++i)
            {
                if (Rows[i].ItemArray[0] is FloatTableValue element)
                {
                    tableValues.Add(element);
                }
            }
        }
        else
        {
            // Every item of row 0 is cast directly, so any non-FloatTableValue item throws here,
            // whereas the vertical branch skips such items.
            tableValues = new List<FloatTableValue>(Rows[0].ItemArray.Select(o => (FloatTableValue)o));
        }
        return tableValues;
    }
}
