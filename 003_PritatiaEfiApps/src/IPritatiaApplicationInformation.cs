namespace Pritatia.Efi.Apps
{
    /// <summary>
    /// Display and ownership text describing the application.
    /// </summary>
    public interface IPritatiaApplicationInformation
    {

        string Title { get; }
        string Product { get; }
        string Company { get; }
        string Copyright { get; }
    }
}
