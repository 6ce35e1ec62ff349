/*
 * Exposes an updater's current status and an event raised with status updates.
 */
namespace Pritatia.Efi.App
{
    public interface INotifyUpdateProgress
    {
        event UpdateProgressHandler UpdateProgress;
        UpdateStatus Status { get; }
    }

}
