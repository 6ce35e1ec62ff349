/*
 * Handle to a resource. It reports availability, stream support, location and type, and offers
 * open, try-open, create, remove, copy and newer-than operations.
 */
using System;
using System.IO;

namespace Pritatia.Efi.Resources;

public interface IPritatiaResource
{
  bool Available { get; }

  bool SupportsStreams { get; }

  Uri Location { get; }

  Stream TryOpen();

  Stream Open();

  Stream Create();

  bool Remove();

  void CopyTo(IPritatiaResource target);

  /// <summary>
  /// Compares this resource with the target and returns a bool.
  /// </summary>
  bool IsNewer(IPritatiaResource target);

  ResourceType ResourceType { get; }
}
