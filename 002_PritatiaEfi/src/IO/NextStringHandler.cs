/*
 * Callback receiving a string id with its text.
 */
namespace Pritatia.Efi.IO;

public delegate void NextStringHandler(StringIds strId, string theString);
