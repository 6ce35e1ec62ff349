/*
 * Named path entry with lock and protect flags and long created and modified values.
 */
namespace Pritatia.Efi.Resources;

public interface IPritatiaPath
{
  string Name { get; set; }

  string Path { get; set; }

  PritatiaPathFlags PathFlags { get; set; }

  long Created { get; set; }

  long Modified { get; set; }
}
