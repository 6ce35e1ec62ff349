/*
 * Returns a version and also outputs a version string.
 */
namespace Pritatia.Efi.App
{
    public interface IAssemblyVersionProvider
    {
        Version GetVersion(out string applicationVersionString);
    }
}
