using System;

#pragma warning disable S3903 // Types should be defined in named namespaces

namespace System.Runtime.CompilerServices;

/// <summary>
///     Embedded version of System.Runtime.CompilerServices.NullableAttribute
///     Used to embed nullable attributes even if
///     Microsoft.CodeAnalysis is not referenced
/// </summary>
[AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Property |
    AttributeTargets.Field |
    AttributeTargets.Event |
    AttributeTargets.Parameter |
    AttributeTargets.ReturnValue |
    AttributeTargets.GenericParameter,
    AllowMultiple = false,
    Inherited = false)]
internal sealed class NullableAttribute : Attribute
{
    /// <summary>
    /// One flag per type position: 0 oblivious, 1 non-nullable, 2 nullable.
    /// </summary>
    public readonly byte[] NullableFlags;

    /// <summary>
    /// A single flag applies to every type position.
    /// </summary>
    public NullableAttribute(byte c)
    {
        NullableFlags = new[] {c};
    }

    /// <summary>
    /// The array is stored as passed, not copied.
    /// </summary>
    public NullableAttribute(byte[] c)
    {
        NullableFlags = c;
    }
}
