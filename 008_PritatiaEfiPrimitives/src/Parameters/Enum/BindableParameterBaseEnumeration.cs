using Pritatia.Efi.Calibration;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Sdk;
using Prism.Commands;
using System;
using System.Linq;
using System.Windows.Input;

namespace Pritatia.Efi.Primitives.Parameters.Enum
{
    /// <summary>
    /// Default implementation for all Enum-based <see cref="PritatiaParameter">parameters</see>.
    /// </summary>
    public class BindableParameterBaseEnumeration : EnumerationParameter, IPritatiaBindableParameter
    {
        private bool _isCtrlEnabled = true;
        internal CalibrationInstance _calibrationInstance;

        private EnumerationValue _selectedItem;
        private bool _prevInitialized;
        private object _previousValue;
        private bool _setAnimation;

        private ComparisonViewMode _compareViewMode;
        private ComparisonType _compareType;
        private EnumerationValue _compareValue;
        private string _error;

        public string ViewKey { get; set; }

        /// <summary>
        /// Used for the foreground-background animation.
        /// </summary>
        public bool SetAnimation
        {
            get => _setAnimation;
            set
            {
                // Raising true then resetting to false makes each set act as a one-shot pulse, so
                // setting true again later still fires a change and restarts the animation.
                SetProperty(ref _setAnimation, value);
                SetProperty(ref _setAnimation, false);
            }
        }

        /// <summary>
        /// Indicates whether this instance states a diff when comparing with another <see cref="BindableParameterBaseEnumeration"/>.
        /// </summary>
        public bool IsCompareDiff => CompareEnabled && _selectedItem?.Id != CompareValue?.Id;

        /// <summary>
        /// Gets or sets whether the View should be showing a comparison.
        /// </summary>
        public ComparisonViewMode CompareViewMode
        {
            get => _compareViewMode;
            set
            {
                // Entering any comparison view locks the control so the user cannot edit while the
                // comparison is shown; returning to None unlocks it.
                if (value != ComparisonViewMode.None)
                {
                    IsCtrlEnabled = false;
                }
                else
                {
                    IsCtrlEnabled = true;
                }
                SetProperty(ref _compareViewMode, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of comparison to make.
        /// </summary>
        public ComparisonType CompareType
        {
            get => _compareType;
            set
            {
                // IsCompareDiff depends on CompareEnabled, which is derived from this value, so
                // dependents are re-raised only when the type actually changes.
                if (SetProperty(ref _compareType, value))
                {
                    RaisePropertyChanged("IsCompareDiff");
                    RaisePropertyChanged("CompareViewMode");
                }
            }
        }

        /// <summary>
        /// Indicates whether in Comparison mode.
        /// </summary>
        public bool CompareEnabled => _compareType != ComparisonType.None;

        /// <summary>
        /// Gets or sets the value to compare against.
        /// </summary>
        public EnumerationValue CompareValue
        {
            get => _compareValue;
            set
            {
                if (SetProperty(ref _compareValue, value))
                {
                    RaisePropertyChanged("IsCompareDiff");
                }
            }
        }

        public bool IsCtrlEnabled
        {
            get => _isCtrlEnabled; 
            set => SetProperty(ref _isCtrlEnabled, value);
        }

        /// <summary>
        /// Retrieves the displayed enumeration value 
        /// </summary>
        /// <param name="calValue"></param>
        /// <returns>The Pritatia.Efi ID of the current selection</returns>
        private EnumerationValue ReadEnumerationValue(out long? calValue)
        {
            calValue = null;
            EnumerationValue currentEnum = null;
            try
            {

                // Reads the raw id stored in the calibration; a value with no matching entry in
                // Values is reported as an error and returns null instead of throwing.
                calValue = _calibrationInstance.Parameters.ReadPritatiaEnum(DbId);
                for (int i = 0; i < Values.Length; ++i)
                {
                    if (Values[i].Id == calValue)
                    {
                        currentEnum = Values[i];
                        break;
                    }
                }

                if (currentEnum == null)
                {
                    // Formats the raw id in hex, e.g. 26 shows as "0x1A", and is reached also when
                    // the read returned null.
                    SetDataError(new Exception($"Invalid data set member 0x{calValue:X}"));
                }
                else
                {
                    ClearError();
                }
            }
            catch (Exception warn)
            {
                SetDataError(warn);
            }
            return currentEnum;
        }

        /// <summary>
        /// Gets or sets which enumeration value is shown.
        /// </summary>
        public EnumerationValue SelectedItem
        {
            get
            {
                // The calibration is read lazily on first access and then cached; Refresh
                // replaces this cache with a fresh read when the value differs.
                if (_selectedItem == null)
                {
                    _selectedItem = ReadEnumerationValue(out long? tempVal);
                    // The first successfully read value becomes the baseline for _previousValue; a
                    // null read leaves it unset so a later read can still initialise it.
                    if (_prevInitialized == false && _selectedItem != null)
                    {
                        _previousValue = _selectedItem.Id;
                        _prevInitialized = true;
                    }
                }
                return _selectedItem;
            }
            set
            {
                // This is a reference comparison, so a different EnumerationValue instance with
                // the same Id still triggers a write.
                if (_selectedItem != value)
                {
                    try
                    {
                        // The write happens first; if it throws, the cached selection, previous
                        // value and events are left unchanged and only Error is set.
                        _calibrationInstance.Parameters.WritePritatiaEnum(DbId, value.Id, _selectedItem?.Id, viewKey: ViewKey);
                        _previousValue = _selectedItem?.Id;
                        _selectedItem = value;
                        // Subscribers receive the old Id (not the old item) alongside the new
                        // item.
                        ValueChanged?.Invoke(this, _previousValue, _selectedItem, ViewKey);
                        RaisePropertyChanged("SelectedItem");
                        if (CompareEnabled)
                        {
                            RaisePropertyChanged("IsCompareDiff");
                        }
                        ClearError();
                    }
                    catch (Exception warn)
                    {
                        SetDataError(warn);
                    }
                }
            }
        }

        public bool IsSelected<T>(T sdkValue) where T : System.Enum
        {
            if (SelectedItem != null)
            {
                // Compares by Int64 value, so the SDK enum and the converted selection match
                // whenever their numeric values agree.
                T selected = PritatiaBitConverter.ToEnum<T>(SelectedItem.Id);
                return Convert.ToInt64(sdkValue) == Convert.ToInt64(selected);
            }
            return false;
        }

        /// <summary>
        /// Changes <see cref="SelectedItem"/> to the item in <see cref="Parameter.Values"/> that has the <see cref="EnumerationValue.Id"/> of <paramref name="id"/>
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public EnumerationValue SetSelected(Int64 id)
        {
            try
            {
                // An id not present in Values leaves the selection unchanged and returns the
                // current item without setting an error.
                for (int i = 0; i < Values.Length; ++i)
                {
                    if (Values[i].Id == id)
                    {
                        SelectedItem = Values[i];
                        break;
                    }
                }
            }
            catch (Exception warn)
            {
                SetDataError(warn);
            }
            return _selectedItem; ;
        }

        /// <summary>
        /// Changes <see cref="SelectedItem"/> based on the passed <paramref name="ev"/>.
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        public EnumerationValue SetSelected(EnumerationValue ev)
        {
            try
            {
                for (int i = 0; i < Values.Length; ++i)
                {
                    // A null ev throws here and is caught, becoming a data error rather than
                    // propagating.
                    if (Values[i].Id == ev.Id)
                    {
                        SelectedItem = Values[i];
                        break;
                    }
                }
            }
            catch (Exception warn)
            {
                SetDataError(warn);
            }
            return _selectedItem;
        }

        /// <summary>
        /// Exposes the associated <see cref="CalibrationInstance"/> for external use.
        /// </summary>
        public CalibrationInstance CalInstance
        {
            get => _calibrationInstance;
            set => _calibrationInstance = value;
        }
        #region Ctor

        /// <summary>
        /// <para>Initializes an instance of <see cref="BindableParameterBaseEnumeration"/>.</para>
        /// </summary>
        /// <param name="e"></param>
        public BindableParameterBaseEnumeration(EnumerationParameter e) : base(e) { }

        #endregion

        #region IDataErrorInfo

        protected void ClearError()
        {
            Error = null;
        }

        protected void SetDataError(Exception e = null)
        {
            Error = e?.Message ?? "Unknown Error";
        }

        public string Error
        {
            get => _error;
            protected set
            {
                SetProperty(ref _error, value);
            }
        }

        public string this[string columnName] => Error;
        #endregion

        /// <summary>
        /// Raised when the value in this particular object changes.  
        /// </summary>
        public event ValueChangedHandler ValueChanged;

        public BindableParameterBaseEnumeration() { }
        public BindableParameterBaseEnumeration(ScalarParameter s) : base(s)
        {
            // Builds a dense integer enumeration from the scalar's range; e.g. min "2", max "5"
            // gives four entries 2,3,4,5 with their numbers as descriptions. Non-numeric
            // descriptions throw from int.Parse.
            int min = int.Parse(s.MinDescription);
            int max = int.Parse(s.MaxDescription);
            Values = new EnumerationValue[max - min + 1];
            for (int i = 0; i < Values.Length; ++i)
            {
                long value = (i + min);
                Values[i] = new EnumerationValue(value, value.ToString());
            }
        }

        public DelegateCommand _assignFrCompareCommand;
        public ICommand AssignFromCompareCommand => _assignFrCompareCommand ??= new DelegateCommand(() =>
        {
            // Assign right pane to left pane.
            // We use a Delegate Command for an easier/more readable transition in the future, if we want to write to the ECU the value.
            this.SelectedItem = this.CompareValue;
        });

        /// <summary>
        /// Common interface for doing field undo.  This function interprets the <paramref name="args"/> and modifies
        /// the current parameter instance.
        /// </summary>
        /// <param name="args"></param>
        public void Undo(BaseParameterChangedArguments args)
        {
            if (args is ParameterChangedArguments pca)
            {
                if (pca.OldValue is EnumerationValue pritatiaEnum)
                {
                    // Undo re-selects by Id, so the old item need not be the same instance held in
                    // Values.
                    SetSelected(pritatiaEnum);
                }
                else if (pca.OldValue is uint srtEnum)
                {
                    SetSelected(srtEnum);
                }
                else if (pca.OldValue is string readableStr)
                {
                    // A description with no match passes null to SetSelected, which is caught
                    // there and recorded as a data error.
                    SetSelected(Values.FirstOrDefault(v => v.Description == pca.OldValue.ToString()));
                }
                else
                {
                    throw new ArgumentException($"Can determine undo enumeration value from {pca.OldValue}");
                }
            }
            else
            {
                throw new ArgumentException("Can determine undo enumeration value");
            }
        }

        /// <summary>
        /// Triggers a view refresh by Raising modes as needed for populating new/latest values from the ECU.
        /// </summary>
        public void Refresh(RefreshParameterPayload refreshInfo)
        {
            // Only value refreshes are handled; other topics are ignored.
            if (refreshInfo.RefreshTopic.HasFlag(Topics.Value))
            {
                var current = ReadEnumerationValue(out long? tempVal);
                // The fresh read is compared by reference with the cached item.
                if (current != _selectedItem)
                {
                    _selectedItem = current;
                    RaisePropertyChanged("SelectedItem");
                }
                RaisePropertyChanged("IsCompareDiff");
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is BindableParameterBaseEnumeration enumParam)
            {
                // Identity is the database id plus the owning calibration instance, so two
                // wrappers over the same parameter and calibration are equal.
                return (enumParam.DbId == this.DbId) && (enumParam.CalInstance == this.CalInstance);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Throws if CalInstance is null.
            return DbId.GetHashCode() ^ CalInstance.GetHashCode();
        }

        Pritatia.Efi.Sdk.Parameters IPritatiaBindableParameter.Id => base.Id;
    }
}
