namespace Pritatia.Efi.Primitives.Units
{
    /// <summary>
    /// Units of <see cref="AFRQuantity"/>: lambda and the air/fuel ratio of a fuel.
    /// </summary>
    public enum AFRUnits
    {
        Lambda,
        Gas,
        E85,
        Methanol,
        Custom
    }
}
