using System;

#pragma warning disable S3903 // Types should be defined in named namespaces

namespace System.Runtime.CompilerServices;

/// <summary>
///     Embedded version of System.Runtime.CompilerServices.NullableContextAttribute
///     Used to embed nullable attributes even if
///     Microsoft.CodeAnalysis is not referenced
/// </summary>
[AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Struct |
    AttributeTargets.Method |
    AttributeTargets.Interface |
    AttributeTargets.Delegate,
    AllowMultiple = false,
    Inherited = false)]
internal sealed class NullableContextAttribute : Attribute
{
    /// <summary>
    /// Default nullability flag for members that carry no NullableAttribute of their own.
    /// </summary>
    public readonly byte Flag;

    public NullableContextAttribute(byte c)
    {
        Flag = c;
    }
}
