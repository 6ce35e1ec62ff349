using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.Sdk;
using Prism.Commands;
using Prism.Ioc;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
#nullable disable
namespace Pritatia.Efi.Primitives.Parameters.Scalar;

/// <summary>
/// Scalar view-model base adding display precision, selectable units, drag-edit state and
/// validation errors on top of ScalarParameter.
/// </summary>
public abstract class BindableBaseScalar : ScalarParameter
{
    protected IScalarService _scalarService;

    protected IDialogService _dialogService;

    private bool _setAnimation;

    private bool _isCtrlEnabled;

    private string _precision;

    private EditingMode _viewingMode;

    private bool _controlRepeating;

    protected ScalarUnits _customUnit;

    protected string _displayUnit;

    private ObservableCollection<UnitItem> _customUnits;

    public DelegateCommand<string> _precisionCommand;

    public DelegateCommand _precisionKeyCommand;

    public DelegateCommand<UnitItem> _unitsCommand;

    public DelegateCommand _unitsKeyCommand;

    private DelegateCommand<string> _setValueFromTextCommand;

    private string _error;

    protected abstract void OnPrecisionChanged(string oldFormat, string newFormat);

    protected abstract void SetValueFromText(string text);

    /// <summary>
    /// View can change the scalar's unit, a change would be through this event<br />
    /// The SWEET code sets the <see cref="P:Pritatia.Efi.Sdk.Parameters.ConEPrsnCntlScalarUnits" /> so the next load will select correct unit.
    /// </summary>
    public event UserChangedUnitsEventHandler UserChangedUnits;

    /// <summary>
    /// Lazy loads the dialog service
    /// </summary>
    protected IDialogService DialogService
    {
        get
        {
            if (_dialogService == null)
            {
                // Resolved from the application resource named "IoC" only when no service was
                // passed in, as with the parameterless constructor.
                IContainerExtension container = (IContainerExtension)System.Windows.Application.Current.Resources["IoC"];
                _dialogService = container.Resolve<IDialogService>();
            }

            return _dialogService;
        }
    }

    /// <summary>
    /// Dynamic creation constructor, mainly for 2D with exactly two parameters
    /// </summary>
    public BindableBaseScalar()
    {
    }

    public BindableBaseScalar(IScalarService scalarService, ScalarParameter scalar, IDialogService dialogService)
        : base(scalar)
    {
        _scalarService = scalarService;
        _dialogService = dialogService;
        _isCtrlEnabled = true;
        // Temporary default; RefreshProperties below replaces it with the stored or base format.
        _precision = "F1";
        // GetSupportedUnits must run before RefreshProperties, since units are chosen from this
        // list.
        _customUnits = new ObservableCollection<UnitItem>(scalarService.GetSupportedUnits(base.Type));
        _customUnit = base.Unit;
        RefreshProperties();
    }

    /// <summary>
    /// Refresh properties to defaults in dat file, per client customizations
    /// </summary>
    public void RefreshProperties()
    {
        ScalarProperties customizedProperties = _scalarService.GetCustomizations(base.Id);
        // An empty or missing customized format falls back to the parameter's own format.
        _precision = (string.IsNullOrEmpty(customizedProperties?.Format) ? base.Format : customizedProperties?.Format);
        ScalarUnits units = customizedProperties?.Units ?? base.Unit;
        // The unit item's display text is looked up only for a customized unit; otherwise the
        // parameter's own unit text is used.
        string displayUnits = ((units != base.Unit) ? _scalarService.GetUnitItem(units).DisplayUnits : base.Units);
        SetUnits(units, displayUnits);
        RaisePropertyChanged("Precision");
        RaisePropertyChanged("Unit");
        RaisePropertyChanged("Units");
    }

    public string ViewKey { get; set; }

    public bool SetAnimation
    {
        get
        {
            return _setAnimation;
        }
        set
        {
            SetProperty(ref _setAnimation, value, "SetAnimation");
            SetProperty(ref _setAnimation, false, "SetAnimation");
        }
    }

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

    /// <summary>
    /// Stores and fetchs UI preferences for this scalar.<br />
    /// It should really only be called by UI and transmissions from Server
    /// </summary>
    public string Precision
    {
        get
        {
            return _precision;
        }
        set
        {
            string before = _precision;
            // Only a real change is saved to the scalar service and reported to subclasses, with
            // the old format for reformatting.
            if (SetProperty(ref _precision, value, "Precision"))
            {
                _scalarService.SetScalarFormat(base.Id, Precision);
                OnPrecisionChanged(before, value);
            }
        }
    }

    /// <summary>
    /// Some controls support "drag to edit".  <see cref="F:Pritatia.Efi.Primitives.Parameters.Scalar.EditingMode.Dragging" /> is simply a visual indicator<br />
    /// It should only be called by UI
    /// </summary>
    public EditingMode ViewingMode
    {
        get
        {
            return _viewingMode;
        }
        set
        {
            SetProperty(ref _viewingMode, value, "ViewingMode");
        }
    }

    /// <summary>
    /// Some controls support "drag to edit".  Repeating refers to a lightweight drag-adjust.
    /// It should only be called by UI
    /// </summary>
    public bool ControlRepeating
    {
        get
        {
            return _controlRepeating;
        }
        set
        {
            // Subclasses react only to actual transitions of the drag-repeat state.
            if (SetProperty(ref _controlRepeating, value, "ControlRepeating"))
            {
                OnRepeatingChanged();
            }
        }
    }

    protected virtual void OnRepeatingChanged()
    {
    }

    /// <summary>
    /// The <see cref="T:Pritatia.Efi.Sdk.ScalarUnits" /> that the control supports in its UI<br />
    /// It should only be called by UI and CalibrationManager.
    /// </summary>
    public ScalarUnits CustomUnit
    {
        get
        {
            return _customUnit;
        }
        set
        {
            SetProperty(ref _customUnit, value, "CustomUnit");
        }
    }

    /// <summary>
    /// The <see cref="P:Pritatia.Efi.Sdk.ScalarUnitDefinition.DisplayUnits" /> that are currently supported
    /// </summary>
    public string DisplayUnit
    {
        get
        {
            return _displayUnit;
        }
        protected set
        {
            SetProperty(ref _displayUnit, value, "DisplayUnit");
        }
    }

    /// <summary>
    /// A ComboBox of <see cref="T:Pritatia.Efi.Scalars.UnitItem" />
    /// It should only be called by UI.
    /// </summary>
    public ObservableCollection<UnitItem> CustomUnits
    {
        get
        {
            return _customUnits;
        }
        set
        {
            SetProperty(ref _customUnits, value, "CustomUnits");
        }
    }

    protected virtual bool SetUnits(ScalarUnits targetUnit, string targetDisplayUnits)
    {
        // Reports whether the unit changed; the display text is set either way.
        bool unitsChanged = CustomUnit != targetUnit;
        CustomUnit = targetUnit;
        DisplayUnit = targetDisplayUnits;
        return unitsChanged;
    }

    public ICommand PrecisionCommand => _precisionCommand ?? (_precisionCommand = new DelegateCommand<string>(delegate (string f)
    {
        // The requested format is checked first, so an invalid one is not stored.
        Precision = ScalarUtility.VerifyScalarFormat(f);
    }));

    public ICommand PrecisionKeyCommand => _precisionKeyCommand ?? (_precisionKeyCommand = new DelegateCommand(delegate
    {
        Precision = ScalarUtility.NextScalarFormat(Precision);
    }));

    public ICommand UnitsCommand => _unitsCommand ?? (_unitsCommand = new DelegateCommand<UnitItem>(DoUnitsCommand));

    /// <summary>
    /// Sets the Scalar's ECU Unit Property, firing the event that it changed.
    /// </summary>
    protected virtual void DoUnitsCommand(UnitItem param)
    {
        // Only a real unit change is saved and announced, so choosing the current unit raises no
        // event.
        if (SetUnits(param.Unit, param.DisplayUnits))
        {
            _scalarService.SetScalarUnits(base.Id, param.Unit);
            this.UserChangedUnits?.Invoke(base.Id);
        }
    }

    public ICommand UnitsKeyCommand => _unitsKeyCommand ?? (_unitsKeyCommand = new DelegateCommand(DoUnitsKeyCommand));

    /// <summary>
    /// Finds current unit in <see cref="P:Pritatia.Efi.Primitives.Parameters.Scalar.BindableBaseScalar.CustomUnits" /> and advances to the next
    /// </summary>
    private void DoUnitsKeyCommand()
    {
        int count = CustomUnits.Count;
        for (int i = 0; i < count; i++)
        {
            // Advances only to an enabled following entry; a disabled next entry or the last entry
            // falls through to wrap around.
            if (CustomUnits[i].Unit == CustomUnit && i < count - 1 && !CustomUnits[i + 1].Disabled)
            {
                DoUnitsCommand(CustomUnits[i + 1]);
                return;
            }
        }

        // Wraps to the first unit, even if it is disabled; an empty list throws here.
        DoUnitsCommand(CustomUnits[0]);
    }

    public DelegateCommand<string> SetValueFromTextCommand => _setValueFromTextCommand ?? (_setValueFromTextCommand = new DelegateCommand<string>(SetValueFromText));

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

    public string this[string columnName] => _error;

    protected void ClearError()
    {
        Error = null;
    }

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

    /// <summary>
    /// The ID of this parameter contains some error information
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return base.Id.ToString();
    }
}
