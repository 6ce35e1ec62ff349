/*
 * Adds a collapsible graph to the bindable one-dimensional table. The expanded state is stored per
 * parameter id in Settings and read back by the composition constructor; ExpandCommand toggles it
 * together with the button caption. The line colour comes from a shared setting with a green
 * fallback. Hovering a cell highlights the X-axis cell in the same column.
 */
using System.Windows.Media;
using Prism.Commands;
using Prism.Services.Dialogs;
using Pritatia.Efi.Channels;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Database.IO;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.UserSettings;

namespace Pritatia.Efi.Primitives.Tables;

public class Pritatia1DTableBindable : BasePritatiaTableBindable
{
    bool _expanded = false;
    private FloatTableValue _hoverXAxis;
    private string _expandButtonText = "View Graph";
    private DelegateCommand _expandCommand;
    private Color _lineColor = Colors.Green;

    public Pritatia1DTableBindable(Parameter param, IScalarService scalarService, ISettings settings, ParameterReader paramReader, IPritatiaLogger logger, IDialogService dialogService)
            : base(param, scalarService, settings, paramReader, logger, dialogService)
    {
    }

    public Pritatia1DTableBindable(PritatiaTableComposition pritatiaTableComposition, IScalarService scalarService, ISettings settings, ParameterReader paramReader, IPritatiaLogger logger, IDialogService dialogService)
            : base(pritatiaTableComposition, scalarService, settings, paramReader, logger, dialogService)
    {

        RefreshBindableProperties();

        // Uses the same key prefix and parameter id as the Expanded setter. Writing the field
        // directly skips SetProperty, so loading does not write the setting back.
        Settings.TryGet("Pritatia.Efi.Controls.Chart.LineGraph.Expanded" + PrimaryParameter.Id, out _expanded);

        if (Expanded)
        {
            ExpandButtonText = "Hide Graph";
        }
        else
        {
            ExpandButtonText = "View Graph";
        }
    }

    public bool Expanded
    {
        get => _expanded; set
        {
            // The setting is written on every assignment, even when the value is unchanged.
            SetProperty(ref _expanded, value);
            Settings.Set($"Pritatia.Efi.Controls.Chart.LineGraph.Expanded{PrimaryParameter.Id}", _expanded);
        }
    }

    public FloatTableValue HoverXAxis
    {
        get => _hoverXAxis;
        set => SetProperty(ref _hoverXAxis, value);
    }

    public Color LineColor
    {
        get => _lineColor;
        set => SetProperty(ref _lineColor, value);
    }

    public string ExpandButtonText { get => _expandButtonText; set => SetProperty(ref _expandButtonText, value); }

    public DelegateCommand ExpandCommand
    {
        get => _expandCommand ?? (_expandCommand = new DelegateCommand(DoExpand));
    }

    private void DoExpand()
    {        
        if (Expanded)
        {
            Expanded = false;
            ExpandButtonText = "View Graph";
        }
        else
        {
            Expanded = true;
            ExpandButtonText = "Hide Graph";
        }
    }

    /// <summary>
    /// The field is written directly, so the change notification has to be raised by hand.
    /// </summary>
    protected override void RefreshBindableProperties()
    {
        if (!Settings.TryGet("Pritatia.Efi.Controls.Chart.LineGraph.1DGraphColor", out _lineColor))
        {
            _lineColor = Colors.Green;
        }

        RaisePropertyChanged(nameof(LineColor));
    }

    public void MoveCursorY(float val)
    {
    }

    protected override void OnCurrentCellChanged()
    {
    }

    /// <summary>
    /// The previous X-axis highlight is cleared before a new one is picked from row 0 of the
    /// hovered column. Without an X axis, HoverXAxis ends up null.
    /// </summary>
    protected override void OnHoverCellChanged()
    {
        if (HoverCell != null)
        {
            if (HoverXAxis != null)
            {
                HoverXAxis.MouseOverHighlight = false;
            }

            HoverXAxis = XAxis?.Source[0, HoverCell.Column];

            if (HoverXAxis != null)
            {
                HoverXAxis.MouseOverHighlight = true;
            }
        }
        else
        {
            if (HoverXAxis != null)
            {
                HoverXAxis.MouseOverHighlight = false;
            }

            HoverXAxis = null;
        }
    }
}
