/*
 * Dialog view model that previews a numeric offset applied to a value before the user accepts it.
 * OnDialogOpened reads the value, operation, format, units and bounds from the dialog parameters.
 * Each edit of OffsetValueText reruns UpdatePreview, which parses the text, applies the chosen
 * operation and refreshes PreviewText and InRange. OK returns the parsed offset, not the previewed
 * result, so the caller applies the operation itself.
 */
using System;
using System.ComponentModel;
using System.Text;
using Prism.Ioc;
using Prism.Services.Dialogs;

namespace Pritatia.Efi.Primitives.Dialogs;

public class ScalarOffsetViewModel : BaseDialogViewModel
{
    private float _originalValue;
    /// <summary>
    /// The original input value.
    /// </summary>
    public float OriginalValue
    {
        get { return _originalValue; }
        set { SetProperty(ref _originalValue, value); }
    }

    private float _offsetValue;
    /// <summary>
    /// The offsetValue value.
    /// </summary>
    public float OffsetValue
    {
        get { return _offsetValue; }
        set { SetProperty(ref _offsetValue, value); }
    }

    private string _offsetValueText;
    /// <summary>
    /// The user entered offset value.
    /// </summary>
    public string OffsetValueText
    {
        get { return _offsetValueText; }
        set { 
            SetProperty(ref _offsetValueText, value);
            UpdatePreview();
        }
    }

    private string _error;
    /// <summary>
    /// Error text.
    /// </summary>
    public string Error
    {
        get { return _error; }
        private set { SetProperty(ref _error, value); }
    }

    private string _descriptionText;
    /// <summary>
    /// Description.
    /// </summary>
    public string DescriptionText
    {
        get { return _descriptionText; }
        private set { SetProperty(ref _descriptionText, value); }
    }

    private string _previewText;
    /// <summary>
    /// Preview text.
    /// </summary>
    public string PreviewText
    {
        get { return _previewText; }
        private set { SetProperty(ref _previewText, value); }
    }

    private string _format;
    /// <summary>
    /// From the table - format.
    /// </summary>
    public string Format
    {
        get { return _format; }
        private set { SetProperty(ref _format, value); }
    }

    private string _units;
    /// <summary>
    /// From the table - units.
    /// </summary>
    public string Units
    {
        get { return _units; }
        private set { SetProperty(ref _units, value); }
    }

    private string _maximumText;
    /// <summary>
    /// Y maximum.
    /// </summary>
    public string MaximumText
    {
        get { return _maximumText; }
        private set { SetProperty(ref _maximumText, value); }
    }

    private string _minimumText;
    /// <summary>
    /// Y minimum.
    /// </summary>
    public string MinimumText
    {
        get { return _minimumText; }
        private set { SetProperty(ref _minimumText, value); }
    }

    private bool _inRange;
    /// <summary>
    /// In range of table.
    /// </summary>
    public bool InRange
    {
        get { return _inRange; }
        private set { SetProperty(ref _inRange, value); }
    }

    /// <summary>
    /// Operation selects the formula in UpdatePreview. Minimum and Maximum are the inclusive bounds
    /// for InRange. These are plain fields and raise no change notifications.
    /// </summary>
    private string Operation;
    private float Minimum;
    private float Maximum;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="ioc"></param>
    public ScalarOffsetViewModel(IContainerExtension ioc) : base(ioc)
    {
        // Backing fields are written directly rather than through the setters, so the
        // OffsetValueText setter does not run UpdatePreview during construction.
        Title = "Offset Dialog";
        _offsetValue = 1f;
        _offsetValueText = "1";
        _originalValue = 0;
        Minimum = 0;
        Maximum = 100;
        _inRange = true;
        _descriptionText = "Enter an offset value";
        _previewText = "Preview";
       _minimumText = "min";
        _maximumText = "max";
    }

    public override void OnDialogOpened(IDialogParameters parameters)
    {
        // The order matters here. Format and Units must be set before the min/max texts are built,
        // and Operation, Minimum and Maximum before UpdatePreview, so the first preview uses the
        // passed values.
        base.OnDialogOpened(parameters);
        Title = parameters.GetValue<string>("title");
        DescriptionText = parameters.GetValue<string>("description");
        OriginalValue = parameters.GetValue<float>("currentvalue");
        Operation = parameters.GetValue<string>("operation");
        Format = parameters.GetValue<string>("format");
        Units = parameters.GetValue<string>("units");
        Minimum = parameters.GetValue<float>("min");
        Maximum = parameters.GetValue<float>("max");
        // With Format "F2", Units " V" and Minimum 0, this gives "0.00 V". Units are appended as
        // literal text after the formatted number.
        MinimumText = string.Format("{0:" + Format + "}" + Units, Minimum);
        MaximumText = string.Format("{0:" + Format + "}" + Units, Maximum);
        UpdatePreview();
    }

    /// <summary>
    /// CanOk command.
    /// </summary>
    /// <returns></returns>
    public override bool CanOk()
    {
        // Returns true in every state, so whether OK is enabled does not depend on InRange or on a
        // successful parse.
        return true;
    }

    /// <summary>
    /// Ok command handler.
    /// </summary>
    public override void OnOk()
    {
        var dialogResult = new DialogParameters();

        // The caller reads the offset back under this key.
        dialogResult.Add("pritatia.dia.offset", OffsetValue);

        RaiseRequestClose(new DialogResult(ButtonResult.OK, dialogResult));
    }

    /// <summary>
    /// Updact the preview.
    /// </summary>
    public void UpdatePreview()
    {
        float newVal = 0;
        try
        {
            // float.Parse uses the current culture. Null, empty or non-numeric text lands in the
            // catch, which sets the offset to 0.
            OffsetValue = float.Parse(OffsetValueText);
        }
        catch
        {
            OffsetValue = 0;
        }

        // If Operation is null or matches no case, newVal stays 0, so the preview shows 0 and
        // InRange checks 0 against the bounds.
        switch (Operation)
        {
            case "+%":
                // Both percent cases ignore the sign of the offset. For example, OriginalValue 50
                // with offset -10 gives 50 + 50 * 10 / 100 = 55.
                newVal = OriginalValue + OriginalValue * Math.Abs(OffsetValue) / 100;
                break;
            case "-%":
                newVal = OriginalValue - OriginalValue * Math.Abs(OffsetValue) / 100; ;
                break;
            case "+":
                newVal = OriginalValue + OffsetValue;
                break;
            case "-":
                newVal = OriginalValue - OffsetValue;
                break;
            case "*":
                newVal = OriginalValue * OffsetValue;
                break;
            case "/":
                newVal = OriginalValue / OffsetValue;
                break;
        }

        PreviewText = string.Format("{0:" + Format + "}" + Units, newVal);
        // Both bounds are inclusive.
        InRange = newVal <= Maximum && newVal >= Minimum;
    }

    /// <summary>
    /// Tells us if user entered something invalid.
    /// </summary>
    /// <param name="val">The input number.</param>
    /// <param name="errorMessage">The result of validation.</param>
    /// <returns>True = was valid. False otherwise.</returns>
    private bool IsValidNumber(float? val, out string errorMessage)
    {
        // A null value yields only the "must be entered" message, because comparing a null float?
        // with 0 is false. Each message ends with a line break, and a valid value gives an empty
        // string.
        bool isValid = true;
        var sb = new StringBuilder();

        if (!val.HasValue)
        {
            isValid = false;
            sb.AppendLine("Offset value must be entered.");
        }

        if (val == 0.0f)
        {
            isValid = false;
            sb.AppendLine("Offset value must not be zero.");
        }

        errorMessage = sb.ToString();
        return isValid;
    }
}
