/*
 * Exposes the application's current theme as a readable and writable value.
 */
namespace Pritatia.Efi.Controls;

public interface IApplicationThemeManager
{
    Themes Theme { get; set; }
}
