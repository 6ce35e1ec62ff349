/*
 * Callback for a status change, with the status passed untyped as object.
 */
namespace Pritatia.Efi.Channels;

public delegate void StatusTransitionHandler(object status);
