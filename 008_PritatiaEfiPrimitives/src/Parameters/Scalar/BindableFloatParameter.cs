/*
 * Binds a single float scalar in calibration memory. Reads come from element 0,0 in the
 * parameter's stored unit and are converted by the scalar service into CustomUnit, the unit shown
 * to the user; writes convert back before storing. The limits it reports span the full float
 * range, pasted and typed text is parsed as float, and the element indexers are not supported.
 */
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Sdk;
using Prism.Services.Dialogs;
using System.Windows;
using System.Windows.Controls;
#nullable disable
namespace Pritatia.Efi.Primitives.Parameters.Scalar;

public class BindableFloatParameter : BindableScalarParameter<float>
{
    public BindableFloatParameter(Pritatia.Efi.Scalars.IScalarService scalarService, ScalarParameter s, IDialogService dialogService)
        : base(scalarService, s, dialogService)
    {
    }

    public BindableFloatParameter()
    {
    }

    protected override float ConvertValue(float value, ScalarUnits fromUnit, ScalarUnits toUnit)
    {
        return _scalarService.Convert(value, fromUnit, toUnit);
    }

    /// <summary>
    /// Converts the stored reading from the base Unit into CustomUnit.
    /// </summary>
    protected override float GetTypedValue()
    {
        return ConvertValue(GetECUValue(), base.Unit, CustomUnit);
    }

    public override float GetECUValue()
    {
        return _calibrationInstance.Parameters.ReadPritatiaFloat(base.DbId, 0, 0);
    }

    protected override void SetTypedValue(float newVal, object oldValue, string viewKey)
    {
        // Both the new and the old value arrive in CustomUnit and are converted back to the base
        // Unit, so storage holds base-unit values. oldValue must be a boxed float or the cast
        // throws.
        _calibrationInstance.Parameters.Write(base.DbId, ConvertValue(newVal, CustomUnit, base.Unit), ConvertValue((float)oldValue, CustomUnit, base.Unit), viewKey, 0, 0);
    }

    protected override float GetMinimum()
    {
        return float.MinValue;
    }

    protected override float GetMaximum()
    {
        return float.MaxValue;
    }

    protected override float GetDeltaValue(float value, float deltaValue)
    {
        return value - deltaValue;
    }

    protected override float GetPercentValue(float value, float percentValue)
    {
        // A value of 110 against 100 gives 10; a zero second argument follows float division.
        return (value - percentValue) / percentValue * 100f;
    }

    public override bool GetClipboardValue(out float pasteval)
    {
        try
        {
            string cliptext = Clipboard.GetText(TextDataFormat.Text);
            pasteval = (float)Convert.ChangeType(cliptext, typeof(float));
        }
        catch (Exception)
        {
            // Any failure reading or converting the clipboard text returns false with a zero
            // value.
            pasteval = 0f;
            return false;
        }

        return true;
    }

    protected override float OffsetValue(float value, string offsetType, float offsetValue)
    {
        return _scalarService.Offset(value, offsetType, offsetValue);
    }

    protected override void DoUndo(float previousValue)
    {
        // The previous value is held in the base Unit, so it is converted to CustomUnit before it
        // goes through the Value setter.
        Value = ConvertValue(previousValue, base.Unit, CustomUnit);
    }

    protected override void SetValueFromText(string text)
    {
        // Text that does not parse is ignored without setting an error.
        if (float.TryParse(text, out var newVal))
        {
            Value = newVal;
        }
    }

    protected override float ValidateValue(float newVal)
    {
        return Math.Clamp(newVal, Minimum, Maximum);
    }

    protected override void OnPrecisionChanged(string oldFormat, string newFormat)
    {
    }

    public override float this[int index]
    {
        get
        {
            throw new NotSupportedException();
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    public override float this[int row, int col]
    {
        get
        {
            throw new NotSupportedException();
        }
        set
        {
            throw new NotSupportedException();
        }
    }
}
