/*
 * Holds one table cell for binding: its position, its current value, and the previous, initial,
 * compare, delta and percent values that feed a multi-line Tooltip. Changing Value moves the old
 * value into PreviousValue. SetValueWithNoPreviousUpdate and UpdatePreviousValue let a caller
 * change the value and commit the previous value as separate steps. The first read of Value
 * captures BaseValue unless it was set earlier, and derived classes supply the ordering through
 * CompareTo.
 */
using Prism.Mvvm;
#nullable disable
namespace Pritatia.Efi.Primitives.Tables;

public abstract class TableValue<T> : BindableBase, IComparable<TableValue<T>>
{
    private T _previousValue;

    private T _value;

    private T _deltaValue;

    private T _percentValue;

    private string _valueText;

    /// <summary>
    /// Shared by the Value getter and the BaseValue setter, so BaseValue is captured automatically
    /// at most once and never after an explicit assignment.
    /// </summary>
    private bool _valueInitialized;

    /// <summary>
    /// Kept as float for any T, unlike the other reference values.
    /// </summary>
    private float _compareValue;

    private T _baseValue;

    private bool _selected;

    private bool _isHighlighted;

    private bool _mouseOverHighlight;

    [System.Text.Json.Serialization.JsonIgnore]
    public PritatiaTable Table { get; }

    public int Row { get; set; }

    public int Column { get; set; }

    public TableValue()
    {
    }

    public TableValue(int r, int c, T val = default(T))
        : this((PritatiaTable)null, r, c, val)
    {
    }

    public TableValue(PritatiaTable table, int r, int c, T val = default(T))
    {
        Table = table;
        Row = r;
        Column = c;
        // Current and previous both start at val, so a fresh cell shows no change.
        _previousValue = (_value = val);
    }

    public TableValue(PritatiaTable table, int r, int c, T val = default(T), T prevVal = default(T))
    {
        Table = table;
        Row = r;
        Column = c;
        _value = val;
        _previousValue = prevVal;
    }

    public T PreviousValue
    {
        get
        {
            return _previousValue;
        }
        internal set
        {
            _previousValue = value;
            RaisePropertyChanged("Tooltip");
        }
    }

    public T DeltaValue
    {
        get
        {
            return _deltaValue;
        }
        set
        {
            SetProperty<T>(ref _deltaValue, value, "DeltaValue");
            RaisePropertyChanged("Tooltip");
        }
    }

    public T PercentValue
    {
        get
        {
            return _percentValue;
        }
        set
        {
            SetProperty<T>(ref _percentValue, value, "PercentValue");
            RaisePropertyChanged("Tooltip");
        }
    }

    public T Value
    {
        get
        {
            // The first read of Value copies the current value into BaseValue, which raises
            // BaseValue and Tooltip notifications from inside a getter.
            if (!_valueInitialized)
            {
                BaseValue = _value;
                _valueInitialized = true;
            }

            return _value;
        }
        set
        {
            // Equal values are ignored, so setting 5 again keeps PreviousValue. Setting 5 then 8
            // leaves PreviousValue at 5 and ValueText at "8".
            if (!EqualityComparer<T>.Default.Equals(_value, value))
            {
                _previousValue = _value;
                _value = value;
                ValueText = _value.ToString();
                RaisePropertyChanged("Value");
                RaisePropertyChanged("PreviousValue");
                RaisePropertyChanged("Tooltip");
            }
        }
    }

    public string ValueText
    {
        get
        {
            // Built from the value on first read when nothing has been assigned yet.
            if (_valueText == null)
            {
                _valueText = _value.ToString();
            }

            return _valueText;
        }
        set
        {
            SetProperty(ref _valueText, value, "ValueText");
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
            SetProperty(ref _compareValue, value, "CompareValue");
            RaisePropertyChanged("Tooltip");
        }
    }

    public T BaseValue
    {
        get
        {
            return _baseValue;
        }
        set
        {
            _valueInitialized = true;
            SetProperty(ref _baseValue, value, "BaseValue");
            RaisePropertyChanged("Tooltip");
        }
    }

    public bool Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            SetProperty(ref _selected, value, "Selected");
        }
    }

    public bool IsHighlighted
    {
        get
        {
            return _isHighlighted;
        }
        set
        {
            SetProperty(ref _isHighlighted, value, "IsHighlighted");
            // Pulses the flag: a true value is notified and then reset to false, so the stored
            // state ends false.
            SetProperty(ref _isHighlighted, false, "IsHighlighted");
        }
    }

    public bool MouseOverHighlight
    {
        get
        {
            return _mouseOverHighlight;
        }
        set
        {
            SetProperty(ref _mouseOverHighlight, value, "MouseOverHighlight");
        }
    }

    public abstract int CompareTo(TableValue<T> other);

    public void Smooth()
    {
        // Does nothing for cells created without a table.
        Table?.Smooth(Row, Column);
    }

    public void SetValueWithNoPreviousUpdate(T value)
    {
        // Leaves PreviousValue untouched; a later UpdatePreviousValue copies the current value
        // into it.
        if (!EqualityComparer<T>.Default.Equals(_value, value))
        {
            _value = value;
            ValueText = _value.ToString();
            RaisePropertyChanged("Value");
            RaisePropertyChanged("PreviousValue");
            RaisePropertyChanged("Tooltip");
        }
    }

    public void UpdatePreviousValue()
    {
        _previousValue = _value;
        RaisePropertyChanged("Tooltip");
    }

    public override string ToString()
    {
        return $"{Value}";
    }

    /// <summary>
    /// Reading this can run the Value getter's one-time BaseValue capture.
    /// </summary>
    public string Tooltip => $"Current:  {Value} {ValueText}\n" + $"Initial:  {BaseValue}\n" + $"Previous: {PreviousValue}\n" + $"Compare:  {CompareValue}\n" + $"Delta:    {DeltaValue}\n" + $"Percent:  {PercentValue}";
}
