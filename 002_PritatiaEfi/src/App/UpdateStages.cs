/*
 * Ordered update stages numbered 0 to 7, each with alias names sharing its value, so aliases
 * compare equal to their stage and a switch can't list both as separate cases.
 */
namespace Pritatia.Efi.App
{
    public enum UpdateStages : int
    {
        NotBusy = 0,
        ErrorCondition,
        Discovering,
        DiscoverComplete,
        Downloading,
        Downloaded,
        Installing,
        Installed,
        // Names the updaters and the About page use for the same stages.
        Idle = NotBusy,
        Failed = ErrorCondition,
        Error = ErrorCondition,
        CheckForUpdate = Discovering,
        Checking = Discovering,
        WaitForDownload = DiscoverComplete,
        UpdateAvailable = DiscoverComplete,
        WaitForApply = Downloaded,
        Queued = Downloaded,
        Applying = Installing,
        Applied = Installed
    }
}
