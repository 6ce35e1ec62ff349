using Pritatia.Efi.Calibration;
using System.ComponentModel;
using System.Windows.Input;

namespace Pritatia.Efi.Primitives;

/// <summary>
/// A parameter of a calibration bound to a view: value changes, undo, refresh and comparison.
/// </summary>
public interface IPritatiaBindableParameter : INotifyPropertyChanged, IDataErrorInfo, IEquatable<IPritatiaBindableParameter>
{
    Sdk.Parameters Id { get; }

    CalibrationInstance CalInstance { get; set; }

    string ViewKey { get; set; }

    bool SetAnimation { get; set; }

    bool IsCompareDiff { get; }

    ComparisonViewMode CompareViewMode { get; set; }

    ComparisonType CompareType { get; set; }

    bool IsCtrlEnabled { get; set; }

    ICommand AssignFromCompareCommand { get; }

    event ValueChangedHandler ValueChanged;

    void Undo(BaseParameterChangedArguments args);

    void Refresh(RefreshParameterPayload refreshInfo);

    bool IEquatable<IPritatiaBindableParameter>.Equals(IPritatiaBindableParameter other) => Equals((object)other);
}

/// <summary>
/// Raised by a bindable parameter after its value was written to the calibration.
/// </summary>
public delegate void ValueChangedHandler(IPritatiaBindableParameter sender, object oldValue, object newValue, string viewKey);

/// <summary>
/// What a refresh of bindable parameters covers.
/// </summary>
[Flags]
public enum Topics
{
    None = 0,
    Value = 1,
    ParameterAttributes = 2,
}

/// <summary>
/// Passed to <see cref="IPritatiaBindableParameter.Refresh"/>.
/// </summary>
public class RefreshParameterPayload
{
    public RefreshParameterPayload(Topics refreshTopic)
    {
        RefreshTopic = refreshTopic;
    }

    public Topics RefreshTopic { get; }
}
