/*
 * Hands out settings stores keyed either by a tuner UUID or by a descriptor string that defaults
 * to "Default".
 */
namespace Pritatia.Efi.UserSettings
{
    public interface ISettingsService
    {
        ISettings GetSettings(PritatiaUUID tunerId);

        ISettings GetSettings(string descriptor = "Default");
    }
}
