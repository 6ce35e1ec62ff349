using global::System;

namespace Microsoft.CodeAnalysis;

/// <summary>
///     Embedded version of CompileAnalysis.EmbeddedAttribute
///     Used to embed nullable attributes even if
///     Microsoft.CodeAnalysis is not referenced
/// </summary>
internal sealed class EmbeddedAttribute : Attribute
{
}
