/*
 * Basic labelled item keyed by an enum id, and a channel variant keyed by Sdk.Channels with an
 * optional display colour.
 */
using System.Drawing;

namespace Pritatia.Efi
{
    public interface IECSAtom<TEnumId>
    {
        TEnumId Id { get; set; }
        string Label { get; set; }
        string Tooltip { get; set; }
        string Description { get; set; }
    }

    public interface IChannel : IECSAtom<Sdk.Channels>
    {
        Color? Color { get; }
    }
}
