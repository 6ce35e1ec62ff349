namespace Pritatia.Efi.Comms.Protocol;

/// <summary>
/// Module commands start at 0x000F_0000 and count up by one, so Monitor is 0x000F_0003.
/// </summary>
internal enum PritatiaModuleCommands : uint
{
    ModuleInfo = 0x000F_0000,
    ModuleConfig,
    ModuleUserScratch,
    Monitor,
}
