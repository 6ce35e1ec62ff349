/*
 * Kinds of placeholder a math expression can refer to.
 */
namespace Pritatia.Efi.Datalog.Charts.Channels
{
    public enum MathExpressionPlaceholderType
    {
        Channel,
        Parameter,
        MathChannel
    }
}
