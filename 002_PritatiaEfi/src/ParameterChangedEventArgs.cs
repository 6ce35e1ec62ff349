/*
 * Handler signature for a parameter change, receiving its change arguments.
 */
namespace Pritatia.Efi
{
    public delegate void ParameterChangedHandler(BaseParameterChangedArguments args);
}
