/*
 * Reads and writes an unclassified parameter's value as an untyped object at element 0,0 through
 * CalInstance, hiding the base Value.
 */
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.HTL;

namespace Pritatia.Efi.Primitives.Parameters;

public class UnClassifiedParameter : BaseWarningBindable
{
    public UnClassifiedParameter(Parameter p)
        : base(p)
    {
    }

    public UnClassifiedParameter(TranslationRecord translationRecord)
        : base(translationRecord)
    {
    }

    /// <summary>
    /// coerce it to an object, might not support hydrated types
    /// </summary>
    public new object Value
    {
        get
        {
            // CalInstance must be assigned first; it is a plain property with no default.
            return CalInstance.Parameters.Read(base.DbId, 0, 0);
        }
        set
        {
            CalInstance.Parameters.Write(base.DbId, value, null, 0, 0);
        }
    }
}
