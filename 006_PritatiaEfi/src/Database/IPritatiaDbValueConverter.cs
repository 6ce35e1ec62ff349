using System;

namespace Pritatia.Efi.Database
{
    /// <summary>
    /// Converts values in both directions between the database and Pritatia types.
    /// </summary>
    public interface IPritatiaDbValueConverter
    {
        object ToPritatiaType(Type targetType, object dbValue);
        object ToDbType(object pritatiaValue);
    }
}
