/*
 * Binds one calibration scalar of type T to a view. Subclasses supply the typed read, write,
 * limits, conversions and undo. This base wraps them in a Value property that validates input,
 * skips writes that change nothing, raises ValueChanged and property notifications, and turns
 * exceptions into data errors. A second value, CompareValue, counts only when CompareType is not
 * None. It drives the difference flag and the delta and percent values, which are announced again
 * whenever Value, CompareValue or a refresh changes them.
 */
using Pritatia.Efi.Calibration;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.Sdk;
using Prism.Commands;
using Prism.Services.Dialogs;
using System.Windows.Input;

namespace Pritatia.Efi.Primitives.Parameters.Scalar;

/// <summary>
/// Scalar of a calibration typed as <typeparamref name="T"/>: the value is read from and written to
/// the calibration through the subclass, shown in the chosen unit, and compared against a second
/// value.
/// </summary>
public abstract class BindableScalarParameter<T> : BindableBaseScalar, IPritatiaBindableParameter
{
    internal CalibrationInstance _calibrationInstance;

    private ComparisonViewMode _compareViewMode;

    private ComparisonType _compareType;

    private T _compareValue;

    private DelegateCommand _assignFrCompareCommand;

    protected BindableScalarParameter()
    {
    }

    protected BindableScalarParameter(IScalarService scalarService, ScalarParameter scalar, IDialogService dialogService)
        : base(scalarService, scalar, dialogService)
    {
    }

    protected abstract T ConvertValue(T value, ScalarUnits fromUnit, ScalarUnits toUnit);

    protected abstract T GetTypedValue();

    public abstract T GetECUValue();

    protected abstract void SetTypedValue(T newVal, object oldValue, string viewKey);

    protected abstract T GetMinimum();

    protected abstract T GetMaximum();

    protected abstract T GetDeltaValue(T value, T deltaValue);

    protected abstract T GetPercentValue(T value, T percentValue);

    public abstract bool GetClipboardValue(out T pasteval);

    protected abstract T OffsetValue(T value, string offsetType, float offsetValue);

    protected abstract void DoUndo(T previousValue);

    protected abstract T ValidateValue(T newVal);

    public abstract T this[int index] { get; set; }

    public abstract T this[int row, int col] { get; set; }

    public event ValueChangedHandler ValueChanged;

    public CalibrationInstance CalInstance
    {
        get => _calibrationInstance;
        set => _calibrationInstance = value;
    }

    public T Minimum => GetMinimum();

    public T Maximum => GetMaximum();

    /// <summary>
    /// The value in the displayed unit; a failed read or write is reported through Error.
    /// </summary>
    public T Value
    {
        get
        {
            try
            {
                T value = GetTypedValue();
                // A successful read clears any error left by an earlier failed read or write.
                ClearError();
                return value;
            }
            catch (Exception warn)
            {
                SetDataError(warn);
                // A failed read shows default(T) and exposes the exception through the data error
                // info.
                return default;
            }
        }
        set
        {
            try
            {
                T oldValue = GetTypedValue();
                T newVal = ValidateValue(value);
                // The comparison runs after ValidateValue, so an input that validates to the
                // current value neither writes nor raises ValueChanged.
                if (EqualityComparer<T>.Default.Equals(oldValue, newVal))
                {
                    return;
                }

                // The order matters: the calibration is written first, then listeners receive the
                // old and new values, then the view re-reads Value and the compare values.
                SetTypedValue(newVal, oldValue, ViewKey);
                ValueChanged?.Invoke(this, oldValue, newVal, ViewKey);
                RaisePropertyChanged("Value");
                RaiseCompareProperties();
                ClearError();
            }
            catch (Exception warn)
            {
                // Exceptions from reading, validating or writing are shown as a data error instead
                // of reaching the binding.
                SetDataError(warn);
            }
        }
    }

    public T CompareValue
    {
        get => _compareValue;
        set
        {
            // Compare properties are announced again only when the value actually changed.
            if (SetProperty(ref _compareValue, value, "CompareValue"))
            {
                RaiseCompareProperties();
            }
        }
    }

    /// <summary>
    /// Both properties read through Value, so after a failed read the subclass computes delta and
    /// percent from default(T).
    /// </summary>
    public T DeltaValue => GetDeltaValue(Value, CompareValue);

    public T PercentValue => GetPercentValue(Value, CompareValue);

    public bool CompareEnabled => _compareType != ComparisonType.None;

    /// <summary>
    /// With CompareType None this is false even when Value and CompareValue differ.
    /// </summary>
    public bool IsCompareDiff => CompareEnabled && !EqualityComparer<T>.Default.Equals(Value, CompareValue);

    public ComparisonViewMode CompareViewMode
    {
        get => _compareViewMode;
        set
        {
            // Editing is enabled only in ComparisonViewMode.None, and IsCtrlEnabled is set even
            // when the mode stays the same.
            IsCtrlEnabled = value == ComparisonViewMode.None;
            SetProperty(ref _compareViewMode, value, "CompareViewMode");
        }
    }

    public ComparisonType CompareType
    {
        get => _compareType;
        set
        {
            if (SetProperty(ref _compareType, value, "CompareType"))
            {
                // IsCompareDiff depends on CompareType through CompareEnabled, so it is announced
                // again; CompareViewMode is announced as well, although its field is unchanged.
                RaisePropertyChanged("IsCompareDiff");
                RaisePropertyChanged("CompareViewMode");
            }
        }
    }

    private void RaiseCompareProperties()
    {
        RaisePropertyChanged("IsCompareDiff");
        RaisePropertyChanged("DeltaValue");
        RaisePropertyChanged("PercentValue");
    }

    public ICommand AssignFromCompareCommand => _assignFrCompareCommand ??= new DelegateCommand(() =>
    {
        // This goes through the Value setter, so the compare value is validated, written and
        // reported like a user edit.
        Value = CompareValue;
    });

    /// <summary>
    /// Restores the old value of a recorded change; it is held in the calibration's unit.
    /// </summary>
    public void Undo(BaseParameterChangedArguments args)
    {
        // Only ParameterChangedArguments whose OldValue is already a T can be undone; any other
        // arguments throw ArgumentException.
        if (args is ParameterChangedArguments pca && pca.OldValue is T old)
        {
            DoUndo(old);
        }
        else
        {
            throw new ArgumentException("Can not determine undo value");
        }
    }

    public void Refresh(RefreshParameterPayload refreshInfo)
    {
        // Attributes are reloaded only under the ParameterAttributes flag, but Value and the
        // compare properties are announced for every topic, None included.
        if (refreshInfo.RefreshTopic.HasFlag(Topics.ParameterAttributes))
        {
            RefreshProperties();
        }

        RaisePropertyChanged("Value");
        RaiseCompareProperties();
    }

    /// <summary>
    /// Explicit implementation that exposes the base class Id through the interface.
    /// </summary>
    Sdk.Parameters IPritatiaBindableParameter.Id => base.Id;
}
