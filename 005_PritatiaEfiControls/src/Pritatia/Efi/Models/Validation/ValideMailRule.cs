using System.Windows.Controls;
using System.Globalization;

namespace Pritatia.Efi.Models.Validation;

/// <summary>
/// Validation rule  for email address.
/// </summary>
public class ValideMailRule: ValidationRule
{
    /// <summary>
    /// Validate the indicated value.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="cultureInfo"></param>
    /// <returns></returns>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        return new ValidationResult(false, "Invalid eMail");
    }
}
