/*
 * Lists the two themes; Dark is the default value zero.
 */
namespace Pritatia.Efi.Controls;

public enum Themes
{
    Dark,
    Light
}
