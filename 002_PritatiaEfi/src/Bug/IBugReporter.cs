/*
 * Contract for a bug report generator with feedback text, progress callback and a result string.
 */
using System;

namespace Pritatia.Efi.Bug;

public interface IBugReporter
{
  string Feedback { get; set; }

  string SupplementalRoot { get; }

  string Generate(Action<int> progress = null);
}
