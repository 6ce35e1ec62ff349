/*
 * Enumerates three text display modes; no behavior is defined here.
 */
namespace Pritatia.Efi.Controls.Tables.Scichart;

public enum TextDisplayMode
{
    Default,
    FacingCameraAlways,
    ScreenSpace
}
