/*
 * Binds a scalar whose value is handled as an untyped object. Reads and writes go straight to
 * element 0,0 of the calibration parameters, with no unit conversion, validation, offset or delta
 * arithmetic. The range is fixed at 0 to 1 as boxed ints, and undo, text entry and precision
 * changes throw NotSupportedException.
 */
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Scalars;
using Prism.Services.Dialogs;
#nullable disable
namespace Pritatia.Efi.Primitives.Parameters.Scalar;

public class BindablePolyParameter : BindableScalarParameter<object>
{
    public BindablePolyParameter(IScalarService scalarService, ScalarParameter scalar, IDialogService dialogService)
        : base(scalarService, scalar, dialogService)
    {
    }

    public BindablePolyParameter()
    {
    }

    public override object this[int row, int col]
    {
        get
        {
            // Element reads yield null and element writes throw, as in the one-index indexer
            // below.
            return null;
        }
        set
        {
            throw new NotSupportedException("this[r,c]");
        }
    }

    public override object this[int index]
    {
        get
        {
            return null;
        }

        set
        {
            throw new NotSupportedException("this[index]");
        }
    }

    protected override object ConvertValue(object value, Pritatia.Efi.Sdk.ScalarUnits fromUnit, Pritatia.Efi.Sdk.ScalarUnits toUnit)
    {
        return value;
    }

    protected override object GetMinimum()
    {
        return 0;
    }

    protected override object GetMaximum()
    {
        return 1;
    }

    protected override object GetTypedValue()
    {
        return _calibrationInstance.Parameters.Read(base.DbId, 0, 0);
    }

    public override object GetECUValue()
    {
        return _calibrationInstance.Parameters.Read(base.DbId, 0, 0);
    }

    protected override object ValidateValue(object newVal)
    {
        return newVal;
    }

    protected override void SetTypedValue(object newVal, object oldValue, string viewKey)
    {
        // The viewKey argument is not passed on to Write.
        _calibrationInstance.Parameters.Write(base.DbId, newVal, oldValue, 0, 0);
    }

    protected override object GetDeltaValue(object value, object deltaValue)
    {
        return value;
    }

    protected override object GetPercentValue(object value, object percentValue)
    {
        return value;
    }

    public override bool GetClipboardValue(out object pasteval)
    {
        // Returns the current Value without reading the clipboard and always reports success.
        pasteval = Value;
        return true;
    }

    protected override object OffsetValue(object value, string offsetType, float offsetValue)
    {
        return value;
    }

    protected override void DoUndo(object previousValue)
    {
        throw new NotSupportedException();
    }

    protected override void SetValueFromText(string text)
    {
        throw new NotSupportedException();
    }

    protected override void OnPrecisionChanged(string oldFormat, string newFormat)
    {
        // The Precision setter calls this after it has stored the new format and sent it to
        // SetScalarFormat, so any effective precision change on this type ends in this exception.
        throw new NotSupportedException();
    }
}
