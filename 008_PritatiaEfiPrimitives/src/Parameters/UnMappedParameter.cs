/*
 * Placeholder for a parameter id with no mapping; Value is only held in memory and never touches
 * calibration data.
 */
using Pritatia.Efi.Database.Objects;

namespace Pritatia.Efi.Primitives.Parameters;

public class UnMappedParameter : BaseWarningBindable
{
    public UnMappedParameter(Parameter p)
        : base(p)
    {
    }

    public UnMappedParameter(Sdk.Parameters p)
        : base(p)
    {
        base.Label = "Unmapped parameter";
    }

    public new object Value { get; set; }

    public override string ToString()
    {
        return base.Id.ToString();
    }
}
