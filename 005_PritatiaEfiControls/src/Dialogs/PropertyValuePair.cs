using Prism.Mvvm;

namespace Pritatia.Efi.Controls.Dialogs;

/// <summary>
/// One label and its editable value in <see cref="SimpleInputViewModel"/>.
/// </summary>
public class PropertyValuePair : BindableBase
{
    private string _value;

    public PropertyValuePair(string label, string value)
    {
        Label = label;
        _value = value;
    }

    public string Label { get; }

    public string Value
    {
        get => _value;
        set => SetProperty(ref _value, value);
    }
}
