namespace Pritatia.Efi.Primitives.Parameters.Scalar;

/// <summary>
/// How a scalar control is being edited; <see cref="Dragging"/> is a visual indicator only.
/// </summary>
public enum EditingMode
{
    Normal,
    Dragging,
}

/// <summary>
/// Raised when the user picks another unit for a scalar.
/// </summary>
public delegate void UserChangedUnitsEventHandler(Sdk.Parameters parameter);
