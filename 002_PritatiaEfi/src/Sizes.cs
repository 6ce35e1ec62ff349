/*
 * Binary size constants: Kb is 1024 bytes and Mb is 1048576.
 */
namespace Pritatia.Efi;

public class Sizes 
{
    public const int Kb = 1024;
    public const int Mb = Kb * Kb;
}
