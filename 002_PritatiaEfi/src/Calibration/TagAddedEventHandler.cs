/*
 * Callback that receives the tag just added.
 */
namespace Pritatia.Efi.Calibration;

public delegate void TagAddedEventHandler(Tag tagAdded);
