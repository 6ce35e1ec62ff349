/*
 * Declares an empty locator with only a public parameterless constructor.
 */
namespace Pritatia.Efi.Resources.Locators
{
    internal class NamedLocator
    {
        public NamedLocator()
        {

        }
    }
}
