/*
 * Handler signature for update progress, receiving the current update status.
 */
namespace Pritatia.Efi.App
{
    public delegate void UpdateProgressHandler(UpdateStatus status);
}
