/*
 * Holds a computed float that is pushed in through Value instead of being read from calibration
 * memory, so it can sit beside bindable parameters in comparison views. Refresh pulls a comparison
 * value from CalculateCompareValue. Changes to Value, CompareValue or CompareType raise
 * notifications for the derived IsCompareDiff, DeltaValue and PercentValue so bound views
 * recompute them. Errors set through SetDataError surface through IDataErrorInfo.
 */
using Pritatia.Efi.Calibration;
using Prism.Mvvm;
using System.ComponentModel;
using System.Windows.Input;
#nullable disable
namespace Pritatia.Efi.Primitives.Parameters;

/// <summary>
/// Calculated, non-bound decorator around a <see cref="P:Pritatia.Efi.Primitives.Parameters.BindableCalculatedParameter.Value" /> to allow for comparison
/// </summary>
public class BindableCalculatedParameter : BindableBase, IPritatiaBindableParameter, INotifyPropertyChanged, IDataErrorInfo, IEquatable<IPritatiaBindableParameter>
{
    internal CalibrationInstance _calibrationInstance;

    /// <summary>
    /// Set once InitialValue is first assigned; after that, changes to Value no longer overwrite
    /// InitialValue.
    /// </summary>
    private bool _valueInitialized;

    private float _initialValue;

    private float _value;

    private float _compareValue;

    private bool _setAnimation;

    private ComparisonViewMode _compareViewMode;

    private ComparisonType _compareType;

    private string _error;

    private bool _isCtrlEnabled = true;

    public CalibrationInstance CalInstance { get => _calibrationInstance; set => _calibrationInstance = value; }

    public string ViewKey { get; set; }

    /// <summary>
    /// Returns the enum's default for every instance.
    /// </summary>
    public Sdk.Parameters Id => default;

    public Func<float> CalculateCompareValue { get; set; }

    public string Label { get; set; }

    public string Precision { get; set; }

    public string DisplayUnit { get; set; }

    public string Tooltip { get; set; }

    public float InitialValue
    {
        get
        {
            return _initialValue;
        }
        protected set
        {
            _valueInitialized = true;
            SetProperty(ref _initialValue, value, "InitialValue");
        }
    }

    public float Value
    {
        get
        {
            return _value;
        }
        set
        {
            if (SetProperty(ref _value, value, "Value"))
            {
                // Only the first effective change captures InitialValue: starting at 0, setting 5
                // records an initial value of 5, and a later 7 leaves it at 5. Assigning 0 first
                // is no change, so nothing is captured.
                if (!_valueInitialized)
                {
                    InitialValue = value;
                }

                RaisePropertyChanged("IsCompareDiff");
                RaisePropertyChanged("DeltaValue");
                RaisePropertyChanged("PercentValue");
            }
        }
    }

    public float CompareValue
    {
        get
        {
            return _compareValue;
        }
        set
        {
            // Unlike the Value setter, this raises notifications for the derived properties even
            // when the compare value did not change.
            SetProperty(ref _compareValue, value, "CompareValue");
            RaisePropertyChanged("IsCompareDiff");
            RaisePropertyChanged("DeltaValue");
            RaisePropertyChanged("PercentValue");
        }
    }

    public float DeltaValue => _value - _compareValue;

    /// <summary>
    /// Relative difference against the compare value: Value 110 and CompareValue 100 give 10. A
    /// zero CompareValue gives infinity or NaN under float division, not an exception.
    /// </summary>
    public float PercentValue => (_value - _compareValue) / _compareValue * 100f;

    public bool SetAnimation
    {
        get
        {
            return _setAnimation;
        }
        set
        {
            SetProperty(ref _setAnimation, value, "SetAnimation");
            // Pulses the flag: setting true notifies true, then it is reset to false and notifies
            // again. The stored value ends false, so a repeated assignment still triggers.
            SetProperty(ref _setAnimation, false, "SetAnimation");
        }
    }

    public bool IsCompareDiff => CompareEnabled && Value != CompareValue;

    public bool IsCtrlEnabled
    {
        get
        {
            return _isCtrlEnabled;
        }
        set
        {
            SetProperty(ref _isCtrlEnabled, value, "IsCtrlEnabled");
        }
    }

    public ComparisonViewMode CompareViewMode
    {
        get
        {
            return _compareViewMode;
        }
        set
        {
            // Any comparison view mode other than the zero value disables the control; the enable
            // state is updated before the mode itself is stored.
            if (value != 0)
            {
                IsCtrlEnabled = false;
            }
            else
            {
                IsCtrlEnabled = true;
            }

            SetProperty(ref _compareViewMode, value, "CompareViewMode");
        }
    }

    public ComparisonType CompareType
    {
        get
        {
            return _compareType;
        }
        set
        {
            if (SetProperty(ref _compareType, value, "CompareType"))
            {
                RaisePropertyChanged("IsCompareDiff");
                // CompareViewMode is re-notified even though its value is unchanged, so bound
                // views re-read it when comparing is switched.
                RaisePropertyChanged("CompareViewMode");
            }
        }
    }

    public bool CompareEnabled => CompareType != 0;

    public string Error
    {
        get
        {
            return _error;
        }
        protected set
        {
            SetProperty(ref _error, value, "Error");
        }
    }

    protected void ClearError()
    {
        Error = null;
    }

    /// <summary>
    /// A null exception and an exception with a null message both set the text Unknown Error.
    /// </summary>
    protected void SetDataError(Exception e = null)
    {
        string text2;
        if (e != null)
        {
            string messageText = e.Message;
            text2 = messageText;
        }
        else
        {
            text2 = null;
        }

        if (text2 == null)
        {
            text2 = "Unknown Error";
        }

        Error = text2;
    }

    public event ValueChangedHandler ValueChanged;

    public string this[string columnName] => _error;

    public void Undo(BaseParameterChangedArguments args)
    {
    }

    /// <summary>
    /// Recomputes CompareValue only when a calculator is assigned; the derived properties are
    /// re-notified in either case.
    /// </summary>
    public void Refresh(RefreshParameterPayload refreshInfo)
    {
        if (CalculateCompareValue != null)
        {
            CompareValue = CalculateCompareValue();
        }

        RaisePropertyChanged("IsCompareDiff");
        RaisePropertyChanged("DeltaValue");
        RaisePropertyChanged("PercentValue");
    }

    public ICommand AssignFromCompareCommand { get; }
}
