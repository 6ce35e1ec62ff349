/*
 * Names of the command-line start script and the environment setup batch file.
 */
namespace Pritatia.Efi.Apps
{
    class Constants
    {
        internal const string PritatiaCommandLineStartScript = "hcmd.bat";
        internal const string PritatiaEnvironmentSetupFile = "env.bat";
    }
}
