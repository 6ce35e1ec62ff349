namespace Pritatia.Efi.Objects;

/// <summary>
/// Generic callback constrained to PritatiaSystemObject.
/// </summary>
public delegate void ObjectHandler<HSO>(HSO pritatiaObject) where HSO : PritatiaSystemObject;
