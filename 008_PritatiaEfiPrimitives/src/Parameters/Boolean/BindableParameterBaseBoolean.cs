using Pritatia.Efi.Calibration;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Sdk;
using Prism.Commands;
using System;
using System.Windows.Input;

namespace Pritatia.Efi.Primitives.Parameters.Boolean
{
    /// <summary>
    /// Default implementation for all Binary-based <see cref="PritatiaParameter">parameters</see>.
    /// </summary>
    public class BindableParameterBaseBoolean : BooleanParameter, IPritatiaBindableParameter
    {
        internal CalibrationInstance _calibrationInstance;
        private bool _setAnimation;
        private ComparisonViewMode _compareViewMode;
        private ComparisonType _compareType;
        private bool _compareValue;
        private bool _previousValue;
        private bool _prevInitialized;
        private string _error;
        private bool _isCtrlEnabled = true;

        public string ViewKey { get; set; }

        /// <summary>
        /// Indicates whether to play foreground-background animation.
        /// </summary>
        public bool SetAnimation
        {
            get => _setAnimation;
            set
            {
                SetProperty(ref _setAnimation, value);
                SetProperty(ref _setAnimation, false);
            }
        }

        /// <summary>
        /// Indicates whether this instance would indicate a difference when compared to another instance
        /// of <see cref="BindableParameterBaseBoolean"/>.
        /// </summary>
        public bool IsCompareDiff => CompareEnabled && Value != CompareValue;

        /// <summary>
        /// Controls whether this parameter is in a compare mode.
        /// </summary>
        public ComparisonViewMode CompareViewMode
        {
            get => _compareViewMode;
            set
            {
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
        /// Controls the type of comparison.
        /// </summary>
        public ComparisonType CompareType
        {
            get => _compareType;
            set
            {
                if (SetProperty(ref _compareType, value))
                {
                    RaisePropertyChanged("IsCompareDiff");
                    RaisePropertyChanged("CompareViewMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value to compare against.
        /// </summary>
        public bool CompareValue
        {
            get => _compareValue;
            set
            {
                // Comparison dependents are notified only while a comparison type is active.
                if (SetProperty(ref _compareValue, value) && _compareType != ComparisonType.None)
                {
                    RaisePropertyChanged("IsCompareDiff");
                }
            }
        }

        /// <summary>
        /// Indicates whether comparison mode is enabled.
        /// </summary>
        public bool CompareEnabled => _compareType != ComparisonType.None;

        public bool IsCtrlEnabled
        {
            get => _isCtrlEnabled;
            set => SetProperty(ref _isCtrlEnabled, value);
        }

        /// <summary>
        /// Gets or sets the value of the current parameter instance.
        /// </summary>
        public bool Value
        {
            get
            {
                // A failed read reports false as the value, with the failure exposed through
                // Error.
                bool value = false;
                try
                {
                    value = _calibrationInstance.Parameters.ReadPritatiaBool(DbId);
                    // The first read seeds _previousValue, which the setter uses both as the no-op
                    // check and as the old value passed to the write.
                    if (_prevInitialized == false)
                    {
                        _previousValue = value;
                        _prevInitialized = true;
                    }
                    ClearError();
                }
                catch (Exception warn)
                {
                    SetDataError(warn);
                }
                return value;
            }
            set
            {
                try
                {
                    // Skipping equal values avoids writing an undo entry for a no-op change.
                    if (value == _previousValue)
                    {
                        return;
                    }
                    // If the write throws, _previousValue is not updated, so a retry with the same
                    // value is attempted again.
                    _calibrationInstance.Parameters.Write(DbId, value, _previousValue, ViewKey);
                    _previousValue = value;
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("IsCompareDiff");
                    ClearError();
                }
                catch (Exception warn)
                {
                    SetDataError(warn);
                }
            }
        }

        #region Ctor

        /// <summary>
        /// <para>Initializes an instance of <see cref="BindableParameterBaseBoolean"/>.</para>
        /// </summary>
        /// <param name="b"></param>
        public BindableParameterBaseBoolean(BooleanParameter b) : base(b) { }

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

        public BindableParameterBaseBoolean() { }

        /// <summary>
        /// Gets or sets the associated calibration instance for external use.
        /// </summary>
        public CalibrationInstance CalInstance
        {
            get
            {
                return _calibrationInstance;
            }
            set
            {
                this._calibrationInstance = value;
            }
        }

        public DelegateCommand _assignFrCompareCommand;
        public ICommand AssignFromCompareCommand => _assignFrCompareCommand ??= new DelegateCommand(() =>
        {
            // Assign right pane to left pane.
            // We use a Delegate Command for an easier/more readable transition in the future, if we want to write to the ECU the value.
            this.Value = this.CompareValue;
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
                // Prefers the recorded old value; failing that, a boolean change can only have
                // come from the inverse of the new value.
                if ((pca.OldValue is bool old))
                {
                    Value = old;
                }
                else if (pca.NewValue is bool current)
                {
                    Value = !current;
                }
                else if (pca.OldValue is string old_string)
                {
                    // Accepts only "True"/"False" (any case); other strings throw FormatException
                    // out of Undo.
                    Value = System.Convert.ToBoolean(old_string);
                }
                else
                {
                    throw new ArgumentException("Can not determine undo value");
                }
            }
            else
            {
                throw new ArgumentException("Invalid class");
            }
        }

        public void Refresh(RefreshParameterPayload refreshInfo)
        {
            // Unlike Value's getter, this read is not guarded, so a read failure propagates to the
            // caller.
            bool current = _calibrationInstance.Parameters.ReadPritatiaBool(DbId);
            if (current != _previousValue)
            {
                _previousValue = current;
                RaisePropertyChanged("Value");
            }
            RaisePropertyChanged("IsCompareDiff");
        }

        public override bool Equals(object obj)
        {
            if (obj is BindableParameterBaseBoolean binParam)
            {
                // Equals is overridden without GetHashCode, so hash-based collections use the base
                // hash code.
                return (binParam.DbId == this.DbId) && (binParam.CalInstance == this.CalInstance);
            }
            return base.Equals(obj);
        }

        Pritatia.Efi.Sdk.Parameters IPritatiaBindableParameter.Id => base.Id;
    }
}
