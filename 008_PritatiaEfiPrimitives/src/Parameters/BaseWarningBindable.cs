/*
 * Wraps a parameter that cannot be edited normally as a bindable placeholder: it carries an id,
 * label, tooltip and value class, reports no data errors, keeps its control disabled and treats
 * undo and refresh as no-ops. UnClassifiedParameter and UnMappedParameter build on it.
 */
using Pritatia.Efi.Calibration;
using Pritatia.Efi.Database;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Db;
using Pritatia.Efi.HTL;
using System.ComponentModel;
using System.Windows.Input;
#nullable disable
namespace Pritatia.Efi.Primitives.Parameters;

public class BaseWarningBindable : Parameter, IPritatiaBindableParameter, INotifyPropertyChanged, IDataErrorInfo, IEquatable<IPritatiaBindableParameter>
{
    /// <summary>
    /// Value class reported by Class; only the TranslationRecord constructor sets it, so instances
    /// from the other constructors report the enum's default.
    /// </summary>
    private PritatiaDbValueTypes _c;

    /// <summary>
    /// Use hydrated parameter type
    /// </summary>
    /// <param name="p">The <see cref="T:Pritatia.Efi.Database.Objects.Parameter" /> extension</param>
    public BaseWarningBindable(Parameter p)
        : base(p)
    {
    }

    public BaseWarningBindable(TranslationRecord translationRecord)
    {
        base.Id = translationRecord.Parameter;
        // Drops the first six characters of the parameter id's text to form the label;
        // string.Remove throws if the text is shorter than that.
        base.Label = translationRecord.Parameter.ToString().Remove(0, 6);
        base.Tooltip = translationRecord.ToString();
        _c = DbTypeConverter.PritatiaDbClass(translationRecord.Type);
    }

    public BaseWarningBindable(Sdk.Parameters p)
    {
        base.Id = p;
    }

    public override PritatiaDbValueTypes Class => _c;

    /// <summary>
    /// Returns null for every column, so data-error bindings never show an error.
    /// </summary>
    public string this[string columnName] => null;

    public CalibrationInstance CalInstance { get; set; }

    public string ViewKey { get; set; }

    public string Error => null;

    public bool SetAnimation { get; set; }

    public bool IsCompareDiff { get; }

    public ComparisonViewMode CompareViewMode { get; set; }

    public ComparisonType CompareType { get; set; }

    public bool IsCtrlEnabled
    {
        get
        {
            // The getter returns false and the setter discards its input, so bound controls stay
            // disabled.
            return false;
        }
        set
        {
        }
    }

    public event ValueChangedHandler ValueChanged;

    public void Undo(BaseParameterChangedArguments args)
    {
    }

    public void Refresh(RefreshParameterPayload refreshInfo)
    {
    }

    public ICommand AssignFromCompareCommand { get; }

    Sdk.Parameters IPritatiaBindableParameter.Id => base.Id;
}
