namespace Pritatia.Efi.App
{
    /// <summary>
    /// NotBusy is 0, so a default value means idle.
    /// </summary>
    public enum UpdateStages : int
    {
        NotBusy = 0,
        ErrorCondition,
        Discovering,
        DiscoverComplete,
        Downloading,
        Downloaded,
        Installing,
        Installed
    }
}
