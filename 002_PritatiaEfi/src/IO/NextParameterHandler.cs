/*
 * Callback receiving a parameter id with its raw byte value.
 */
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.IO;

public delegate void NextParameterHandler(Parameters paramId, byte[] value);
