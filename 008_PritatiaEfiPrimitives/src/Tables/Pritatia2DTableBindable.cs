/*
 * A concrete bindable for two-axis tables that hands every service to BasePritatiaTableBindable.
 * Its current-cell and hover-cell change hooks have empty bodies, so those changes cause no extra
 * work in this class.
 */
using Prism.Services.Dialogs;
using Pritatia.Efi.Database.IO;
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Scalars;
using Pritatia.Efi.UserSettings;

namespace Pritatia.Efi.Primitives.Tables;

/// <summary>
/// A table of values over an X and a Y axis.
/// </summary>
public class Pritatia2DTableBindable : BasePritatiaTableBindable
{
    public Pritatia2DTableBindable(PritatiaTableComposition pritatiaTableComposition, IScalarService scalarService, ISettings settings, ParameterReader paramReader, IPritatiaLogger logger, IDialogService dialogService)
            : base(pritatiaTableComposition, scalarService, settings, paramReader, logger, dialogService)
    {
    }

    protected override void OnCurrentCellChanged()
    {
    }

    protected override void OnHoverCellChanged()
    {
    }
}
