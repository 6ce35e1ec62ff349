/*
 * Holds the default primary and secondary update server addresses as constants.
 */
namespace Pritatia.Efi;

public class Globals 
{
    public const string DefaultUpdateServerUrl = "https://softwarepackages.vendor.example/";
    public const string DefaultSecondaryUpdateServerUrl = "https://updatesrv01.vendor.example:8765/";
}
